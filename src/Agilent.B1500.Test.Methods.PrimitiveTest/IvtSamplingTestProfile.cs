/*
 * Describes the "I/V-t Sampling" primitive test profile by supplying its name, description and
 * icon to the base class. The FunctionModule attribute ties it to its code, data and private
 * profile types, and the Guid gives it a fixed COM identity.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    using Agilent.B1500.Library;
    using Agilent.B1500.Library.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

    [Guid("A1B3279F-49A7-46f9-B94B-62B712997CAD")]
    [XmlRoot("IvtSamplingTestProfile", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl=false)]
    public class IvtSamplingTestProfile : PrimitiveTestProfile, IPrimitiveTestProfile
    {
        public const string Name = "I/V-t Sampling";

        public IvtSamplingTestProfile() {}

        protected override string GetName()
        {
            return IvtSamplingTestProfile.Name;
        }

        protected override string GetDescription()
        {
            return @"I/V-t Sampling Measurement using SMU(s)";
        }

        protected override Image GetIcon()
        {
            return CreateIcon();
        }

        private static Image CreateIcon()
        {
            // Loads the bitmap resource from the profile type's assembly under that type's
            // namespace, creating a new Image on every call.
            return new Bitmap(typeof(IvtSamplingTestProfile), "IvtSamplingTestProfile.bmp");
        }
    }
}
