/*
 * Exposes four get-only averaging scripts for the HsAdc: Auto, Manual, Plc and Time.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IHsAdcScript {

		IHsAdcAutoAveragingScript Auto { get; }
		IHsAdcManualAveragingScript Manual { get; }
		IHsAdcPlcAveragingScript Plc { get; }
		IHsAdcTimeAveragingScript Time { get; }

	}

}
