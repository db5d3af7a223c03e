using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The stop condition's datum is a user function that cannot be computed sample by sample.</summary>
	public
	class InvalidFunctionOfIvtSamplingStopConditionException : NlsException {

		/// <summary>
		/// The message is fixed; the constructor carries no detail of the rejected function.
		/// </summary>
		public InvalidFunctionOfIvtSamplingStopConditionException()
			: base("The stop condition's data must be measured data or a user function of them computed sample by sample.") {
		}

	}

}
