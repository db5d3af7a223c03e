/*
 * Plugs the Multi Channel I/V Sweep setup into the test setup plug-in framework. It makes new
 * plug-ins around a setup with the global context. It answers which plug-ins it can handle, and
 * all instances share one static test profile.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using A=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Std=Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using ThisInterface=Agilent.B1500.Test.Methods.ServiceInterface.ITestSetupPluginProvider;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
  /// <summary>The test setup plug-in provider class for Multi Channel I/V Sweep test.</summary>
  [System.Runtime.InteropServices.Guid("A7DD8A4F-E268-46e7-A7CF-9FEA08D6627C"),
    FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl=false ),
    System.Xml.Serialization.XmlRoot("MultiChannelIvSweepTestSetupPluginProvider", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class MultiChannelIvSweepTestSetupPluginProvider: PrimitiveTestSetupPluginProvider {
    public MultiChannelIvSweepTestSetupPluginProvider() {     // Necessary for XMLSerializer
    }

    protected MultiChannelIvSweepTestSetupPluginProvider( MultiChannelIvSweepTestSetupPluginProvider x)
      : base( x ) {
    }

    public override object Clone() {
      return new MultiChannelIvSweepTestSetupPluginProvider( this );
    }

    public override Std.ITestSetupPlugin CreateTestSetupPlugin() {
      // Each call wraps a new setup built with the global setup context.
      return new TestSetupPlugin( new MultiChannelIvSweepTestSetup( A.Setup.GlobalContext ) );
    }

    public override bool CanCreate( Std.ITestSetupPlugin plugin ) {
      // Null plug-ins and plug-ins holding any other setup type are rejected.
      return plugin!=null && plugin.TestSetup is MultiChannelIvSweepTestSetup;
    }

    protected override TestProfile GetTestProfile() {
      return testProfile;
    }

    /// <summary>
    /// One profile instance is shared by all providers of this type.
    /// </summary>
    static readonly MultiChannelIvSweepTestProfile testProfile=new MultiChannelIvSweepTestProfile();
  } // class MultiChannelIvSweepTestSetupPluginProvider
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
