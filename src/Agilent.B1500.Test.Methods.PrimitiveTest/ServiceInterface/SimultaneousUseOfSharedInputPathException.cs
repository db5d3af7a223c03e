using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>Inputs that share a path to the outputs are closed to the outputs of one board at once.</summary>
	public
	class SimultaneousUseOfSharedInputPathException : NlsException {

		/// <summary>
		/// inputs is one string, so the caller formats the list of shared inputs.
		/// </summary>
		public SimultaneousUseOfSharedInputPathException(string inputs)
			: base(string.Format("The inputs {0} share a path: only one of them can be closed to the outputs of a board.", inputs)) {
		}

	}

}
