/*
 * Channel-list contract implemented by IvSweepChannelDefinition: SMU and SPGU counts and limits,
 * the optional data symbol definition, read-only indexed access to assignments, and adding,
 * removing and cyclically moving them.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvSweepChannelDefinition {

		int SmuMaxCount { get; }
		int SmuCount { get; }
		int SpguMaxCount { get; }
		int SpguCount { get; }
		int Count { get; }
		OptionalDataSymbolDefinition OptDataSymDef { get; set; }
		IIvSweepChannelAssignment this[int index] { get; }

		IIvSweepChannelAssignment AddSmu();
		IIvSweepChannelAssignment AddSpgu();
		void Remove(IIvSweepChannelAssignment assignment);

		int Move(IIvSweepChannelAssignment assignment, int step);

	}

}
