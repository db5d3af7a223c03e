/*
 * A packable channel unit bias script and IScript whose two read-only parts are the AlwgBias and
 * PulseBias scripts.
 */
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguVBiasScript : IChannelUnitBiasScript, IPackableItem, IScript {

		ISpguVAlwgBiasScript AlwgBias { get; }
		ISpguVPulseBiasScript PulseBias { get; }

	}

}
