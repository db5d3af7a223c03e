/*
 * A get-only, indexed sequence of matrix instructions; it declares no count and no add.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixInstructionSequence {

		IMatrixInstruction this[int index] { get; }

	}

}
