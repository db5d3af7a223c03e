/*
 * Narrows a set of SMU descriptors in place to those that support at least one of the given output
 * modes, and returns that same set.
 */
using ArgumentNullException = System.ArgumentNullException;

using SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;
using SmuDescriptorSet = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptorSet;
using IDescriptorSet = Agilent.B1500.DataModels.IDescriptorSet;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public static class SmuOutputModeFilter  {
		// SmuDescriptorSet, IDescriptorSet
		public static SmuDescriptorSet Filter (SmuDescriptorSet smus, IDescriptorSet modes) {
			Throw.ForNull (smus);
			Throw.ForNull (modes);
			// --------------
			for  (int i = smus.Count;  i > 0;  )  
				if (!TestSupportStatus (smus [--i], modes))  smus.RemoveAt (i);
			// The loop above walks from the end: Count 3 tests indexes 2, 1, 0, so RemoveAt never
			// shifts an entry that is still untested.
			return smus;
			}

		// SmuDescriptor, IDescriptorSet
		private static bool TestSupportStatus (SmuDescriptor smu, IDescriptorSet modes) {
			// An empty modes set matches nothing, so every SMU is removed.
			for (int i = 0;  i < modes.Count;  ++i)
				if (smu.Qualifier.OutputModes.Contains (modes [i]))  return true;
			return false;
			}
		}
	}
