/*
 * Splits the sweep source into a Primary multi-channel script and a Secondary sweep script, both
 * read-only.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelIvSweepSourceScript {

		IPrimaryMultiChannelIvSweepScript Primary { get; }
		ISecondaryIvSweepScript Secondary { get; }

	}

}
