/*
 * Gathers the SPGU script parts as five read-only properties: ALWG waveform, load, output
 * impedance, pulse and run control.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelSpguScript {

		IMultiChannelSpguAlwgScript Alwg { get; }
		IMultiChannelSpguLoadScript Load { get; }
		IMultiChannelSpguOutputImpedanceScript OutputImpedance { get; }
		IMultiChannelSpguPulseScript Pulse { get; }
		ISpguRunControlScript RunControl { get; }

	}

}
