/*
 * The sweep source script of an I/V list sweep, split into Primary and Secondary parts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvListSweepSourceScript {

		IPrimaryIvListSweepScript Primary { get; }
		ISecondaryIvListSweepScript Secondary { get; }

	}

}
