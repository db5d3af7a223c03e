using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestSetupProfile holds the editable profile information of IvListSweepTest primitive.
    /// A user can edit it.
    /// </summary>
    [XmlRoot(elementName: "IvListSweepTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("E227BD4A-51BA-4666-834C-3ACCEACF21E7")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class IvListSweepTestSetupProfile : PrimitiveTestSetupProfile
    {
        /// <summary>
        /// Create a IvListSweepSetupProfile instance using the GlobalContext.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTestSetupProfile()
            : base(new IvListSweepTestProfile())
        {
        }

        /// <summary>
        /// Creates a IvListSweepSetupProfile instance using the given IvListSweepSetupProfile object.
        /// </summary>
        /// <param name="x">The IvListSweepSetupProfile object.</param>
        /// <stereotype>constructor</stereotype>
        protected IvListSweepTestSetupProfile(IvListSweepTestSetupProfile x)
            : base(x)
        {
        }

        /// <summary>
        /// Create a clone object of the IvListSweepTestSetupProfile type.
        /// </summary>
        /// <returns>A new clone object.</returns>
        /// <stereotype>creational</stereotype>
        public override object Clone()
        {
            // Cloning goes through the protected copy constructor so the clone keeps this runtime
            // type. This class adds no fields, so all copied state is handled by the base, and no
            // new IvListSweepTestProfile is created for the clone.
            return new IvListSweepTestSetupProfile(this);
        }
    }
}
