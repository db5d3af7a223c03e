/*
 * Script form of the monitor setup, whose observables live in a VersatileObservableScriptSequnece.
 * That sequence is created by the default constructor and by CreateSequence, and the Sequence
 * property casts back to it. XML serialization goes through ScriptSequenceIO with items typed as
 * VersatileObservableScript, while the inherited SetupSequenceIO is hidden. Pack and Unpack move
 * each observable through an IParameterPack keyed by position.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    [XmlRoot("VersatileMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class VersatileMonitorScript :
        VersatileMonitorSetup, IVersatileMonitorScript {

        public VersatileMonitorScript() : base(new NullSetupContext(), new VersatileObservableScriptSequnece()) { }

        protected VersatileMonitorScript(VersatileMonitorScript x) : base(x) { }

        [XmlIgnore]
        public override VersatileObservableSetup[] SetupSequenceIO {
            // Returns null and ignores writes; together with XmlIgnore, this leaves
            // ScriptSequenceIO as the only XML path for the items.
            get { return null; }
            set { }
        }

        [XmlArrayItem(typeof(VersatileObservableScript))]
        public virtual VersatileObservableSetup[] ScriptSequenceIO {
            get {
                return base.SetupSequenceIO;
            }
            set {
                base.SetupSequenceIO = value;
            }
        }

        [XmlIgnore]
        IVersatileObservableScriptSequnece IVersatileMonitorScript.Sequence {
            get { return Sequence; }
        }

        [XmlIgnore]
        public new VersatileObservableScriptSequnece Sequence {
            get {
                return (VersatileObservableScriptSequnece)base.Sequence;
            }
        }

        public override object Clone() {
            return new VersatileMonitorScript(this);
        }

        public void Evaluate(IScriptContext context) {
        }

        public void Pack(IParameterPack package) {
            Throw.ForNull(package);
            // Items that are not IPackableItem are skipped but still use up their position, so
            // packed indices match sequence positions.
            for (int i = 0; i < Sequence.Count; i++) {
                IPackableItem item = Sequence[i] as IPackableItem;
                if (item != null)
                    item.Pack(package, i);
            }
        }

        public void Unpack(IParameterPack package) {
            Throw.ForNull(package);
            Sequence.Clear();
            // One observable is rebuilt per "Observable.Unit" entry, and each reads its fields
            // through that parameter's own Index. E.g. entries with Index 0 and 3 give two items,
            // the second reading index 3.
            int[] indices = package.Parameters.IndicesOf("Observable.Unit");
            for (int i = 0; i < indices.Length; i++) {
                IPackableItem item = Sequence.Add();
                Parameter p = package.Parameters[indices[i]];
                item.Unpack(package, p.Index);
            }
        }

        protected override VersatileObservableSetupSequnece CreateSequence(VersatileObservableSetup[] setups) {
            return new VersatileObservableScriptSequnece(setups);
        }

    };

}
