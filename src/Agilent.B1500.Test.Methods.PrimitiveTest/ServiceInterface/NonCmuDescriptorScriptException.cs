using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A unit script that does not evaluate to a CMU descriptor.</summary>
	public
	class NonCmuDescriptorScriptException : NlsException {

		/// <summary>
		/// The script text is put into the message as given.
		/// </summary>
		public NonCmuDescriptorScriptException(string script)
			: base(string.Format("The script '{0}' does not give a CMU.", script)) {
		}

	}

}
