/*
 * The sweep source script of a C-V sweep, split into Primary and Secondary parts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICvSweepSourceScript {

		IPrimaryCvSweepScript Primary { get; }
		ISecondaryCvSweepScript Secondary { get; }

	}

}
