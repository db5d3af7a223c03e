/*
 * Gives read-only access to ISpguPulseScript items by integer index. It exposes no count and no
 * add.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguPulseScriptSequence {

		ISpguPulseScript this[int index] { get; }

	}

}
