/*
 * Makes the inherited bias provider create CmuVBiasScript objects, so the setups it returns can
 * carry a source script.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class CmuVBiasScriptProvider : CmuVBiasSetupProvider
	{
		protected override ChannelUnitBiasSetup Create (ISetupContext context, CmuDescriptor cmuDscr)
		{
			return new CmuVBiasScript (context, cmuDscr);
		}
	}
}
