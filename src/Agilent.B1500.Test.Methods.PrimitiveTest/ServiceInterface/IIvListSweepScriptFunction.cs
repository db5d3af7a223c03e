/*
 * Groups the ten get-only script parts of an I/V list sweep: ADC, bias, monitor, port,
 * multi-channel pulse, selector relay, SPGU, sweep source, timing and wait.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvListSweepScriptFunction {

		IAdcScript Adc { get; }
		IMultiChannelBiasScript Bias { get; }
		IIvListSweepMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		IMultiChannelIvPulseScript Pulse { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IMultiChannelSpguScript Spgu { get; }
		IIvListSweepSourceScript Sweep { get; }
		IIvListSweepTimingScript Timing { get; }
		IWaitTimeScript Wait { get; }

	}

}
