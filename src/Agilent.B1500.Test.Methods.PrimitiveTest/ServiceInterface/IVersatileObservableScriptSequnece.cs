/*
 * Gives observable scripts by index, and Add returns a new one. No Remove and no count are
 * exposed.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IVersatileObservableScriptSequnece {

		IVersatileObservableScript this[int index] { get; }

		IVersatileObservableScript Add();

	}

}
