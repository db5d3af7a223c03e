using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The stop condition names a datum the measurement does not give.</summary>
	public
	class IvtSamplingStopConditionNameOutOfOptionsException : SetupOptionException {

		/// <summary>
		/// Hands a fixed label, the rejected value and the allowed names to SetupOptionException.
		/// </summary>
		public IvtSamplingStopConditionNameOutOfOptionsException(string value, IDescriptorSet names)
			: base("Stop condition data", value, names) {
		}

	}

}
