/*
 * Exposes two read-only list sweep scripts, ISweep and VSweep.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISecondaryIvListSweepScript {

		ISmuSecondaryIListSweepScript ISweep { get; }
		ISmuSecondaryVListSweepScript VSweep { get; }

	}

}
