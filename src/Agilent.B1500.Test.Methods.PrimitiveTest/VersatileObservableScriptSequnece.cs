/*
 * Observable sequence whose items are VersatileObservableScript. CreateSetup builds that type,
 * which lets the casts in Add and in the interface indexer hold for the items the base creates.
 * The interface members forward to these typed versions.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

    public class VersatileObservableScriptSequnece :
        VersatileObservableSetupSequnece, IVersatileObservableScriptSequnece {

        public VersatileObservableScriptSequnece() {
        }

        public VersatileObservableScriptSequnece(VersatileObservableSetup[] setups)
            : base(setups) {
        }

        protected VersatileObservableScriptSequnece(VersatileObservableScriptSequnece x)
            : base(x) {
        }

        IVersatileObservableScript IVersatileObservableScriptSequnece.this[int index] {
            get { return ((IVersatileObservableScript)this[index]); }
        }

        IVersatileObservableScript IVersatileObservableScriptSequnece.Add() {
            return Add();
        }

        public new VersatileObservableScript Add() {
            // Depends on CreateSetup producing VersatileObservableScript for every item the base
            // adds.
            return (VersatileObservableScript)base.Add();
        }

        public override object Clone() {
            return new VersatileObservableScriptSequnece(this);
        }

        protected override VersatileObservableSetup CreateSetup(ResourceDescriptor unit) {
            return new VersatileObservableScript(unit);
        }

    };

}
