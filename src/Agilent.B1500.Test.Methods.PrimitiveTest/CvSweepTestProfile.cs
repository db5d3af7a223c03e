/*
 * Registers the C-V sweep measurement as a primitive test profile and supplies the name,
 * description and icon the base profile reports.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [Guid("B19CE651-B8A2-443d-BDD1-4A22AEDCCD6D")]
    [XmlRoot("CvSweepTestProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class CvSweepTestProfile : PrimitiveTestProfile, IPrimitiveTestProfile
    {
        /// <summary>
        /// CvSweepTestProvider also matches this against an imported package's name, so packages
        /// stored under another name are not recognised.
        /// </summary>
        public const string Name = "C-V Sweep";

        public CvSweepTestProfile()
        {
        }

        protected override string GetName()
        {
            return Name;
        }

        protected override string GetDescription()
        {
            return "C/V Sweep Measurement using CMU";
        }

        protected override Image GetIcon()
        {
            return CreateIcon();
        }

        /// <summary>
        /// Loads the bitmap from a resource embedded beside this type and builds a new Image on
        /// each call.
        /// </summary>
        private static Image CreateIcon()
        {
            return new Bitmap(typeof(CvSweepTestProfile), "CvSweepTestProfile.bmp");
        }
    }
}
