/*
 * Supplies I/V-t sampling test setups to the primitive-test framework. A setup is either created
 * fresh against the global setup context or rebuilt from a transport package whose name matches
 * the one Export writes. The provider passes a new IvtSamplingTestProfile to its base when it is
 * constructed.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// プリミティブのプロバイダクラス
    /// </summary>
    public class IvtSamplingTestProvider : PrimitiveTestProvider
    {
		public IvtSamplingTestProvider ()
            : base (new IvtSamplingTestProfile ())
		{
		}

        /// <summary>
        /// <see cref="System.ICloneable"></see> 
        /// </summary>
        public override Object Clone ()
        {
            // Hands back this same instance instead of a new object, so a clone of the provider is
            // the provider itself.
            return this; 
        }

        //-- for Setup

        /// <summary>
        /// <see cref="PrimitiveTestProvider.CreateSetup()"></see> 
        /// </summary>
        public override PrimitiveTestSetup CreateSetup ()
		{
            return new IvtSamplingTestSetup (Setup.GlobalContext);
		}

        /// <summary>
        /// <see cref="PrimitiveTestProvider.CreateSetup(Transport.PrimitiveTestSetup)"></see> 
        /// </summary>
        public override PrimitiveTestSetup CreateSetup (Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull (package);

            // The literal must match the name IvtSamplingTestSetup.Export writes. A package for
            // another test type gets null back here rather than an exception.
            if ("I/V-t Sampling" != package.Name)
                return null;

            // Built with the parameterless constructor, so its function starts from the global
            // context before Import fills it from the package.
            IvtSamplingTestSetup setup = new IvtSamplingTestSetup ();
            setup.Import (package);
            return setup;
        }
    }
}
