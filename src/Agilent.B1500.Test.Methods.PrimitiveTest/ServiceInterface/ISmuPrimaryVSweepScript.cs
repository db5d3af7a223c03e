/*
 * Hides the inherited Synchronous with the synchronous voltage-sweep script type.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuPrimaryVSweepScript : ISmuPrimarySweepScript, IScript {

		new ISmuSynchronousVSweepScript Synchronous { get; }

	}

}
