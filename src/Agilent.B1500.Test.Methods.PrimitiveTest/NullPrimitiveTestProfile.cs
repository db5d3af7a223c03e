using System.Drawing;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using System.Runtime.InteropServices;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    ///<summary>
    /// <l>ja</l>
    /// クラスは、空の <see cref="PrimitiveTestProfile">PrimitiveTestProfile</see> クラスを表します。
    /// </l>
    /// <l>en</l>
    /// Represents an empty PrimitiveTestProfile.
    /// en</l>
    /// </summary>
    [XmlRoot("NullPrimitiveTestProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("6A337580-BDCA-4113-9B10-539019AB6953")]
    [FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile))]
    public class NullPrimitiveTestProfile : PrimitiveTestProfile
    {
        ///<summary>
        /// <l>ja</l>
        /// <see cref="NullPrimitiveTestProfile">PrimitiveTestProfile</see> クラスのインスタンスを目的に.
        /// </l>
        /// <l>en</l>
        /// Creates a new <see cref="NullPrimitiveTestProfile">PrimitiveTestProfile</see> instance.
        /// </l>
        /// </summary>
        public NullPrimitiveTestProfile() : base() { }

        /// <summary>
        /// Provides the name of the profile.
        /// </summary>
        protected override string GetName()
        {
            // An empty name and description mark the null profile; the icon comes from the shared
            // null icon.
            return string.Empty;
        }
        /// <summary>
        /// Provides the description of the profile.
        /// </summary>
        protected override string GetDescription()
        {
            return string.Empty;
        }
        /// <summary>
        /// Provides the icon of the profile.
        /// </summary>
        protected override System.Drawing.Image GetIcon()
        {
            // This returns the shared null icon from TestProfile rather than creating one for this
            // profile.
            return TestProfile.GetNullIcon();
        }
    }
}
