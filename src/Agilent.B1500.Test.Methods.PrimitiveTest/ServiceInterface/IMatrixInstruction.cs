/*
 * One matrix instruction: its definition, a settable instruction descriptor, and a get-only
 * InstructionCandidates set.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixInstruction {

		IMatrixInstructionDefinition Definition { get; }
		IMatrixInstructionDescriptor Instruction { get; set; }
		IMatrixInstructionDescriptorSet InstructionCandidates { get; }

	}

}
