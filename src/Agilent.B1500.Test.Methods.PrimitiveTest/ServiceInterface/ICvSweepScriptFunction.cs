/*
 * Groups the ten get-only script parts of a C-V sweep: CMU ADC, bias, impedance mode, monitor,
 * port, selector relay, SMU ADC, sweep source, timing and wait.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICvSweepScriptFunction {

		ICmuAdcScript Adc { get; }
		IMultiChannelBiasScript Bias { get; }
		ICmuImpedanceModeScript ImpedanceMode { get; }
		ICvSweepMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IAdcScript SmuAdc { get; }
		ICvSweepSourceScript Sweep { get; }
		ICvSweepTimingScript Timing { get; }
		IWaitTimeScript Wait { get; }

	}

}
