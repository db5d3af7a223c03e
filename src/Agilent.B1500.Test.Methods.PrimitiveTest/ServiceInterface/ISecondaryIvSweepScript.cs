/*
 * Exposes two read-only secondary sweep scripts, ISweep and VSweep.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISecondaryIvSweepScript {

		ISmuSecondaryISweepScript ISweep { get; }
		ISmuSecondaryVSweepScript VSweep { get; }

	}

}
