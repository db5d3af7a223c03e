/*
 * Groups the monitor, port, procedure and selector relay scripts. Unlike
 * ISpguControlScriptFunction, it has no bias or SPGU script.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IVersatileScriptFunction {

		IVersatileMonitorScript Monitor { get; }
		IMultiChannelPortScript Port { get; }
		IVersatileProcedureScript Procedure { get; }
		ISelectorSemiconductorRelayScript SelectorRelay { get; }

	}

}
