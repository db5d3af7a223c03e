/*
 * Gives read-only access to ISmuIvPulseChannelScript items by integer index. It exposes no count
 * and no add.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvPulseChannelScriptSequence {

		ISmuIvPulseChannelScript this[int index] { get; }

	}

}
