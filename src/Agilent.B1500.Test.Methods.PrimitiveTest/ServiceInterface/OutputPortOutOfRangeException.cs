using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An output port past the switching matrix's outputs.</summary>
	public
	class OutputPortOutOfRangeException : NlsException {

		public OutputPortOutOfRangeException(int port, int min, int max)
			: base(string.Format("The output {0} is out of the switching matrix's range {1} to {2}.", port, min, max)) {
		}

	}

}
