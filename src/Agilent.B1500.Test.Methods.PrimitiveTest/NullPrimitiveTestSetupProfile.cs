using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using System.Runtime.InteropServices;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    ///<summary>
    /// <l>ja</l>
    /// クラスは、空の <see cref="NullPrimitiveTestSetupProfile">PrimitiveTestSetupProfile</see> クラスを表します。
    /// <l>en</l>
    /// Represents an empty PrimitiveTestSetupProfile.
    /// <l>en</l>
    /// </summary>
    [Guid("05FFB2E9-236C-4a81-8E89-202BC3885959")]
    [XmlRoot("NullPrimitiveTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile))]
    public class NullPrimitiveTestSetupProfile : PrimitiveTestSetupProfile
    {
        ///<summary>
        /// <l>ja</l>
        /// <see cref="NullPrimitiveTestSetupProfile">PrimitiveTestProfile</see> クラスのインスタンスを目的に.
        /// </l>
        /// <l>en</l>
        /// Creates a new <see cref="NullPrimitiveTestSetupProfile">PrimitiveTestSetupProfile</see> instance.
        /// </l>
        /// </summary>
        public NullPrimitiveTestSetupProfile() : base(new NullPrimitiveTestProfile()) { }

        /// <summary>
        /// Copies the setup profile.
        /// </summary>
        public override object Clone()
        {
            // A fresh instance serves as the copy because this class holds no state of its own
            // beyond the new NullPrimitiveTestProfile.
            return new NullPrimitiveTestSetupProfile();
        }

        /// <summary>
        /// Provides the name of the profile.
        /// </summary>
        protected override string GetName()
        {
            // An empty name and description mark the null setup profile, matching
            // NullPrimitiveTestProfile.
            return string.Empty;
        }
        /// <summary>
        /// Provides the description of the profile.
        /// </summary>
        protected override string GetDescription()
        {
            return string.Empty;
        }
    }
}
