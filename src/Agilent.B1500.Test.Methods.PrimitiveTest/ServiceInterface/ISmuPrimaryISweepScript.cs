/*
 * Hides the inherited Synchronous with the synchronous current-sweep script type.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuPrimaryISweepScript : ISmuPrimarySweepScript, IScript {

		new ISmuSynchronousISweepScript Synchronous { get; }

	}

}
