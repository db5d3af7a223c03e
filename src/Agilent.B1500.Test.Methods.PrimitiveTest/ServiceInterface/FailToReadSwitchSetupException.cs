using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A switch setup of the matrix that is no preset: an output closed to more than one input, or the matrix unread.</summary>
	public
	class FailToReadSwitchSetupException : NlsException {

		public FailToReadSwitchSetupException()
			: base("The switch setup of the matrix cannot be read as a preset.") {
		}

	}

}
