/*
 * Describes the Multi Channel I/V Sweep test to the test library by name, description and icon.
 * Name is the fixed key that providers compare against and write into exported packages.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using ThisInterface=Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IPrimitiveTestProfile;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

  /// <summary>A multi channel I/V sweep test profile</summary>
  [ FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl=false ) ]
  [ Guid( "E2E9FADA-39A6-4f8d-BFBE-14B7E4AE3E78" ),
    System.Xml.Serialization.XmlRoot
      ( "MultiChannelIvSweepTestProfile", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest" ) ]
  public class MultiChannelIvSweepTestProfile: PrimitiveTestProfile, ThisInterface {
    // Fixed, hardwired identifying string
    public const string Name="Multi Channel I/V Sweep";


    //  Standard constructor.
    public MultiChannelIvSweepTestProfile() {     // Necessary for XML serialization
    }

    /// <summary>
    /// This constant string is matched exactly by MultiChannelIvSweepTestProvider.CreateSetup when
    /// choosing packages to import.
    /// </summary>
    protected override string GetName() {
      return Name;
    }

    protected override string GetDescription() {
      return "Multi Channel I/V Sweep Measurement using SMU(s)";
    }

    protected override Image GetIcon() {
      // A new Bitmap is created on each call.
      return CreateIcon();
    }

    private static Image CreateIcon() {
      // The bitmap comes from an embedded resource found by this type's namespace plus the given
      // file name.
      return new Bitmap( typeof( MultiChannelIvSweepTestProfile ), "MultiChannelIvSweepTestProfile.bmp" );
    }
  } // class MultiChannelIvSweepTestProfile
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
