using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The stop condition's event is none of the events it knows.</summary>
	public
	class IvtSamplingStopConditionEventOutOfOptionsException : SetupOptionException {

		/// <summary>
		/// Hands a fixed label, the rejected value and the allowed events to SetupOptionException.
		/// </summary>
		public IvtSamplingStopConditionEventOutOfOptionsException(string value, IDescriptorSet events)
			: base("Stop condition event", value, events) {
		}

	}

}
