/*
 * Groups the eight get-only script parts of an I/V-t sampling, with a sampling script where the
 * sweeps have sweep, pulse and timing parts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvtSamplingScriptFunction {

		IAdcScript Adc { get; }
		IMultiChannelBiasScript Bias { get; }
		IIvtSamplingMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		ISmuSamplingScript Sampling { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }
		IMultiChannelSpguScript Spgu { get; }
		IWaitTimeScript Wait { get; }

	}

}
