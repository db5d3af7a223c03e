/*
 * Holds channel assignments reachable by index, with MaxCount exposed beside Count. Add returns a
 * new assignment and Remove drops one. Move shifts an assignment by a signed step and returns an
 * int.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguControlChannelDefinition {

		int MaxCount { get; }
		int Count { get; }
		ISpguControlChannelAssignment this[int index] { get; }

		ISpguControlChannelAssignment Add();
		void Remove(ISpguControlChannelAssignment assignment);

		int Move(ISpguControlChannelAssignment assignment, int step);

	}

}
