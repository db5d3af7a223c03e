/*
 * Exposes a read-only IMatrixPresetProfile, the same shape as IMatrixPresetDescriptor.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPresetSequenceItem {

		IMatrixPresetProfile Profile { get; }

	}

}
