/*
 * Holds two pulse source scripts of the same type, Primary and Secondary, plus a pulse switch
 * script.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguPulseScript {

		ISpguPulseSourceScript Primary { get; }
		ISpguPulseSwitchScript PulseSwitch { get; }
		ISpguPulseSourceScript Secondary { get; }

	}

}
