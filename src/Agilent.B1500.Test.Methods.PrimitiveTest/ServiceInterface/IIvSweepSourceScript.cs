/*
 * The sweep source script of an I/V sweep, split into Primary and Secondary parts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvSweepSourceScript {

		IPrimaryIvSweepScript Primary { get; }
		ISecondaryIvSweepScript Secondary { get; }

	}

}
