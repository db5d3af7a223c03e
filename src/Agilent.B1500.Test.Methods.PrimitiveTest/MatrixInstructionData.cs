/*
 * Base for matrix instruction data that can be packed into a transport parameter pack and cloned.
 * It keeps the instruction name and writes it as "Instruction.Name". It also gives subclasses
 * helpers that join and split output lists with tab characters.
 */
using System;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using System.Collections;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [Serializable()]
    public abstract class MatrixInstructionData :
        IPackableItem,
        ICloneable
    {
        private string instruction;

        public MatrixInstructionData()
            :this( string.Empty )
        {}

        public MatrixInstructionData( string instruction )
        {
            this.instruction = instruction;
        }


        protected MatrixInstructionData( MatrixInstructionData x )
        {
            // x.instruction must be non-null. The default constructor and the setter supply empty
            // strings, but the string constructor stores its argument as given.
            instruction = (string)x.instruction.Clone();            
        }

        public string Instruction 
        { 
            get { return instruction; } 
            set { instruction = ( value == null )? string.Empty : value; } 
        }
        
        public virtual void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            package.AddParameter("Instruction.Name", index, instruction);
        }

        public abstract void Unpack(IParameterPack package, int index);
        
        public abstract object Clone();

        protected string PackOutputs( ArrayList  outputs )
        {
            if( null == outputs )
                return string.Empty;
            
            // Every element must be a string or ToArray throws InvalidCastException; for example,
            // "A" and "B" join to A, a tab, then B.
            var strOutputs = outputs.ToArray( typeof(string) ) as string[];
            return string.Join("\t",strOutputs);
        }

        protected ArrayList UnpackOutputs( string value)
        {
            if( null == value )
                return new ArrayList();
            
            // Splitting an empty string gives a list holding one empty string, while null gives an
            // empty list.
            return new ArrayList( value.Split('\t') );
        }
    }
}
