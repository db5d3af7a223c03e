/*
 * Saved form of the open-input instruction, holding one input identifier as a string. Pack writes
 * it under "Instruction.Input" at the instruction's index, and Unpack reads it back from there.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;


    [Serializable]
    public class MatrixOpenInputData : MatrixInstructionData
    {
        /// <summary>
        /// Remains null until it is set or unpacked, because the default constructor leaves it
        /// unset.
        /// </summary>
        string input;


        public MatrixOpenInputData()
            : base(MatrixInstructionDescriptor.OpenInput.Name)
        { }

        protected MatrixOpenInputData(MatrixOpenInputData x)
            : base(x)
        {
            this.input = x.input;
        }


        #region MatrixOpenInputData members

        public string Input
        {
            get
            {
                return this.input;
            }

            set
            {
                // Null is stored as an empty string.
                this.input = value == null ? string.Empty : value;
            }
        }
        
        #endregion MatrixOpenInputData members


        #region override

        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            base.Pack(package, index);
            package.AddParameter("Instruction.Input", index, this.input);
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A missing parameter leaves the current value unchanged; a found value is assigned
            // directly, not through the Input setter.
            var param = package.Parameters["Instruction.Input", index];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);
                this.input = value;
            }
        }

        public override object Clone()
        {
            return new MatrixOpenInputData(this);
        }

        #endregion override
    }
}
