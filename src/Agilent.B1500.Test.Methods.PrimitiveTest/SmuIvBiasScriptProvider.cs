/*
 * Hands the inherited bias-setup provider scriptable SMU_I/SMU_V setups by overriding only its
 * creation step.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

    /// <summary>
    /// Provides scriptable SMU_I/SMU_V bias setups.
    /// </summary>
    public class SmuIvBiasScriptProvider : SmuIvBiasSetupProvider {
        protected override ChannelUnitBiasSetup Create(ISetupContext context, SmuDescriptor smuDscr) {
            // The returned setup holds script-capable current and voltage biases, so its active
            // bias can evaluate expressions and pack them.
            return new SmuIvBiasScript(context, smuDscr);
        }
    }
}
