using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
  /// <summary>
  /// Part of IntegratedGUIEnvironment and as well as behind the GUI for setup the test condition.
  /// </summary>
  [ System.Xml.Serialization.XmlRoot(
    "MultiChannelIvSweepTestSetupProfile",
    Namespace="Agilent.B1500.Test.Methods.PrimitiveTest" ) ]
  [ FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl=false ) ]
  [ Guid( "7EB8FF7F-1135-49d5-8F08-A1C9236AEF5D" ) ]
  public class MultiChannelIvSweepTestSetupProfile: PrimitiveTestSetupProfile {
    /// <summary>
    /// Each setup profile constructs its own test profile. This parameterless constructor is the
    /// one XML serialization uses.
    /// </summary>
    public MultiChannelIvSweepTestSetupProfile()    // Necessary for XML serialization
     : base( new MultiChannelIvSweepTestProfile() ) {
    }

    protected MultiChannelIvSweepTestSetupProfile( MultiChannelIvSweepTestSetupProfile x )
     : base( x ) {
    }

    public override object Clone() {
      return new MultiChannelIvSweepTestSetupProfile( this );
    }
  } // class MultiChannelIvSweepTestSetupProfile
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
