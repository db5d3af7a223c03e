/*
 * A matrix preset, seen as its profile, the status set of its inputs and its output names.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPreset {

		IMatrixPresetProfile Profile { get; }
		IMatrixInputStatusSet Inputs { get; }
		IMatrixOutputNames OutputNames { get; }

	}

}
