/*
 * The open-output instruction as an editable definition, with four output parameters held in a
 * MatrixMultiOutputsParameter. SetData copies saved strings into the parameters as scripts.
 * CreateDataForSave writes each parameter back as its script or, when there is none, its current
 * value as text. Setup converts the values to integers for an OpenOutputSetup, and Evaluate and
 * Preset are passed on to the four parameters.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Desc = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;


    public class MatrixOpenOutputDefinition : MatrixInstructionDefinition, IMatrixOpenOutputDefinition
    {
        private static readonly MatrixInstructionDescriptor instruction;

    
        private MatrixMultiOutputsParameter outputsParam;


        static MatrixOpenOutputDefinition()
        {
            instruction = MatrixInstructionDescriptor.OpenOutput;
        }


        public MatrixOpenOutputDefinition(Desc.IMatrixSetupContext context)
            : base(context)
        {
            // The count is fixed at four here, and it bounds SetData, CreateDataForSave and Setup.
            this.outputsParam = new MatrixMultiOutputsParameter(context, 4);
        }

        protected MatrixOpenOutputDefinition(MatrixOpenOutputDefinition x)

            : base(x)
        {
            this.outputsParam = (MatrixMultiOutputsParameter)x.outputsParam.Clone();
        }


        #region IMatrixMultiOutputsParameter members

        public int Count
        {
            get
            {
                return this.outputsParam.Count;
            }
        }


        public IMatrixOutputParameter this[int index]
        {
            get
            {
                return this.outputsParam[index];
            }
        }

        #endregion IMatrixMultiOutputsParameter members


        #region override

        public override MatrixInstructionDescriptor Instruction
        {
            get
            {
                return MatrixOpenOutputDefinition.instruction;
            }
        }


        public override void SetData(MatrixInstructionData data)
        {
            var openOutputData = data as MatrixOpenOutputData;
            if (openOutputData == null)
            {
                throw new ArgumentException();
            }

            // Copies only as many entries as both sides have. Saved data with two outputs fills
            // parameters 0 and 1 and leaves 2 and 3 unchanged; saved data with six outputs uses
            // only the first four.
            var min = (this.outputsParam.Count > openOutputData.Outputs.Count) ? openOutputData.Outputs.Count : this.outputsParam.Count;
            for (int i = 0; i < min; i++)
            {
                this.outputsParam[i].Script = (string)openOutputData.Outputs[i];
            }
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            var data = new MatrixOpenOutputData();
            for (int i = 0; i < this.outputsParam.Count; i++)
            {
                // The script takes priority; without one, the value's text is saved, so every save
                // has one entry per parameter.
                data.Outputs.Add(
                    this.outputsParam[i].Script != null ? this.outputsParam[i].Script : this.outputsParam[i].Value.Value.ToString());
            }

            return data;
        }


        public override void Evaluate(IScriptContext context)
        {
            this.outputsParam.Evaluate(context);
        }

        public override Desc.MatrixSetup Setup()
        {
            var outputs = new int[this.outputsParam.Count];
            for (int i = 0; i < this.outputsParam.Count; i++)
            {
                // Each value is converted with an explicit int cast, in the same order as the
                // parameters.
                outputs[i] = (int)this.outputsParam[i].Value.Value;
            }
            
            return new OpenOutputSetup(this.context, outputs);
        }


        public override object Clone()
        {
            return new MatrixOpenOutputDefinition(this);
        }


        public override void Preset(Desc.IMatrixSetupContext context)
        {
            base.Preset(context);

            this.outputsParam.Preset(context);
        }

        #endregion override
    }
}
