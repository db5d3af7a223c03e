/*
 * Exposes a read-only ISpguLoadScriptSequence named Sequence.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelSpguLoadScript {

		ISpguLoadScriptSequence Sequence { get; }

	}

}
