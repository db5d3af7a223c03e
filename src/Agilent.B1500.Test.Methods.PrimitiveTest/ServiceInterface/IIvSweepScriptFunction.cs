/*
 * Groups ten get-only script parts of an I/V sweep; unlike the list sweep, its Pulse part is an
 * ISmuIvPulseScript rather than a multi-channel one.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvSweepScriptFunction {

		IAdcScript Adc { get; }
		IMultiChannelBiasScript Bias { get; }
		IIvSweepMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		ISmuIvPulseScript Pulse { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IMultiChannelSpguScript Spgu { get; }
		IIvSweepSourceScript Sweep { get; }
		IIvSweepTimingScript Timing { get; }
		IWaitTimeScript Wait { get; }

	}

}
