/*
 * The open-range instruction as an editable definition, built on a MatrixThroughOutputParameter
 * that has From and To output parameters. SetData loads saved strings as the two scripts.
 * CreateDataForSave saves each end as its script or its current value as text. Setup converts both
 * values to integers for an OpenRangeSetup, and Evaluate, Preset and Clone forward to or copy the
 * through parameter.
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


    public class MatrixOpenRangeDefinition : MatrixInstructionDefinition, IMatrixOpenRangeDefinition
    {
        private static readonly MatrixInstructionDescriptor instruction;


        /// <summary>
        /// Owned per instance and cloned in the copy constructor; the From and To properties read
        /// through it.
        /// </summary>
        private MatrixThroughOutputParameter throghParam;


        static MatrixOpenRangeDefinition()
        {
            instruction = MatrixInstructionDescriptor.OpenRange;
        }


        public MatrixOpenRangeDefinition(Desc.IMatrixSetupContext context)
            : base(context)
        {
            this.throghParam = new MatrixThroughOutputParameter(context);
        }

        protected MatrixOpenRangeDefinition(MatrixOpenRangeDefinition x)
            : base(x)
        {
            this.throghParam = (MatrixThroughOutputParameter)x.throghParam.Clone();
        }



        #region IMatrixThroughOutputsParameter members

        public IMatrixOutputParameter From
        {
            get
            {
                return this.throghParam.From;
            }
        }

        public IMatrixOutputParameter To
        {
            get
            {
                return this.throghParam.To;
            }
        }

        #endregion IMatrixThroughOutputsParameter members


        #region override

        public override MatrixInstructionDescriptor Instruction
        {
            get
            {
                return MatrixOpenRangeDefinition.instruction;
            }
        }


        public override void SetData(MatrixInstructionData data)
        {
            var openRangeData = data as MatrixOpenRangeData;
            if (openRangeData == null)
            {
                throw new ArgumentException();
            }

            // Both ends are loaded as scripts from the saved strings.
            this.From.Script = openRangeData.From;
            this.To.Script = openRangeData.To;
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            var data = new MatrixOpenRangeData();
            // The script is saved when set; otherwise the value's text is saved, so an end with no
            // script and a value of 5 is saved as "5".
            data.From = this.throghParam.From.Script != null ? this.throghParam.From.Script : this.throghParam.From.Value.Value.ToString();
            data.To = this.throghParam.To.Script != null ? this.throghParam.To.Script : this.throghParam.To.Value.Value.ToString();

            return data;
        }


        public override void Evaluate(IScriptContext context)
        {
            this.throghParam.Evaluate(context);
        }

        public override Desc.MatrixSetup Setup()
        {
            // Both values are cast to int and passed in from, to order without reordering, so a
            // from greater than to reaches OpenRangeSetup unchanged.
            var from = (int)this.throghParam.From.Value.Value;
            var to = (int)this.throghParam.To.Value.Value;

            return new OpenRangeSetup(this.context, from, to);
        }


        public override object Clone()
        {
            return new MatrixOpenRangeDefinition(this);
        }

        public override void Preset(Desc.IMatrixSetupContext context)
        {
            // The base preset runs first, then the through parameter receives the same context.
            base.Preset(context);

            this.throghParam.Preset(context);
        }

        #endregion override
    }
}
