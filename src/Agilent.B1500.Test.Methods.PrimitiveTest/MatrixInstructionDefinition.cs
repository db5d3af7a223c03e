/*
 * Abstract base for each matrix instruction definition. It ties an instruction descriptor to
 * converting the definition to and from its MatrixInstructionData (SetData to load,
 * CreateDataForSave to store) and to cloning. The matrix context and scripting come from
 * MatrixSetupScript.
 */
using System;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class MatrixInstructionDefinition
        : MatrixSetupScript
        , ServiceInterface.IMatrixInstructionDefinition
        , ICloneable
    {
        

        public MatrixInstructionDefinition( Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.IMatrixSetupContext context )
            : base( context )
        {
        }

        protected MatrixInstructionDefinition( MatrixInstructionDefinition x )
            : base( x )
        {
        }

        public abstract ServiceInterface.MatrixInstructionDescriptor Instruction { get; }
        public abstract void SetData( MatrixInstructionData data );
        public abstract MatrixInstructionData CreateDataForSave();
        public abstract object Clone();
    }
}
