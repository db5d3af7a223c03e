using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestSetupPluginProvider provides IvListSweepTestSetupPlugin object.
    /// </summary>
    [XmlRoot(elementName: "IvListSweepTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("E85DB6AB-BDDB-4d14-9216-60C2AF342516")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class IvListSweepTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
    {
        /// <summary>
        /// One static profile instance is shared by every provider and returned by every
        /// GetTestProfile call.
        /// </summary>
        private static readonly IvListSweepTestProfile testProfile = new IvListSweepTestProfile();

        /// <summary>
        /// Create a IvListSweepTestSetupPluginvProvider instance using the default constructor of super class.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTestSetupPluginProvider()
            : base() { }

        /// <summary>
        /// Creates a IvListSweepTestSetupPluginProvider instance using the given
        /// IvListSweepTestSetupPluginProvider object.
        /// </summary>
        /// <param name="x">The IvListSweepTestSetupPluginProvider object.</param>
        /// <stereotype>constructor</stereotype>
        protected IvListSweepTestSetupPluginProvider(IvListSweepTestSetupPluginProvider x)
            : base(x) { }

        /// <summary>
        /// Create a clone object of the IvListSweepTestSetupPluginProvider type.
        /// </summary>
        /// <returns>A new clone object.</returns>
        /// <stereotype>creational</stereotype>
        public override object Clone()
        {
            // Cloning goes through the protected copy constructor so the clone keeps this runtime
            // type.
            return new IvListSweepTestSetupPluginProvider(this);
        }

        /// <summary>
        /// Create a IvListSweepTestSetupPlugin instance with an IvListSweepTestSetup instance.
        /// </summary>
        /// <returns>A new IvListSweepTestSetupPlugin instance.</returns>
        /// <stereotype>creational</stereotype>
        public override ITestSetupPlugin CreateTestSetupPlugin()
        {
            // Each call makes a new plugin. Its setup uses the context constructor with the global
            // context, so the function starts from CreateMinimum rather than the full default.
            return new TestSetupPlugin(new IvListSweepTestSetup(Setup.GlobalContext));
        }

        /// <summary>
        /// Whether the IvListSweepTestSetupPluginProvider can provide a
        /// IvListSweepTestSetupPlugin instance. Only when the given plugin is not null, and its
        /// plugin is the IvListSweepTestSetup type, it returns true.
        /// </summary>
        /// <param name="plugin">The plugin object to check the validation of creation.</param>
        /// <returns>If it can create a IvListSweepTestSetupPlugin, returns true. Otherwise, returns false.</returns>
        /// <stereotype>query</stereotype>
        public override bool CanCreate(ITestSetupPlugin plugin)
        {
            // A null plugin gives false instead of throwing. Setups derived from
            // IvListSweepTestSetup are accepted as well.
            return ((plugin != null) && (plugin.TestSetup is IvListSweepTestSetup));
        }

        protected override TestProfile GetTestProfile()
        {
            return testProfile;
        }
    }
}
