using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An output script that does not evaluate to a number.</summary>
	public
	class MatrixOutputPortResolveFailException : NlsException {

		/// <summary>
		/// The script text is put into the message as given.
		/// </summary>
		public MatrixOutputPortResolveFailException(string script)
			: base(string.Format("The script '{0}' does not give an output of the switching matrix.", script)) {
		}

	}

}
