/*
 * Gives read-only access to channel assignments by index. Unlike ISpguControlChannelDefinition, it
 * has no Add, Remove, Move or Count.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IVersatileChannelDefinition {

		IVersatileChannelAssignment this[int index] { get; }

	}

}
