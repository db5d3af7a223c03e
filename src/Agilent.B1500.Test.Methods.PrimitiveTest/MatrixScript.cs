/*
 * Base for matrix setup script parameters. It holds the IMatrixSetupContext that subclasses read
 * their configuration from and requires them to implement Evaluate and Clone. The constructor and
 * Preset pass the context through Verify.NotNull, while the copy constructor shares the source's
 * context reference as it is.
 */
using System;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class MatrixScript : AutoMarshalByRefObject, IScript, ICloneable
    {
        #region protected data
        protected IMatrixSetupContext context;
        #endregion

        #region public member
        ///<inheritdoc />
        public abstract void Evaluate(IScriptContext context);

        ///<inheritdoc />
        public abstract object Clone();
        #endregion

        #region protected constructors
        protected MatrixScript(IMatrixSetupContext context)
        {
            this.context = Verify.NotNull(context) as IMatrixSetupContext;
        }

        protected MatrixScript(MatrixScript x)
        {
            this.context = x.context;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Subclasses read this.context.Configuration when evaluating, so replacing the context
        /// here changes which configuration later evaluations and property reads use.
        /// </summary>
        public virtual void Preset(IMatrixSetupContext context)
        {
            this.context = Verify.NotNull(context) as IMatrixSetupContext;
        }
        #endregion
    }
}
