using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A matrix preset name that the preset list has already.</summary>
	public
	class DuplicateMatrixPresetNameException : NlsException {

		public DuplicateMatrixPresetNameException(string name, string listName)
			: base(string.Format("The preset list '{1}' has a preset named '{0}' already.", name, listName)) {
		}

	}

}
