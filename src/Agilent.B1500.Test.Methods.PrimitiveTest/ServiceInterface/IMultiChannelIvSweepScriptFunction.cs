/*
 * Groups ten read-only script parts under one function object: ADC, bias, monitor, port, pulse,
 * selector relay, SPGU, sweep, timing and wait. No setter is declared, so callers change a part
 * through the object it returns.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelIvSweepScriptFunction {

		IAdcScript Adc { get; }
		IMultiChannelBiasScript Bias { get; }
		IMultiChannelIvSweepMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		IMultiChannelIvPulseScript Pulse { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IMultiChannelSpguScript Spgu { get; }
		IMultiChannelIvSweepSourceScript Sweep { get; }
		IIvSweepTimingScript Timing { get; }
		IWaitTimeScript Wait { get; }

	}

}
