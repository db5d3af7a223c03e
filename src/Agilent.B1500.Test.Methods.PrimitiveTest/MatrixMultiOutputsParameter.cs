/*
 * Holds a fixed number of matrix output parameters, all created on the same setup context, and
 * passes Evaluate and Preset to each one in index order. The count is set once at construction and
 * must be at least one. The copy constructor clones every element, so the copy is independent of
 * the source.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;


    public class MatrixMultiOutputsParameter : MatrixScript, IMatrixMultiOutputsParameter
    {
        /// <summary>
        /// Array length is fixed at construction, and Count and both indexers read it directly.
        /// </summary>
        private MatrixOutputParameter[] fields;


        public MatrixMultiOutputsParameter(IMatrixSetupContext context, int count) : base(context)
        {
            // A count of zero or less is rejected, so the array always has at least one element.
            if (count < 1)
            {
                throw new ArgumentException();
            }

            this.fields = new MatrixOutputParameter[count];

            for (int i = 0; i < this.fields.Length; i++)
            {
                this.fields[i] = new MatrixOutputParameter(context);
            }
        }


        /// <summary>
        /// The base copy constructor copies the base state, and then each output is cloned rather
        /// than shared.
        /// </summary>
        protected MatrixMultiOutputsParameter(MatrixMultiOutputsParameter x) : base(x)
        {
            this.fields = new MatrixOutputParameter[x.Count];

            for (int i = 0; i < x.Count; i++)
            {
                this.fields[i] = (MatrixOutputParameter)x[i].Clone();
            }
        }


        #region IMatrixMultiOutputsParameter members

        public int Count
        {
            get
            {
                return this.fields.Length;
            }
        }


        IMatrixOutputParameter IMatrixMultiOutputsParameter.this[int index]
        {
            get
            {
                return this[index];
            }

        }


        /// <summary>
        /// An index out of range throws IndexOutOfRangeException from the array.
        /// </summary>
        public MatrixOutputParameter this[int index]
        {
            get
            {
                return this.fields[index];
            }
        }

        #endregion IMatrixMultiOutputsParameter members


        #region override

        public override void Evaluate(IScriptContext context)
        {
            foreach (MatrixOutputParameter output in this.fields)
            {
                output.Evaluate(context);
            }
        }

        public override object Clone()
        {
            return new MatrixMultiOutputsParameter(this);
        }

        public override void Preset(IMatrixSetupContext context)
        {
            // The base preset runs first, then each output receives the same context.
            base.Preset(context);

            foreach (MatrixOutputParameter output in this.fields)
            {
                output.Preset(context);
            }
        }

        #endregion override
    }
}
