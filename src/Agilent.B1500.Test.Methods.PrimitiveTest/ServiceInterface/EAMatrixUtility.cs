namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The switching matrix helpers that MatrixSwitchSetupData and MatrixSwitchSetupDefinition import (as EU); they call none.</summary>
	public
	static class EAMatrixUtility {
	}

}
