/*
 * Makes a packable script that exposes read-only ISweep and VSweep list sweep scripts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvListSweepScript : IPackableItem, IScript {

		ISmuIListSweepScript ISweep { get; }
		ISmuVListSweepScript VSweep { get; }

	}

}
