/*
 * Abstract base for matrix setup scripts that holds the matrix setup context. Subclasses evaluate
 * their scripts against a script context and build a MatrixSetup. Preset can swap in a different
 * context later.
 */
using Agilent.B1500.InterOpModels;
using B220x = Agilent.B1500.Instrumentation.Models.AgB220xA;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class MatrixSetupScript 
        : AutoMarshalByRefObject
        // MatrixInstructionDescriptor 管理用のせいでMarshalByRefObject継承
        , IScript
    {
        protected B220x.Primitives.IMatrixSetupContext context;

        protected MatrixSetupScript( B220x.Primitives.IMatrixSetupContext context )
        {
            // The value passes through Verify.NotNull, then the as cast stores null for an object
            // that is not an IMatrixSetupContext.
            this.context = Verify.NotNull(context) as B220x.Primitives.IMatrixSetupContext;
        }

        protected MatrixSetupScript( MatrixSetupScript x )
        {
            // The copy refers to the same context object as x until Preset replaces it.
            this.context = x.context; // 場合によっては Context.GlobalContext
        }

        /// <summary>
        /// Preset
        /// </summary>
        /// <remarks>
        /// </remarks>
        public virtual void Preset(B220x.Primitives.IMatrixSetupContext context)
        {
            this.context = Verify.NotNull(context) as B220x.Primitives.IMatrixSetupContext;
        }

        public abstract void Evaluate(IScriptContext context);

        public abstract B220x.Primitives.MatrixSetup Setup();
    }
}
