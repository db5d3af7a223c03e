/*
 * Plugs the I/V-t sampling setup into the test-setup plugin framework. It creates plugins that
 * wrap a new setup on the global context and recognises plugins holding such a setup. It also
 * reports one test profile that every instance shares. Clone builds a new provider through the
 * protected copy constructor.
 */
using System;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives; 
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("IvtSamplingTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	[Guid ("8E1A94EA-C09D-49c9-8E32-A5E904D16619")]
	[FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl=false)]
    public class IvtSamplingTestSetupPluginProvider 
        : PrimitiveTestSetupPluginProvider
    {
        /// <summary>
        /// <see cref="PrimitiveTestProvider.testProfile"></see> 
        /// </summary>
        private static readonly IvtSamplingTestProfile testProfile = new IvtSamplingTestProfile();

        /// <summary>
        /// Parameter less constructor
        /// </summary>
        public IvtSamplingTestSetupPluginProvider ()
		{
        }

        /// <summary>
        /// for Clone
        /// </summary>
        protected IvtSamplingTestSetupPluginProvider (IvtSamplingTestSetupPluginProvider x)
            : base (x)
        {
        }

        /// <summary>
        /// <see cref="ICloneable.Clone"></see> 
        /// </summary>
        public override object Clone()
        {
            return new IvtSamplingTestSetupPluginProvider (this); 
        }

        /// <summary>
        /// <see cref="TestSetupPluginProvider.CreateTestSetupPlugin()"></see> 
        /// </summary>
        public override ITestSetupPlugin CreateTestSetupPlugin()
		{
            // Each call wraps a newly built setup, so plugins do not share setup state.
            return new TestSetupPlugin (
                new IvtSamplingTestSetup (Setup.GlobalContext));
		}

        public override bool CanCreate (ITestSetupPlugin plugin)
        {
            // False for a null plugin or for one whose setup is another type; subclasses of
            // IvtSamplingTestSetup also match.
            return (null != plugin && plugin.TestSetup is IvtSamplingTestSetup);
        }

        /// <summary>
        /// Returns the static profile created once for the type, the same object from every
        /// instance and clone.
        /// </summary>
        protected override TestProfile GetTestProfile()
        {
            return testProfile;
        }
    }
}
