/*
 * Supplies the SMU port setup provider with SmuPortScript instances from its Create override, so
 * the port setups it builds accept scripted unit and comparison values.
 */
using IParameterPack = Agilent.B1500.Transport.IParameterPack;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public class SmuPortScriptProvider: Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuPortSetupProvider {
		// ISetupContext, SmuDescriptor
		protected override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitPortSetup Create (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext context, Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor smuDscr) {
			return new SmuPortScript (context, smuDscr);
			}
		}
	}
