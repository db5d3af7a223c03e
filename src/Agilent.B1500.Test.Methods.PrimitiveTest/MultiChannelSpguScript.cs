/*
 * Groups the four SPGU script parts (run control, load, pulse and ALWG) behind one object and
 * drives them together. Evaluate, Pack and Unpack each call the parts in that same order. The
 * typed properties cast the base parts back to the script classes the constructor supplied.
 * PackageIO, the one member here not hidden from XML, turns the packed parameters into a byte
 * image and back through a test-setup package named MultiChannelSpguScript.
 */
using System;

using System.Linq;
using System.Xml.Serialization;

using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Ispi = Agilent.B1500.Instrumentation.Models.Spa;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("MultiChannelSpguScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MultiChannelSpguScript
        : MultiChannelSpguSetup,
        IMultiChannelSpguScript
    {
        public MultiChannelSpguScript( )
            : this(new NullSetupContext( ))
        {
        }

        /// <summary>
        /// The script parts passed here are what the RunControl, Load, Pulse and Alwg casts depend
        /// on.
        /// </summary>
        public MultiChannelSpguScript(ISetupContext context)
            : base(context, 
                   new SpguRunControlScript( ), 
                   new MultiChannelSpguLoadScript( ),
                   new MultiChannelSpguPulseScript( ),
                   new MultiChannelSpguAlwgScript( ))
        {
        }

        protected MultiChannelSpguScript(MultiChannelSpguScript x)
            : base(x)
        {
        }

        #region ISpguRunControlSetup Members

        [XmlIgnore]
        ISpguRunControlScript IMultiChannelSpguScript.RunControl
        {
            get
            {
                return (ISpguRunControlScript)base.RunControl;
            }
        }

        [XmlIgnore]
        public new SpguRunControlScript RunControl
        {
            get
            {
                return (SpguRunControlScript)base.RunControl;
            }
        }

        [XmlIgnore]
        IMultiChannelSpguLoadScript IMultiChannelSpguScript.Load
        {
            get
            {
                return (IMultiChannelSpguLoadScript)base.Load;
            }
        }

        [XmlIgnore]
        public new MultiChannelSpguLoadScript Load
        {
            get
            {
                return (MultiChannelSpguLoadScript)base.Load;
            }
        }

        [XmlIgnore]
        IMultiChannelSpguPulseScript IMultiChannelSpguScript.Pulse
        {
            get
            {
                return (IMultiChannelSpguPulseScript)base.Pulse;
            }
        }

        [XmlIgnore]
        public new MultiChannelSpguPulseScript Pulse
        {
            get
            {
                return (MultiChannelSpguPulseScript)base.Pulse;
            }
        }

        [XmlIgnore]
        IMultiChannelSpguAlwgScript IMultiChannelSpguScript.Alwg
        {
            get
            {
                return (IMultiChannelSpguAlwgScript)base.Alwg;
            }
        }

        [XmlIgnore]
        public new MultiChannelSpguAlwgScript Alwg
        {
            get
            {
                return (MultiChannelSpguAlwgScript)base.Alwg;
            }
        }

        /// <summary>
        /// No output impedance script is provided; callers get null.
        /// </summary>
        [XmlIgnore]
        IMultiChannelSpguOutputImpedanceScript IMultiChannelSpguScript.OutputImpedance
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Getting packs the current state into a new byte array on each call. Setting null does
        /// nothing, while any other array is unpacked into this object.
        /// </summary>
        public byte [] PackageIO
        {
            get
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream( ))
                {
                    WritePackageImage(stream);
                    return stream.ToArray( );
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(value))
                {
                    ReadPackageImage(stream);
                }
            }
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            return new MultiChannelSpguScript(this);
        }

        #endregion

        #region IScript Members

        /// <summary>
        /// Each part evaluates its own scripts; an exception from one part stops the parts after it
        /// from evaluating.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            RunControl.Evaluate(context);
            Load.Evaluate(context);
            Pulse.Evaluate(context);
            Alwg.Evaluate(context);
        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// Nothing is written when the load sequence is empty, so a setup without SPGU channels
        /// yields an empty pack; otherwise all four parts write in order.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            if (Load.Sequence.Count != 0)
            {
                RunControl.Pack(package);
                Load.Pack(package);
                Pulse.Pack(package);
                Alwg.Pack(package);
            }
        }

        /// <summary>
        /// Every part is unpacked in turn, even when the pack holds no SPGU parameters.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            RunControl.Unpack(package);
            Load.Unpack(package);
            Pulse.Unpack(package);
            Alwg.Unpack(package);
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Packs into the parameter pack of a PrimitiveTestSetup, wraps it in a TestSetup and a
        /// TestSetupPackage under the same name, and stores the resulting transport image to the
        /// stream.
        /// </summary>
        private void WritePackageImage(System.IO.Stream stream)
        {
            Throw.ForNull(stream);

            Transport.PrimitiveTestSetup testSetup = new Transport.PrimitiveTestSetup("MultiChannelSpguScript");
            Pack(testSetup.CreateTestParameterPack( ));

            using (PackageTransporter trans = new TestSetupPackage(new Transport.TestSetup("MultiChannelSpguScript", testSetup)).CreateTransporter( ))
            {
                trans.StoreTo(stream);
            }
        }

        /// <summary>
        /// Reverses WritePackageImage. If the stored setup yields no PrimitiveTestSetup, nothing is
        /// unpacked and the current state stays as it was.
        /// </summary>
        private void ReadPackageImage(System.IO.Stream stream)
        {
            Throw.ForNull(stream);

            using (PackageTransporter trans = new PackageTransporter(stream))
            {
                Transport.TestSetup setup = new TestSetupPackage(trans).TestSetup;
                Transport.PrimitiveTestSetup primitive = null;

                setup.GetSetup(ref primitive);

                if (primitive != null)
                {
                    Unpack(primitive.CreateTestParameterPack( ));
                }
            }
        }
        #endregion

    }
}
