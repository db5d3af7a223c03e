/*
 * Pairs an ISmuIMonitorScript and an ISmuVMonitorScript behind one monitor script, which is also
 * packable and an IScript.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvMonitorScript : IChannelUnitMonitorScript, IPackableItem, IScript {

		ISmuIMonitorScript IMonitor { get; }
		ISmuVMonitorScript VMonitor { get; }

	}

}
