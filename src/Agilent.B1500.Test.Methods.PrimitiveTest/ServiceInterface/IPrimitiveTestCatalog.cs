/*
 * Exposes a Count and an integer indexer over test descriptors.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPrimitiveTestCatalog {

		int Count { get; }
		IPrimitiveTestDescriptor this[int index] { get; }

	}

}
