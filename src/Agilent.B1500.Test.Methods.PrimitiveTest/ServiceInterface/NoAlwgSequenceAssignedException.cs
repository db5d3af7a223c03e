using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An SPGU that has no ALWG sequence assigned is asked for its ALWG patterns.</summary>
	public
	class NoAlwgSequenceAssignedException : NlsException {

		/// <summary>
		/// unitName goes into the message; a null name formats as empty text.
		/// </summary>
		public NoAlwgSequenceAssignedException(string unitName)
			: base(string.Format("No ALWG sequence is assigned to {0}.", unitName)) {
		}

	}

}
