/*
 * Extends ICmuAdcIntegTimeSetup with a settable CoeffScript string beside the setup's own members.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICmuAdcIntegTimeScript : ICmuAdcIntegTimeSetup {

		string CoeffScript { get; set; }

	}

}
