/*
 * An empty interface; ISmuIvSweepRangeScript exposes it as VSweep.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuVSweepRangeScript {
	}

}
