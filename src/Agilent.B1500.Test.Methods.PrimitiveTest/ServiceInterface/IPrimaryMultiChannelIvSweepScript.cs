/*
 * Exposes a read-only ISmuIvSweepRangeScriptSequence named Sequence.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPrimaryMultiChannelIvSweepScript {

		ISmuIvSweepRangeScriptSequence Sequence { get; }

	}

}
