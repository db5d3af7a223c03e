/*
 * A matrix preset's profile; StorePreset sets its Name through this interface before storing the
 * preset.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPresetProfile {

		string Name { get; set; }

	}

}
