/*
 * Overrides GetProviders so the base monitor provider set works with scripting monitor providers,
 * one for SMU I/V units and one for CMU units.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
public class ChannelUnitMonitorScriptProviderSet : ChannelUnitMonitorSetupProviderSet
    {
        /// <summary>
        /// This array is built once by the static constructor and shared by every instance, which
        /// all return this same array object.
        /// </summary>
        static readonly ChannelUnitMonitorSetupProvider[] scriptProviders;
    
        protected override ChannelUnitMonitorSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }
        public ChannelUnitMonitorScriptProviderSet()
        {
        }
        static ChannelUnitMonitorScriptProviderSet()
        {
            scriptProviders = new ChannelUnitMonitorSetupProvider[] {
                                 new SmuIvMonitorScriptProvider(),
                                 new CmuCMonitorScriptProvider()
                             };
        }
    } // end of class
} // end of namespace
