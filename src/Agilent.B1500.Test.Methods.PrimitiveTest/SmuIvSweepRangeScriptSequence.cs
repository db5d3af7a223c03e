/*
 * Holds a sequence of SMU sweep-range setups whose elements are exposed as scripts. The Create
 * override turns a context and a resource descriptor into a SmuIvSweepRangeScript element, and the
 * interface indexer returns elements typed as scripts.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

using SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;

using ISmuIvSweepRangeScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuIvSweepRangeScript;
using ISmuIvSweepRangeScriptSequence = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuIvSweepRangeScriptSequence;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	/// <summary>
	/// The interface indexer casts each element, so an element that does not implement
	/// ISmuIvSweepRangeScript makes it throw InvalidCastException.
	/// </summary>
	public class SmuIvSweepRangeScriptSequence : SmuIvSweepRangeSetupSequence, ISmuIvSweepRangeScriptSequence {
		// SmuIvSweepRangeScriptSequence
		public SmuIvSweepRangeScriptSequence () {
			}

		// SmuIvSweepRangeSetup[]
		public SmuIvSweepRangeScriptSequence (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvSweepRangeSetup[] setups): base (setups) {
			}

		// SmuIvSweepRangeScriptSequence --> SmuIvSweepRangeScriptSequence
		protected SmuIvSweepRangeScriptSequence (SmuIvSweepRangeScriptSequence x): base (x) {
			}

		#region ISmuIvSweepRangeScriptSequence Members
		// SmuIvSweepRangeScriptSequence
		public override object Clone () {
			return new SmuIvSweepRangeScriptSequence (this);
			}

		// number
		ISmuIvSweepRangeScript  ISmuIvSweepRangeScriptSequence.this [int index] {
			get { return (ISmuIvSweepRangeScript) this [index]; }
			}
		#endregion
	
		#region Implementation
		protected override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvSweepRangeSetup Create (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext context, Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptor resDscr) {
			// Any descriptor that is not a SmuDescriptor, including null, yields null instead of
			// an element.
			SmuDescriptor smuDscr = resDscr as SmuDescriptor;
			if  (smuDscr != null)  return new SmuIvSweepRangeScript (context, smuDscr);
			return null;
			}
		#endregion
		}
	}
