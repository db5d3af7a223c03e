using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A matrix preset name with no character but white space.</summary>
	public
	class InvalidMatrixPresetNameException : NlsException {

		/// <summary>
		/// Parameterless: the rejected name does not appear in the message.
		/// </summary>
		public InvalidMatrixPresetNameException()
			: base("A matrix preset needs a name.") {
		}

	}

}
