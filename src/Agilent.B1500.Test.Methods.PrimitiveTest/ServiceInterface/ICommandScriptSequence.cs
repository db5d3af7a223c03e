/*
 * An indexed sequence of command scripts whose Add returns an ICommandScript; no removal is
 * declared.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICommandScriptSequence {

		ICommandScript this[int index] { get; }

		ICommandScript Add();

	}

}
