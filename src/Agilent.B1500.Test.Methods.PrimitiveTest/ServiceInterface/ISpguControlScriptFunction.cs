/*
 * Groups the five scripts that ISpguControlTestSetup.Function gives: bias, monitor, port, selector
 * relay and SPGU. Each is a read-only property.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguControlScriptFunction {

		IMultiChannelBiasScript Bias { get; }
		ISpguControlMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IMultiChannelSpguScript Spgu { get; }

	}

}
