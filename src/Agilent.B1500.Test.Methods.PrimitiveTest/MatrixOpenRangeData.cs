/*
 * Saved form of the open-range instruction, holding two strings for the first and last output of
 * the range. Pack writes them as "Instruction.From" and "Instruction.To" at the instruction's
 * index. Unpack reads each one back separately.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;


    [Serializable]
    public class MatrixOpenRangeData : MatrixInstructionData
    {
        string from;
        string to;


        public MatrixOpenRangeData()
            : base(MatrixInstructionDescriptor.OpenRange.Name)
        {
            // Both fields start as empty strings, so a new instance already has defined values to
            // pack.
            this.from = string.Empty;
            this.to = string.Empty;
        }

        protected MatrixOpenRangeData(MatrixOpenRangeData x) : base(x)
        {
            this.from = x.from;
            this.to = x.to;
        }



        #region MatrixOpenRangeData members

        public string From
        {
            get
            {
                return this.from;
            }
            set
            {
                // Null is stored as an empty string; the To setter does the same.
                this.from = value == null ? string.Empty : value;
            }
        }

        public string To
        {
            get
            {
                return this.to;
            }
            set
            {
                this.to = value == null ? string.Empty : value;
            }
        }
        
        #endregion MatrixOpenRangeData members


        #region override

        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            base.Pack(package, index);
            package.AddParameter("Instruction.From", index, this.from);
            package.AddParameter("Instruction.To", index, this.to);
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Each parameter is optional. A missing From keeps the current From, and a missing To
            // keeps the current To, so a package with only one of them changes only that field.
            var paramFrom = package.Parameters["Instruction.From", index];
            if (paramFrom != null)
            {
                string value = null;
                paramFrom.GetValue(ref value);
                this.from = value;
            }

            var paramTo = package.Parameters["Instruction.To", index];
            if (paramTo != null)
            {
                string value = null;
                paramTo.GetValue(ref value);
                this.to = value;
            }
        }

        public override object Clone()
        {
            return new MatrixOpenRangeData(this);
        }

        #endregion override
    }
}
