/*
 * An ordered list of C-V sweep channel assignments with Count beside MaxCount, Add, Remove, a Move
 * by a step that returns an int, and a settable optional data symbol definition.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICvSweepChannelDefinition {

		int MaxCount { get; }
		int Count { get; }
		CvSweepOptionalDataSymbolDefinition OptDataSymDef { get; set; }
		ICvSweepChannelAssignment this[int index] { get; }

		ICvSweepChannelAssignment Add();
		void Remove(ICvSweepChannelAssignment assignment);

		int Move(ICvSweepChannelAssignment assignment, int step);

	}

}
