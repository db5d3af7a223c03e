/*
 * Gives read-only access to ISmuIvSweepRangeScript items by integer index. It exposes no count and
 * no add.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvSweepRangeScriptSequence {

		ISmuIvSweepRangeScript this[int index] { get; }

	}

}
