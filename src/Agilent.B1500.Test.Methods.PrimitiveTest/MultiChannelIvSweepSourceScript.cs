using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Functions.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using System.Xml.Serialization;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.DataModels.Exceptions;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Instruments;
using Agilent.B1500.Instrumentation.Models.Generic.Functions;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.Instruments;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.IntrinsicTypes;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.MultiChannelIv;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.MultiChannelIvSweep;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.Universal;
using Agilent.B1500.DataModels;
using Agilent.B1500.DataModels.ServiceInterface;
using Agilent.B1500.InterOpModels.Models;
using Agilent.B1500.InterOpModels.Models.Model;
using Agilent.B1500.InterOpModels.Models.Model.Module;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine.MscIvMeasurementUt;
using Agilent.B1500.InterOpModels.Models.Model.Type;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.ReadBaseLoad;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.ReadBaseSave;
using Agilent.B1500.InterOpModels.Models.Model.Type.IntrinsicTypes;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine.MultiChannelIvMeasurementUt;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Library.Resources;

#region auto-generated

#pragma warning disable 1958
#pragma warning disable 1591

#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
 {
    /// <summary>
    /// MultiChannelIvSweepSourceScript is the script object for providing MUX Ch. IVSWeep source setup.
    /// </summary>
    ///
    [XmlRoot("MultiChannelIvSweepSourceScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MultiChannelIvSweepSourceScript
        : MultiChannelIvSweepSourceSetup,
          Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepSourceScript
     {
        /// <summary>
        /// The concrete script types passed here are what the Primary and Secondary casts rely on.
        /// </summary>
        public MultiChannelIvSweepSourceScript()
         : base(new NullSetupContext(), new PrimaryMultiChannelIvSweepScript(), new SecondaryIvSweepScript())
         {
            ;
        }
        protected MultiChannelIvSweepSourceScript(MultiChannelIvSweepSourceScript x)
         : base(x)
         {
            ;
        }

        /// <summary>
        /// [NOTE] This is the property to expose own object's static type. Use this property only. Never use 'Primary' (without namespace). 'Primary' is expose as base class's type [PrimaryMultiChannelIvSweepSetup].
        /// @see PrimaryMultiChannelIvSweepScript
        /// </summary>
        [XmlIgnore]
        Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IPrimaryMultiChannelIvSweepScript Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepSourceScript.Primary {
            get {
                return this.Primary;
            }
        }
        /// <summary>
        /// [NOTE] This is the property to expose own object's static type. Use this property only. Never use 'Primary' (without namespace). 'Primary' is expose as base class's type [PrimaryMultiChannelIvSweepSetup].
        /// @see PrimaryMultiChannelIvSweepScript
        /// </summary>
        [XmlIgnore]
        public new PrimaryMultiChannelIvSweepScript Primary {
            get {
                // Throws InvalidCastException if base.Primary holds any other type. The
                // constructor installs the matching type.
                return (PrimaryMultiChannelIvSweepScript)(base.Primary);
            }
        }

        // PrimaryIO

        [XmlIgnore]
        public override PrimaryMultiChannelIvSweepSetup PrimaryIO {
            get {
                // This facade override returns null and ignores writes, and it is XmlIgnore'd. XML
                // serialization goes through ScriptablePrimaryIO, which reaches base.PrimaryIO
                // directly.
                return null; // Facade class impl.
            }
            set {
                ; // Facade class impl.
            }
        }

        /// <summary>
        /// [NOTE] To expose own object's static type. Use this property only. Never use 'PrimaryIO' (without namespace). 'PrimaryIO' is expose as base class's type [PrimaryMultiChannelIvSweepSetup].
        /// @see PrimaryMultiChannelIvSweepScript
        /// </summary>
        public PrimaryMultiChannelIvSweepScript ScriptablePrimaryIO {
            get {
                // Reads the base member so the null-returning override is bypassed. The cast
                // throws if the stored object is not a PrimaryMultiChannelIvSweepScript.
                return (PrimaryMultiChannelIvSweepScript)(base.PrimaryIO);
            }
            set {
                base.PrimaryIO = (PrimaryMultiChannelIvSweepSetup)(value);
            }
        }


        /// <summary>
        /// [NOTE] This is the property to expose own object's static type. Use this property only. Never use 'Secondary' (without namespace). 'Secondary' is expose as base class's type [SecondaryIvSweepSetup].
        /// @see SecondaryIvSweepScript
        /// </summary>
        [XmlIgnore]
        Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISecondaryIvSweepScript Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepSourceScript.Secondary {
            get {
                return this.Secondary;
            }
        }
        /// <summary>
        /// [NOTE] This is the property to expose own object's static type. Use this property only. Never use 'Secondary' (without namespace). 'Secondary' is expose as base class's type [SecondaryIvSweepSetup].
        /// @see SecondaryIvSweepScript
        /// </summary>
        [XmlIgnore]
        public new SecondaryIvSweepScript Secondary {
            get {
                // The same cast rule applies to SecondaryIvSweepScript.
                return (SecondaryIvSweepScript)(base.Secondary);
            }
        }

        // SecondaryIO

        [XmlIgnore]
        public override SecondaryIvSweepSetup SecondaryIO {
            get {
                // Same facade as PrimaryIO. ScriptableSecondaryIO carries the real value.
                return null; // Facade class impl.
            }
            set {
                ; // Facade class impl.
            }
        }

        /// <summary>
        /// [NOTE] To expose own object's static type. Use this property only. Never use 'SecondaryIO' (without namespace). 'SecondaryIO' is expose as base class's type [SecondaryIvSweepSetup].
        /// @see SecondaryIvSweepScript
        /// </summary>
        public SecondaryIvSweepScript ScriptableSecondaryIO {
            get {
                // Bypasses the SecondaryIO override, and the cast throws if the stored object is
                // not a SecondaryIvSweepScript.
                return (SecondaryIvSweepScript)(base.SecondaryIO);
            }
            set {
                base.SecondaryIO = (SecondaryIvSweepSetup)(value);
            }
        }

        // IStorable

        public override object Clone() {
            // Copying is left to the protected copy constructor and base(x).
            return new MultiChannelIvSweepSourceScript(this);
        }

        // IScript

        public void Evaluate(IScriptContext context) {
            // Primary is evaluated before Secondary. The total monitoring count is checked only
            // after both succeed, and an exception in Primary skips Secondary and the check.
            Throw.ForNull(context);
            Primary.Evaluate(context);
            Secondary.Evaluate(context);
            base.AssertMonitoringTotalCountInRange();
        }

        // IPackable

        public void Pack(IParameterPack package) {
            // Pack and Unpack must keep the same Primary-then-Secondary order. package is passed
            // on without a null check.
            Primary.Pack(package);
            Secondary.Pack(package);
        }
        public void Unpack(IParameterPack package) {
            Primary.Unpack(package);
            Secondary.Unpack(package);
        }
     }
}

#region auto-generated

#pragma warning restore 1591
#pragma warning restore 1958

#endregion
