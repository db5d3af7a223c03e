using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// The program component provider group of the primitive tests this assembly provides, as the host loads it:
    /// one plug-in socket provider a test setup plug-in provider.
    /// </summary>
    public class StandardPrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        /// <summary>
        /// As in the test catalog, each argument gets its own array of new sockets under the group
        /// name "Primitive Test".
        /// </summary>
        public StandardPrimitiveTestPluginProviderGroup() : base("Primitive Test", CreateProviders(), CreateProviders()) { }

        /// <summary>
        /// Each test setup plug-in provider is wrapped in a socket of its own.
        /// </summary>
        private static PluginSocketProvider[] CreateProviders()
        {
            return new PluginSocketProvider[] {
                new PluginSocketProvider(new IvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new MatrixTestSetupPluginProvider()),
                new PluginSocketProvider(new IvtSamplingTestSetupPluginProvider()),
                new PluginSocketProvider(new CvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new SpguControlTestSetupPluginProvider()),
                new PluginSocketProvider(new VersatileTestSetupPluginProvider()),
                new PluginSocketProvider(new MultiChannelIvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvListSweepTestSetupPluginProvider()),
            };
        }
    }
}
