/*
 * Creates C-V sweep test setups, either new ones bound to the global setup context or ones rebuilt
 * from a transport package.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class CvSweepTestProvider : PrimitiveTestProvider
    {
        public CvSweepTestProvider() : base(new CvSweepTestProfile())
        { }

        /// <summary>
        /// Returns the same instance; the provider holds only its profile.
        /// </summary>
        public override object Clone()
        {
            return this;
        }

        public override PrimitiveTestSetup CreateSetup()
        {
            return new CvSweepTestSetup(Setup.GlobalContext);
        }

        /// <summary>
        /// A package for another test yields null rather than an exception; a null package is
        /// rejected.
        /// </summary>
        public override PrimitiveTestSetup CreateSetup(Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull(package);
            if (package.Name != CvSweepTestProfile.Name)
            {
                return null;
            }
            else
            {
                // The setup is created without the global context and then filled from the
                // package.
                CvSweepTestSetup primitiveTestSetup = new CvSweepTestSetup();
                primitiveTestSetup.Import(package);
                return primitiveTestSetup;
            }
        }
    }
}
