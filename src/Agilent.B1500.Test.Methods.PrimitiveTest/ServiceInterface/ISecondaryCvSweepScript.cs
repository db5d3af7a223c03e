/*
 * Exposes a read-only ICmuSecondarySweepScript as Sweep.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISecondaryCvSweepScript {

		ICmuSecondarySweepScript Sweep { get; }

	}

}
