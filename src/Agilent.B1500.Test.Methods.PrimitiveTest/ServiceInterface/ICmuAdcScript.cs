/*
 * A packable script that gives get-only access to its Auto and Plc parts.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICmuAdcScript : IPackable {

		ICmuAdcAutoIntegTimeScript Auto { get; }
		ICmuAdcPlcIntegTimeScript Plc { get; }

	}

}
