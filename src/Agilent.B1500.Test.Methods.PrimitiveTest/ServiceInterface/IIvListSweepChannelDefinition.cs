/*
 * The indexed channel assignments of an I/V list sweep, added as SMU or SPGU channels, removed, or
 * moved by a step that returns an int.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvListSweepChannelDefinition {

		IIvListSweepChannelAssignment this[int index] { get; }

		IIvListSweepChannelAssignment AddSmu();
		IIvListSweepChannelAssignment AddSpgu();
		void Remove(IIvListSweepChannelAssignment assignment);

		int Move(IIvListSweepChannelAssignment assignment, int step);

	}

}
