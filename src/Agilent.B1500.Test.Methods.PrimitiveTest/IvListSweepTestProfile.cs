/*
 * Describes the I/V list sweep primitive to the test framework: a fixed display name, description
 * and icon. The Name constant is the package name that the setup's Export writes and that the
 * provider's CreateSetup compares against.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestProfile holds the profile information of IvListSweep primitive.
    /// A user can't edit it.
    /// </summary>
    [XmlRoot(elementName: "IvListSweepTestProfile", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("C1441496-13F4-4271-8FCD-BF4F068E62CC")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class IvListSweepTestProfile : PrimitiveTestProfile
    {
        /// <summary>
        /// Must stay equal to the name in exported packages; a package whose Name differs is
        /// rejected by the provider with null.
        /// </summary>
        public const string Name = "I/V List Sweep";

        /// <summary>
        /// Initializes a new instance of the IvListSweepProfile class.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTestProfile() : base()
        {
        }

        protected override string GetName()
        {
            // Same text as Name.
            return "I/V List Sweep";
        }

        protected override string GetDescription()
        {
            return "List Sweep Measurement using SMU(s)";
        }

        protected override Image GetIcon()
        {
            return CreateIcon();
        }

        private static Image CreateIcon()
        {
            // Loads a new Bitmap on each call from the embedded resource found through the
            // namespace of this type plus the given file name.
            return new Bitmap(typeof(IvListSweepTestProfile), "IvListSweepTestProfile.bmp");
        }
    }
}
