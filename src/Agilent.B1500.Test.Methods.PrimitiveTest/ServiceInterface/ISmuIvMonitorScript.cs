namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvMonitorScript : IChannelUnitMonitorScript, IScript {

		ISmuIMonitorScript IMonitor { get; }
		ISmuVMonitorScript VMonitor { get; }

	}

}
