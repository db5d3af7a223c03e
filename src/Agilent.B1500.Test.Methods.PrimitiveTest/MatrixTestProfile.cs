/*
 * Supplies the fixed name, description and icon of the Switching Matrix Control primitive test
 * through the PrimitiveTestProfile overrides.
 */
#region Using Directives
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Test.Methods.ServiceInterface;
#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    //-----------------------------------------------------------------------------------------------------

    // [PA] Public
    #region MatrixTestProfile
    [Guid("AAF1512E-61BA-4fd3-A342-A1B7DFC35EED")]
    [FunctionModuleAttribute(
        typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile),
        ModificationControl=false)]
    [XmlRoot("MatrixTestProfile", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MatrixTestProfile : PrimitiveTestProfile
    {
        // public constant
        public const string     Name = "Switching Matrix Control";


        public MatrixTestProfile():base()
        {
        }

        // [PR] Private

        protected override string GetName()
        {
            // MatrixTestProvider compares incoming package names against this value to decide
            // whether a package is a matrix setup.
            return Name;
        }

        protected override string GetDescription()
        {
            return "Control Switching Matrix";
        }

        protected override Image GetIcon()
        {
            return CreateIcon();
        }

        // [PS] Private Static
        protected static Image CreateIcon()
        {
            // Loads the MatrixTestProfile.bmp resource scoped to this type's namespace in its
            // assembly, creating a new Image on every call.
            return new Bitmap(
                typeof(MatrixTestProfile),
                "MatrixTestProfile.bmp");
        }
    }
    #endregion
}
