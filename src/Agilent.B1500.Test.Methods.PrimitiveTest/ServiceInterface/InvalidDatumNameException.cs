using System;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A datum name that cannot stand as a user-defined script object.</summary>
	public
	class InvalidDatumNameException : NlsException {

		public InvalidDatumNameException(string name, Exception inner)
			: base(string.Format("'{0}' cannot be used as a data name.", name), inner) {
		}

	}

}
