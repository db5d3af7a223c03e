/*
 * Gives the burst, continuous and duration run mode scripts side by side. Each is read-only and
 * each is an IScript.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguRunControlScript {

		ISpguBurstRunModeScript Burst { get; }
		ISpguContinuousRunModeScript Continuous { get; }
		ISpguDurationRunModeScript Duration { get; }

	}

}
