/*
 * Exposes an ADC script's two parts, HrAdc and HsAdc, as get-only properties.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IAdcScript {

		IHrAdcScript HrAdc { get; }
		IHsAdcScript HsAdc { get; }

	}

}
