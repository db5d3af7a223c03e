/*
 * The open-input instruction as an editable definition, whose single parameter is a
 * MatrixInputParameter that Input, InputScript and Inputs pass straight through to. Saved data
 * comes in through SetData as a script string and goes out through CreateDataForSave. Evaluate
 * resolves the parameter against a script context. Setup builds an OpenInputSetup from the
 * parameter's current Input descriptor.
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


    public class MatrixOpenInputDefinition : MatrixInstructionDefinition, IMatrixOpenInputDefinition
    {
        private static readonly MatrixInstructionDescriptor instruction;


        /// <summary>
        /// Owned per instance; the copy constructor clones it so copies do not share it.
        /// </summary>
        private MatrixInputParameter inputParam;


        static MatrixOpenInputDefinition()
        {
            instruction = MatrixInstructionDescriptor.OpenInput;
        }


        public MatrixOpenInputDefinition(Desc.IMatrixSetupContext context)
            : base(context)
        {
            this.inputParam = new MatrixInputParameter(context);
        }

        protected MatrixOpenInputDefinition(MatrixOpenInputDefinition x)
            : base(x)
        {
            this.inputParam = (MatrixInputParameter)x.inputParam.Clone();
        }



        #region IMatrixInputParameter members

        public ISwmInputDescriptor Input
        {
            get
            {
                return this.inputParam.Input;
            }

            set
            {
                this.inputParam.Input = value;
            }
        }

        public string InputScript
        {
            get
            {
                return this.inputParam.InputScript;
            }

            set
            {
                this.inputParam.InputScript = value;
            }
        }

        public ISwmInputDescriptorSet Inputs
        {
            get
            {
                return this.inputParam.Inputs;
            }
        }

        #endregion IMatrixInputParameter members


        #region override

        public override MatrixInstructionDescriptor Instruction
        {
            get
            {
                return instruction;
            }
        }


        public override void SetData(MatrixInstructionData data)
        {
            var openInputData = data as MatrixOpenInputData;
            if (openInputData == null)
            {
                throw new ArgumentException();
            }

            // The saved string is assigned as InputScript, not as a descriptor.
            this.InputScript = openInputData.Input;
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            var data = new MatrixOpenInputData();
            // A script, when one is set, is saved as is; otherwise the Name of the chosen input
            // descriptor is saved.
            data.Input = this.inputParam.InputScript != null ? this.inputParam.InputScript : this.inputParam.Input.Name;
            return data;
        }


        public override void Evaluate(IScriptContext context)
        {
            this.inputParam.Evaluate(context);
        }


        public override Desc.MatrixSetup Setup()
        {
            // Uses the input descriptor as it stands at the time of the call.
            return new OpenInputSetup(this.context, this.inputParam.Input);
        }


        public override object Clone()
        {
            return new MatrixOpenInputDefinition(this);
        }


        public override void Preset(Desc.IMatrixSetupContext context)
        {
            // The base preset runs first, then the input parameter receives the same context.
            base.Preset(context);

            this.inputParam.Preset(context);
        }

        #endregion override
    }
}
