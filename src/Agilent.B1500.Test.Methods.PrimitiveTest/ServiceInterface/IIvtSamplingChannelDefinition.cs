/*
 * The channel assignments of an I/V-t sampling, counted separately for SMUs and SPGUs with a
 * maximum for each, plus a total Count, a settable optional data symbol definition, and add,
 * remove and move by step.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvtSamplingChannelDefinition {

		int SmuMaxCount { get; }
		int SmuCount { get; }
		int SpguMaxCount { get; }
		int SpguCount { get; }
		int Count { get; }
		IvtSamplingOptionalDataSymbolDefinition OptDataSymDef { get; set; }
		IIvtSamplingChannelAssignment this[int index] { get; }

		IIvtSamplingChannelAssignment AddSmu();
		IIvtSamplingChannelAssignment AddSpgu();
		void Remove(IIvtSamplingChannelAssignment assignment);

		int Move(IIvtSamplingChannelAssignment assignment, int step);

	}

}
