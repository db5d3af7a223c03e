using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An input script that does not evaluate to an input port of the switching matrix.</summary>
	public
	class NonSwmDescriptorScriptException : NlsException {

		/// <summary>
		/// The script text is put into the message as given; the script names the matrix input.
		/// </summary>
		public NonSwmDescriptorScriptException(string script)
			: base(string.Format("The script '{0}' does not give an input of the switching matrix.", script)) {
		}

	}

}
