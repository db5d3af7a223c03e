/*
 * Abstract base for primitive test profiles, registered as a function module with code, data and
 * private-profile modules. Its nested Binding refers to a profile through the module id kept by
 * ModuleBinding and reads it back as a PrimitiveTestProfile.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [Guid("730E2E49-25C1-4bd1-BCA5-F8C0A7CB662E")]
    [XmlRoot("PrimitiveTestProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public abstract class PrimitiveTestProfile : TestProfile, IPrimitiveTestProfile
    {
        public PrimitiveTestProfile()
        {
        }

        /// <summary>
        /// Serializable reference to a profile; the parameterless constructor lets XML
        /// serialization create it.
        /// </summary>
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.PrimitiveTestProfile")]
        public class Binding : ModuleBinding, ICloneable
        {
            public Binding()
            { }

            public Binding(PrimitiveTestProfile target) : base(target) { }

            /// <summary>
            /// The copy takes only the module id, so it refers to the same profile.
            /// </summary>
            protected Binding(Binding x) : base(x.ModuleId) { }

            public PrimitiveTestProfile Bound
            {
                // Casts whatever module the base resolves; the cast throws if that module is not a
                // PrimitiveTestProfile.
                get { return (PrimitiveTestProfile)base.FunctionModule; }
            }

            public virtual Binding Clone()
            {
                return new Binding(this);
            }

            #region ICloneable メンバ
            object ICloneable.Clone()
            {
                return Clone();
            }
            #endregion
        }
    }
}
