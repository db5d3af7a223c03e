using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A matrix preset list name that another preset list has already.</summary>
	public
	class DuplicateMatrixPresetListNameException : NlsException {

		public DuplicateMatrixPresetListNameException(string name)
			: base(string.Format("A preset list named '{0}' exists already.", name)) {
		}

	}

}
