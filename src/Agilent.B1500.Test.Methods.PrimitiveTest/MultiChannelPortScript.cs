/*
 * Wraps a multi-channel port setup whose sequence holds script items, so the same channel list can
 * be evaluated against a script context and moved to and from a parameter pack. Evaluate and Pack
 * walk the sequence in order and act only on items that implement the script or packable
 * interfaces. Unpack pairs packable items, in order, with the package's unit-path parameters. XML
 * serialization goes through ScriptSequenceIO, while the inherited SetupSequenceIO is hidden.
 */
using System;

using System.Linq;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Ispi  = Agilent.B1500.Instrumentation.Models.Spa;
using IMp = Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("MultiChannelPortScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MultiChannelPortScript
        : MultiChannelPortSetup,
        IMultiChannelPortScript
    {
        /// <summary>
        /// Starts with no live setup context and an empty script sequence, which the Sequence
        /// property later casts back to PortScriptSequence.
        /// </summary>
        public MultiChannelPortScript( )
            : base(new NullSetupContext( ), new PortScriptSequence( ))
        {
        }

        protected MultiChannelPortScript(MultiChannelPortScript x)
            : base(x)
        {
        }

        /// <summary>
        /// Hidden from XML, returns null and ignores assignment, so the channel list is written
        /// once, under ScriptSequenceIO, rather than twice.
        /// </summary>
        [XmlIgnore]
        public override ChannelUnitPortSetup[ ] SetupSequenceIO
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Serializes the inherited setup list, choosing the element type per item among the CMU,
        /// SMU and SPGU port scripts.
        /// </summary>
        [XmlArrayItem(typeof(CmuPortScript))]
        [XmlArrayItem(typeof(SmuPortScript))]
        [XmlArrayItem(typeof(SpguPortScript))]
        public virtual ChannelUnitPortSetup[ ] ScriptSequenceIO
        {
            get
            {
                return base.SetupSequenceIO;
            }
            set
            {
                base.SetupSequenceIO = value;
            }
        }

        [XmlIgnore]
        IPortScriptSequence IMultiChannelPortScript.Sequence
        {
            get
            {
                return Sequence;
            }
        }

        /// <summary>
        /// The cast holds only while the base sequence is a PortScriptSequence, which the
        /// constructor and CreateSequence supply.
        /// </summary>
        [XmlIgnore]
        public new PortScriptSequence Sequence
        {
            get
            {
                return (PortScriptSequence)base.Sequence;
            }
        }
        #region ICloneable メンバ

        public override object Clone()
        {
            return new MultiChannelPortScript(this);
        }

        #endregion

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            for (int i = 0; i < Sequence.Count; ++i)
            {
                IScript script = Sequence[i] as IScript;

                if (script != null)
                {
                    script.Evaluate(context);
                }
            }
        }

        #region IPackable メンバ

        /// <summary>
        /// Each packable item is packed under its own position in the sequence, so an item that is
        /// not packable leaves its index unused.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            for (int index = 0; index < Sequence.Count; ++index)
            {
                IPackableItem packable = Sequence[index] as IPackableItem;

                if (packable != null)
                {
                    packable.Pack(package, index);
                }
            }
        }

        public void Unpack(IParameterPack package)
        {
            Unpack(package, new TranslationSet( ));
        }

        /// <summary>
        /// The n-th packable item gets the n-th Measurement.Port.Unit parameter and is unpacked at
        /// that parameter's index. Example: with three packable items and two unit parameters, only
        /// the first two are unpacked. Items that are not packable consume no parameter, and items
        /// that accept translations also receive the translation set.
        /// </summary>
        public void Unpack(IParameterPack package, TranslationSet translations)
        {
            int[ ] unitpaths = package.Parameters.IndicesOf("Measurement.Port.Unit");
            
            for (int index = 0, paraIndex = 0; index < Sequence.Count && paraIndex < unitpaths.Length; ++index)
            {
                IPackableItem packable = Sequence[index] as IPackableItem;

                if (packable != null)
                {
                    Parameter    unitpath    = package.Parameters[unitpaths[paraIndex++]];
                    ITranslatablePackableItem translatable = packable as ITranslatablePackableItem;

                    if (translatable == null)
                    {
                        packable.Unpack(package, unitpath.Index);
                    }
                    else
                    {
                        translatable.Unpack(package, unitpath.Index, translations);
                    }
                }
            }
        }

        #endregion
        #region protected メソッド

        /// <summary>
        /// Any sequence the base rebuilds from a setup array comes back as a script sequence, which
        /// keeps the Sequence cast valid.
        /// </summary>
        override protected PortSetupSequence CreateSequence(ChannelUnitPortSetup [ ] setups)
        {
            return new PortScriptSequence(setups);
        }
        #endregion
    }
}
