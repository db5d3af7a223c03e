/*
 * Carries a close-range matrix instruction as four strings: input, connection rule, from and to.
 * Pack writes them after the base instruction name under the same index, and Unpack reads each one
 * back only when its key is present. Clone copies the strings through a private constructor.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using B = Agilent.B1500.Test.Methods.PrimitiveTest;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [Serializable()]
    public class MatrixCloseRangeData : B.MatrixInstructionData
    {
        /// <summary>
        /// Fields start as empty strings and the setters turn null into an empty string, so the
        /// properties read back non-null after construction or any property set.
        /// </summary>
        private string input;
        private string rule;
        private string to;
        private string from;
        
        /// <summary>
        /// The instruction name comes from the CloseRange descriptor, so Pack writes it as
        /// "Instruction.Name".
        /// </summary>
        public MatrixCloseRangeData()
            :base (B.ServiceInterface.MatrixInstructionDescriptor.CloseRange.Name)
        {
            input = string.Empty;
            rule = string.Empty;
            from = string.Empty;
            to = string.Empty;
        }

        /// <summary>
        /// for Clone
        /// </summary>
        private MatrixCloseRangeData( MatrixCloseRangeData x )
            :base (x)
        {
            input = x.input;
            rule = x.rule;
            from = x.from;
            to = x.to;
        }
        
        public string Input 
        { 
            get { return input; } 
            set { input = ( value == null )? string.Empty : value; } 
        }
        
        public string Rule 
        { 
            get { return rule; } 
            set { rule = ( value == null )? string.Empty : value; } 
        }
        
        public string From 
        { 
            get { return from; } 
            set { from = ( value == null )? string.Empty : value; } 
        }
        
        public string To 
        { 
            get { return to; } 
            set { to = ( value == null )? string.Empty : value; } 
        }

        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // The base writes the instruction name first; the four values follow at the same
            // index.
            base.Pack( package, index );
            package.AddParameter("Instruction.Input", index, input);
            package.AddParameter("Instruction.Rule", index, rule);
            package.AddParameter("Instruction.From", index, from);
            package.AddParameter("Instruction.To", index, to);
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A missing key leaves that field unchanged; for example, a pack without
            // "Instruction.From" keeps the earlier From.
            Parameter param = package.Parameters["Instruction.Input", index];
            if (null != param)
            {
                string value = null;
                param.GetValue(ref value);
                this.input = value;
            }
            param = package.Parameters["Instruction.Rule", index];
            if (null != param)
            {
                string value = null;
                param.GetValue(ref value);
                this.rule = value;
            }
            param = package.Parameters["Instruction.From", index];
            if (null != param)
            {
                string value = null;
                param.GetValue(ref value);
                this.from = value;
            }
            param = package.Parameters["Instruction.To", index];
            if (null != param)
            {
                string value = null;
                param.GetValue(ref value);
                this.to = value;
            }
        }

        public override Object Clone()
        {
            return new MatrixCloseRangeData(this);
        }
    }
}
