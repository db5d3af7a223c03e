/*
 * Holds a settable name and description plus a read-only test profile.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPrimitiveTestSetupProfile {

		string Description { get; set; }
		string Name { get; set; }
		IPrimitiveTestProfile TestProfile { get; }

	}

}
