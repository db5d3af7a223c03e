/*
 * Reads preset sequence items by integer index, or returns them all as an array.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPresetSequence {

		IMatrixPresetSequenceItem this[int index] { get; }
		IMatrixPresetSequenceItem[] ToArray();

	}

}
