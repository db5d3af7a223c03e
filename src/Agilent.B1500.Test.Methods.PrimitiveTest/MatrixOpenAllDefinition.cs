/*
 * The open-all instruction as an editable definition. It has no parameters, so saving yields an
 * empty MatrixOpenAllData and loading only checks the data type. Setup returns a new OpenAllSetup
 * on the shared context.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Desc = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;


    public class MatrixOpenAllDefinition : MatrixInstructionDefinition, IMatrixOpenAllDefinition
    {
        /// <summary>
        /// Descriptor shared by all instances; it is assigned once in the static constructor and
        /// returned by Instruction.
        /// </summary>
        private static readonly MatrixInstructionDescriptor instruction;


        static MatrixOpenAllDefinition()
        {
            instruction = MatrixInstructionDescriptor.OpenAll;
        }
        

        public MatrixOpenAllDefinition(Desc.IMatrixSetupContext context)
            : base(context)
        { }
        
        protected MatrixOpenAllDefinition(MatrixOpenAllDefinition x) : base(x)
        {}


        public override MatrixInstructionDescriptor Instruction
        {
            get
            {
                return MatrixOpenAllDefinition.instruction;
            }
        }


        public override void SetData(MatrixInstructionData data)
        {
            // Any other data type throws ArgumentException; a matching type has no values to copy.
            var openAllData = data as MatrixOpenAllData;
            if (openAllData == null)
            {
                throw new ArgumentException();
            }
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            return new MatrixOpenAllData();
        }


        /// <summary>
        /// Left empty because there are no script parameters to evaluate.
        /// </summary>
        public override void Evaluate(IScriptContext context)
        {}

        public override Desc.MatrixSetup Setup()
        {
            // Each call returns a new setup object bound to this definition's context.
            return new Desc.OpenAllSetup(this.context);
        }

        public override object Clone()
        {
            return new MatrixOpenAllDefinition(this);
        }
    }
}
