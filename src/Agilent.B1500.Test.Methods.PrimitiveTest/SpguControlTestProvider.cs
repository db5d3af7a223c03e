using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Factory class to create a instance of <see cref="SpguControlTestSetup"/>.
    /// </summary>
    public class SpguControlTestProvider : PrimitiveTestProvider
    {
        /// <summary>
        /// Every provider owns its own SpguControlTestProfile instance.
        /// </summary>
        public SpguControlTestProvider()
            : base( new SpguControlTestProfile() )
        {
        }

        /// <summary>
        /// no implementation
        /// </summary>
        public override object Clone()
        {
            // Returns this same instance, so a clone shares all of its state with the original.
            return this;
        }

        /// <summary>
        /// Create a <see cref="SpguControlTestSetup"/> with default setting
        /// </summary>
        /// <returns>a handle to newly created <see cref="PrimitiveTestSetup"/></returns>
        public override PrimitiveTestSetup CreateSetup()
        {
            // Goes through the minimum fabrication path, so the new setup already holds one SPGU
            // port.
            return new SpguControlTestSetup( Setup.GlobalContext );
        }

        /// <summary>
        /// duplicate a <see cref="SpguControlTestSetup"/> according to a passed package
        /// </summary>
        /// <param name="package">a handle to a package that may hold a <see cref="SpguControlTestSetup"/></param>
        /// <returns>If success, returns a handle to a newly created <see cref="PrimitiveTestSetup"/>; Otherwise null</returns>
        public override PrimitiveTestSetup CreateSetup( Agilent.B1500.Transport.PrimitiveTestSetup package )
        {
            Throw.ForNull( package );

            // A package for another test gives null rather than an exception.
            if ( package.Name != SpguControlTestProfile.Name )
            {
                return null;
            }

            // The parameterless constructor leaves the function empty; Import supplies its
            // content.
            SpguControlTestSetup test = new SpguControlTestSetup();
            test.Import( package );
            return test;
        }
    }
}
