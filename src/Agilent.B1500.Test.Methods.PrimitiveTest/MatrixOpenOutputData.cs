/*
 * Saved form of the open-output instruction, holding a list of output identifiers stored as
 * strings. Pack joins the list into one "Instruction.Outputs" parameter with PackOutputs. Unpack
 * replaces the list with what UnpackOutputs returns for that parameter.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Collections;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;


    public class MatrixOpenOutputData : MatrixInstructionData
    {
        /// <summary>
        /// Holds strings; the copy constructor casts each element to string.
        /// </summary>
        ArrayList outputs;


        public MatrixOpenOutputData()
            : base(MatrixInstructionDescriptor.OpenOutput.Name)
        {
            this.outputs = new ArrayList();
        }

        protected MatrixOpenOutputData(MatrixOpenOutputData x) : base(x)
        {
            this.outputs = new ArrayList();
            // The copy gets its own list, so adding or removing entries on the copy does not
            // change the source.
            foreach (string item in x.Outputs)
            {
                this.outputs.Add(item.Clone());
            }
        }

        public ArrayList Outputs
        {
            get
            {
                return this.outputs;
            }

            set
            {
                // A null assignment becomes an empty list, which keeps Pack and the copy
                // constructor working.
                this.outputs = value == null ? new ArrayList() : value;
            }
        }


        public void AddOutput(string str)
        {
            this.outputs.Add(str);
        }


        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            base.Pack(package, index);
            package.AddParameter("Instruction.Outputs", index, PackOutputs(this.outputs));
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A missing parameter leaves the current list unchanged; a found one replaces the list
            // completely.
            var param = package.Parameters["Instruction.Outputs", index];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);
                this.outputs = UnpackOutputs(value);
            }
        }

        public override object Clone()
        {
            return new MatrixOpenOutputData(this);
        }
    }
}
