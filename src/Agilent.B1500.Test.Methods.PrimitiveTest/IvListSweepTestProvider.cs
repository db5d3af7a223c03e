using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestProvider provides IvListSweep.
    /// </summary>
    /// <stereotype>concrete class</stereotype>
    public class IvListSweepTestProvider : PrimitiveTestProvider
    {
        public IvListSweepTestProvider()
            : base(new IvListSweepTestProfile())
        {
        }

        /// <summary>
        /// Create a clone object of the IvListSweepTestProvider type. Currently the object doesn't have
        /// a user state, so it just returns itself.
        /// </summary>
        /// <returns>The self object.</returns>
        /// <stereotype>creational</stereotype>
        public override Object Clone()
        {
            // Callers receive this same instance, not a copy, so any state later added to the
            // provider would be shared by every clone.
            return this;
        }

        /// <summary>
        /// Create a IvListSweepTestSetup instance using the globalContext.
        /// The new instance has the minimum default program edit of IvListSweepTestSetup.
        /// </summary>
        /// <returns>A new IvListSweepTestSetup instance.</returns>
        /// <stereotype>creational</stereotype>
        public override PrimitiveTestSetup CreateSetup()
        {
            // Every new setup is bound to the global context held by Setup.
            return new IvListSweepTestSetup(Setup.GlobalContext);
        }

        /// <summary>
        /// Create a IvListSweepTestSetup instance using a PrimiteTestSetup transport object. If
        /// the PrimitiveTestSetup is not an IvListSweepTestSetup, null is returned.
        /// </summary>
        /// <param name="other">The reference object to be cloned.</param>
        /// <returns>A new IvListSweepTestSetup instance as a content of the PrimitiveTestSetup object.</returns>
        /// <stereotype>creational</stereotype>
        public override PrimitiveTestSetup CreateSetup(Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            // A null package throws before the name check.
            Throw.ForNull(package);

            // Only a package whose Name equals the profile name is imported; any other package
            // yields null instead of an exception.
            if (package.Name != IvListSweepTestProfile.Name)
            {
                return null;
            }

            // The parameterless setup starts empty and takes all of its content from the package
            // through Import.
            IvListSweepTestSetup opr = new IvListSweepTestSetup();
            opr.Import(package);
            return opr;
        }
    }
}
