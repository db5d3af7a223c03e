/*
 * Profile for the I/V-t sampling test setup: it hands its base a new IvtSamplingTestProfile and
 * clones through the protected copy constructor.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("IvtSamplingTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	[Guid ("2A2A220F-62A0-48fc-8B9C-D7DA29DDDBFB")]
	[FunctionModuleAttribute (typeof (CodeModule), typeof (DataModule), typeof (PrivateProfile), ModificationControl=false)]
    public class IvtSamplingTestSetupProfile 
        : PrimitiveTestSetupProfile
    {
        /// <summary>
        /// Each setup profile gets its own IvtSamplingTestProfile instance, unlike the static one
        /// shared by the plugin provider.
        /// </summary>
        public IvtSamplingTestSetupProfile()
            : base (new IvtSamplingTestProfile())
        {
        }

        // for Clone
        protected IvtSamplingTestSetupProfile (IvtSamplingTestSetupProfile x)
            : base (x)
        {
        }

        public override Object Clone()
        {
            return new IvtSamplingTestSetupProfile (this); 
        }
    }
}
