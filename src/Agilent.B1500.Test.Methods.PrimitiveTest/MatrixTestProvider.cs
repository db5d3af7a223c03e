/*
 * Creates MatrixTestSetup objects for the Switching Matrix Control test, either fresh from the
 * global matrix context or by importing a transport package.
 */
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using System;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region MatrixTestProvider
    public class MatrixTestProvider:PrimitiveTestProvider
    {
        public MatrixTestProvider():base(new MatrixTestProfile())
        {
        }

        #region ICloneable members

        public override Object Clone()
        {
            // Returns this instance itself, so every clone shares one provider.
            return this;
        }
        #endregion


        #region IPrimitiveTestProvider
        public override PrimitiveTestSetup CreateSetup()
        {
            return new MatrixTestSetup(GlobalContext.Context.Matrix);
        }

        // [TP] PackageCreatorMethod
        public override PrimitiveTestSetup CreateSetup(Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull(package);
            if( package.Name != MatrixTestProfile.Name )
                return null; // the package denotes another kind of setup

            // Import fills the new setup from the package only after the name check has passed.
            MatrixTestSetup setup = new MatrixTestSetup();
            setup.Import(package);
            return setup;
        }
        #endregion
    }
    #endregion
}
