/*
 * Combines a bias script, IPackableItem and IScript, and exposes read-only IBias and VBias
 * scripts.
 */
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvBiasScript : IChannelUnitBiasScript, IPackableItem, IScript {

		ISmuIBiasScript IBias { get; }
		ISmuVBiasScript VBias { get; }

	}

}
