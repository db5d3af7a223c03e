using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// associated with <see cref="PrimitiveTestProfile"/> for SPGU TRIANGLE/RECTANGLE tasks
    /// </summary>
    [XmlRoot( "SpguControlTestProfile", Namespace = @"Agilent.B1500.Test.Methods.PrimitiveTest" ), FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( Agilent.B1500.Library.ServiceInterface.PrivateProfile ), ModificationControl = false ), Guid( "3AA44A9D-5024-42eb-9CE9-C538E80602CD" )]
    public class SpguControlTestProfile : PrimitiveTestProfile, IPrimitiveTestProfile
    {
        /// <remarks>
        /// must provide full quantity of Guid attribute to comply COM interface requirement
        /// </remarks>

        /// <summary>
        /// The name of the test.
        /// </summary>
        public new const string Name = @"SPGU Control";

        /// <summary>
        /// Returns new <see cref="SpguControlTestProfile"/>.
        /// </summary>
        public SpguControlTestProfile()
        {
        }

        /// <summary>
        /// name of this test
        /// </summary>
        protected override string GetName()
        {
            // Name is also compared against package names in SpguControlTestProvider and written
            // into exported packages. Changing it stops existing packages from importing.
            return Name;
        }

        /// <summary>
        /// description of this test
        /// </summary>
        protected override string GetDescription()
        {
            // Returned unchanged to the base class as the test description.
            return @"Control SPGU(s)";
        }

        /// <summary>
        /// icon of this test
        /// </summary>
        protected override Image GetIcon()
        {
            // Each call builds a new Bitmap; nothing is cached here.
            return CreateIcon();
        }

        /// <summary>
        /// create a icon
        /// </summary>
        private static Image CreateIcon()
        {
            // Bitmap(Type, string) loads an embedded resource from the type's assembly, scoped by
            // the type's namespace. It throws ArgumentException if the resource is not embedded
            // under that name.
            return new Bitmap( typeof( SpguControlTestProfile ), @"SpguControlTestProfile.bmp" );
        }
    }
}
