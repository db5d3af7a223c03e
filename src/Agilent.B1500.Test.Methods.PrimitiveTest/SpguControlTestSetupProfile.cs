using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// associated with <see cref="PrimitiveTestSetupProfile"/> for SPGU TRIANGLE/RECTANGLE tasks
    /// </summary>
    [XmlRoot( "SpguControlTestSetupProfile", Namespace = @"Agilent.B1500.Test.Methods.PrimitiveTest" ), Guid( "79CF001E-A410-4eca-A675-6E98EA03B164" ), FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( Agilent.B1500.Library.ServiceInterface.PrivateProfile ), ModificationControl = false )]
    public class SpguControlTestSetupProfile : PrimitiveTestSetupProfile
    {
        /// <remarks>
        /// must provide full quantity of Guid attribute to comply COM interface requirement
        /// </remarks>

        /// <summary> A constructor. </summary>
        public SpguControlTestSetupProfile() : 
                base( new SpguControlTestProfile() )
        {
        }

        /// <summary> A constructor. </summary>
        protected SpguControlTestSetupProfile( SpguControlTestSetupProfile x ) : 
                base( x )
        {
        }

        /// <summary> Clones this . </summary>
        public override object Clone()
        {
            // Copies through the protected constructor. The public constructor instead creates a
            // fresh SpguControlTestProfile for every instance.
            return new SpguControlTestSetupProfile( this );
        }

    }
}
