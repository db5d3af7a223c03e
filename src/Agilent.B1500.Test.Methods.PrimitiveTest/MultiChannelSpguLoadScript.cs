/*
 * Script form of the SPGU load setup, whose sequence holds one SpguLoadScript per channel.
 * Evaluate and Pack pass through the sequence in order and skip items of other types. Unpack
 * rebuilds entries from the package's load-value parameters and grows the sequence as needed.
 */
using System;

using System.Linq;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Ispi = Agilent.B1500.Instrumentation.Models.Spa;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class MultiChannelSpguLoadScript
        : MultiChannelSpguLoadSetup,
        IMultiChannelSpguLoadScript
    {
        public MultiChannelSpguLoadScript( )
            : this(new NullSetupContext( ))
        {
        }

        public MultiChannelSpguLoadScript(ISetupContext context)
            : base(context, new SpguLoadScriptSequence( ))
        {
        }

        protected MultiChannelSpguLoadScript(MultiChannelSpguLoadScript x)
            : base(x)
        {
        }

        #region ISpguRunControlSetup Members

        /// <summary>
        /// The cast relies on the constructor having supplied an SpguLoadScriptSequence.
        /// </summary>
        ISpguLoadScriptSequence IMultiChannelSpguLoadScript.Sequence
        {
            get
            {
                return (ISpguLoadScriptSequence)Sequence;
            }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            return new MultiChannelSpguLoadScript(this);
        }

        #endregion

        #region Public methods
        #region IScript Members

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            for (int i = 0; i < Sequence.Count; ++i)
            {
                SpguLoadScript script = Sequence[i] as SpguLoadScript;

                if (script != null)
                {
                    script.Evaluate(context);
                }
            }


        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// Each load script is packed under its position in the sequence.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            for (int i = 0; i < Sequence.Count; ++i)
            {
                SpguLoadScript script = Sequence[i] as SpguLoadScript;

                if (script != null)
                {
                    script.Pack(package, i);
                }
            }
        }

        /// <summary>
        /// Creates one entry per Measurement.Spgu.Load.Value parameter. Missing positions are
        /// filled with virtual descriptors numbered by index, and a non-script item in a position
        /// raises InvalidOperationException. Example: three load values with one existing entry add
        /// virtual entries 1 and 2, then unpack all three. Sequence entries beyond the parameter
        /// count are left as they are.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            int[ ] loadvalues = package.Parameters.IndicesOf("Measurement.Spgu.Load.Value");

            for (int index = 0; index < loadvalues.Length; ++index)
            {
                if (index >= Sequence.Count)
                {
                    Sequence.Add(SpguDescriptor.CreateVirtual(index));
                }

                SpguLoadScript script = Sequence[index] as SpguLoadScript;

                if (script == null)
                {
                    throw new InvalidOperationException( );
                }

                Parameter load = package.Parameters[loadvalues[index]];
                script.Unpack(package, load.Index);
            }
        }

        #endregion
        #endregion
    }
}
