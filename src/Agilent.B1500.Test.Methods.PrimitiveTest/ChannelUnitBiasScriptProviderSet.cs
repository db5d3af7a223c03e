/*
 * Overrides GetProviders so the base bias provider set works with scripting bias providers for SMU
 * I/V, CMU and SPGU units.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class ChannelUnitBiasScriptProviderSet : ChannelUnitBiasSetupProviderSet
    {
        /// <summary>
        /// This array is built once by the static constructor and shared by every instance, so each
        /// set returns the same array object from GetProviders.
        /// </summary>
        static readonly ChannelUnitBiasSetupProvider[] scriptProviders;

        protected override ChannelUnitBiasSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }

        public ChannelUnitBiasScriptProviderSet()
        {
        }
    
        static ChannelUnitBiasScriptProviderSet()
        {
            scriptProviders = new ChannelUnitBiasSetupProvider[] {
                                 new SmuIvBiasScriptProvider(),
                                 new CmuVBiasScriptProvider(),
                                 new SpguBiasScriptProvider()
                             };
        }
    } // end of class
} // end of namespace
