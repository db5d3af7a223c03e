/*
 * A set of preset lists with a settable effective list, enumeration into an array, and Add by
 * name.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPresetListSet {

		IMatrixPresetList EffectiveList { get; set; }
		IMatrixPresetList[] Enumerate();
		IMatrixPresetList Add(string name);

	}

}
