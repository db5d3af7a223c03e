/*
 * Exposes the HrAdc's integration time scripts for the Auto, Manual and Plc settings, each
 * get-only.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IHrAdcScript {

		IHrAdcAutoIntegTimeScript Auto { get; }
		IHrAdcManualIntegTimeScript Manual { get; }
		IHrAdcPlcIntegTimeScript Plc { get; }

	}

}
