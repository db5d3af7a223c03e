/*
 * Creates MultiChannelIvSweepTestSetup objects, either with default values or imported from a
 * transport package carrying this test's name.
 */
using A=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
  public class MultiChannelIvSweepTestProvider: PrimitiveTestProvider {
    public MultiChannelIvSweepTestProvider()
     : base( new MultiChannelIvSweepTestProfile() ) {
    }

    public override object Clone() {
      // Returns the same instance, so all "clones" share one provider.
      return this;
    }

    public override PrimitiveTestSetup CreateSetup() {
      return new MultiChannelIvSweepTestSetup( A.Setup.GlobalContext );
    }

    // Throws ArgumentNullException:
    //  package==null
    public override PrimitiveTestSetup CreateSetup( Transport.PrimitiveTestSetup package ) {
      Throw.ForNull( package );
      // Packages made by another test give null rather than an exception.
      if ( package.Name!=MultiChannelIvSweepTestProfile.Name )
        return null;
      MultiChannelIvSweepTestSetup setup=new MultiChannelIvSweepTestSetup();
      setup.Import( package );
      return setup;
    }
  } // class MultiChannelIvSweepTestProvider
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
