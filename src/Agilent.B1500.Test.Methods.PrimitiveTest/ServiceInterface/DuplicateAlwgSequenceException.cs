using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>Two ALWG sequences are assigned to the same SPGU.</summary>
	public
	class DuplicateAlwgSequenceException : NlsException {

		public DuplicateAlwgSequenceException(string unitName)
			: base(string.Format("More than one ALWG sequence is assigned to {0}.", unitName)) {
		}

	}

}
