/*
 * Reports a stop-condition enable mode that is not among the allowed modes, given either the mode
 * text or its descriptor.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The stop condition is neither enabled nor disabled.</summary>
	public
	class IvtSamplingStopConditionEnableModeOutOfOptionsException : SetupOptionException {

		public IvtSamplingStopConditionEnableModeOutOfOptionsException(string value, IDescriptorSet modes)
			: base("Stop condition", value, modes) {
		}

		/// <summary>
		/// A null descriptor passes a null name to the text constructor.
		/// </summary>
		public IvtSamplingStopConditionEnableModeOutOfOptionsException(IDescriptor value, IDescriptorSet modes)
			: this(value == null ? null : value.Name, modes) {
		}

	}

}
