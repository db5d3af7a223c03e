/*
 * Plugs the SPGU control task into the test setup plugin mechanism. It creates plugins that wrap a
 * new SpguControlTestSetup built on the global setup context, recognises plugins whose setup is of
 * that type, and reports one shared SpguControlTestProfile.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot( "SpguControlTestSetupPluginProvider", Namespace = @"Agilent.B1500.Test.Methods.PrimitiveTest" ), Guid( "016D41B4-9AD6-4276-936F-3FD80D2140ED" ), FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( Agilent.B1500.Library.ServiceInterface.PrivateProfile ), ModificationControl = false )]
    public class SpguControlTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
    {
        /// <remarks>
        /// must provide full quantity of Guid attribute to comply COM interface requirement
        /// </remarks>
        private static readonly SpguControlTestProfile testProfile = new SpguControlTestProfile();

        public SpguControlTestSetupPluginProvider()
        {
        }

        /// <summary>
        /// clone constructor
        /// </summary>
        protected SpguControlTestSetupPluginProvider( SpguControlTestSetupPluginProvider x )
            : base( x )
        {
        }

        public override object Clone()
        {
            return new SpguControlTestSetupPluginProvider( this );
        }

        public override ITestSetupPlugin CreateTestSetupPlugin()
        {
            // Each call builds a fresh setup through the context constructor, so the plugin starts
            // with the minimum SPGU function.
            return new TestSetupPlugin( new SpguControlTestSetup( Setup.GlobalContext ) );
        }

        public override bool CanCreate( ITestSetupPlugin plugin )
        {
            // A null plugin is rejected, and a setup of a derived type also passes the is check.
            return plugin != null && plugin.TestSetup is SpguControlTestSetup;
        }

        protected override TestProfile GetTestProfile()
        {
            // Every provider instance, clones included, returns the same static profile object.
            return SpguControlTestSetupPluginProvider.testProfile;
        }
    }
}
