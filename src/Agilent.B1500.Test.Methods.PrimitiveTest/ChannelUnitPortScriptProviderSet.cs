/*
 * Overrides GetProviders so the base port provider set works with scripting port providers for
 * SMU, CMU and SPGU units.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class ChannelUnitPortScriptProviderSet : ChannelUnitPortSetupProviderSet
    {
        /// <summary>
        /// This array is created once in the static constructor and every instance returns it, so a
        /// change to its elements would show in all sets.
        /// </summary>
        static readonly ChannelUnitPortSetupProvider[] scriptProviders;

        protected override ChannelUnitPortSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }

        public ChannelUnitPortScriptProviderSet()
        {
        }
    
        static ChannelUnitPortScriptProviderSet()
        {
            scriptProviders = new ChannelUnitPortSetupProvider[] {
                                 new SmuPortScriptProvider(),
                                 new CmuPortScriptProvider(),
                                 new SpguPortScriptProvider()
                             };
        }
    }
}
