using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A unit script that does not evaluate to an SMU descriptor.</summary>
	public
	class NonSmuDescriptorScriptException : NlsException {

		/// <summary>
		/// The script text is put into the message as given, unquoted content included.
		/// </summary>
		public NonSmuDescriptorScriptException(string script)
			: base(string.Format("The script '{0}' does not give an SMU.", script)) {
		}

	}

}
