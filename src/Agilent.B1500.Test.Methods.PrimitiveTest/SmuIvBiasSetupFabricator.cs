/*
 * Chooses which of a setup's two stored biases, IBias or VBias, becomes its active Bias, based on
 * an output mode that is first checked against a set of allowed modes. The public methods return
 * null for a null setup. Otherwise they resolve the mode and pass it to a private overload, which
 * edits the setup in place and returns the same object. The single-channel path marks pulse modes
 * with Pulsed, and the multi-channel path uses MultiChannelPulsed instead.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using Instrumentation.Models.AgB1500A.Primitives;
    using DataModels;
    using ServiceInterface;

    public static class SmuIvBiasSetupFabricator
    {
        public static SmuIvBiasSetup Fabricate(SmuIvBiasSetup setup, IDescriptor mode, IDescriptorSet modes)
        {
            if (setup == null)
            {
                return null;
            }

            // The requested mode is kept if the set contains it or the set is empty; otherwise the
            // first allowed mode is used. For example, with modes {V, I}, a request for IPulse
            // becomes V. The set must not be null, since Contains is called on it.
            return Fabricate(setup, modes.Contains(mode) || modes.Count < 1 ? mode : modes[0]);
        }

        public static SmuIvBiasSetup FabricateForMultiChannel(SmuIvBiasSetup setup, IDescriptor mode, IDescriptorSet modes)
        {
            if (setup == null)
            {
                return null;
            }

            // Resolves the mode by the same rule as Fabricate; only the pulse flag set afterwards
            // differs.
            return FabricateForMultiChannel(setup, modes.Contains(mode) || modes.Count < 1 ? mode : modes[0]);
        }

        private static SmuIvBiasSetup Fabricate(SmuIvBiasSetup setup, IDescriptor mode)
        {
            if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.I)
            {
                setup.Bias = setup.IBias;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.V)
            {
                setup.Bias = setup.VBias;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.IPulse)
            {
                setup.Bias = setup.IBias;
                // Pulsed is set after Bias is assigned, so it lands on whatever object the Bias
                // getter now returns.
                setup.Bias.Pulsed = true;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.VPulse)
            {
                setup.Bias = setup.VBias;
                setup.Bias.Pulsed = true;
            }
            else
            {
                // Any mode other than the four listed, including null, leaves Bias as it was and
                // only sets InCommonMode.
                setup.InCommonMode = true;
            }

            return setup;
        }

        private static SmuIvBiasSetup FabricateForMultiChannel(SmuIvBiasSetup setup, IDescriptor mode)
        {
            if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.I)
            {
                setup.Bias = setup.IBias;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.V)
            {
                setup.Bias = setup.VBias;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.IPulse)
            {
                setup.Bias = setup.IBias;
                // Sets MultiChannelPulsed rather than Pulsed.
                setup.Bias.MultiChannelPulsed = true;
            }
            else if (mode == Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.VPulse)
            {
                setup.Bias = setup.VBias;
                setup.Bias.MultiChannelPulsed = true;
            }
            else
            {
                setup.InCommonMode = true;
            }

            return setup;
        }
    }
}
