/*
 * Exposes a matrix manipulation's preset fixture and its set of preset lists.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixManipulation {

		IMatrixPresetFixture Fixture { get; }
		IMatrixPresetListSet Presets { get; }

	}

}
