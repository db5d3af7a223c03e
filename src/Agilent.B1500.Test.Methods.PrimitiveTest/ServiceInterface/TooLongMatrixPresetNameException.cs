using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A matrix preset name longer than the longest allowed.</summary>
	public
	class TooLongMatrixPresetNameException : NlsException {

		public TooLongMatrixPresetNameException(int maxLength)
			: base(string.Format("A matrix preset name can have at most {0} characters.", maxLength)) {
		}

	}

}
