/*
 * Exposes two read-only sweep scripts, ISweep and VSweep.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPrimaryIvSweepScript {

		ISmuPrimaryISweepScript ISweep { get; }
		ISmuPrimaryVSweepScript VSweep { get; }

	}

}
