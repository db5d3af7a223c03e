/*
 * Defines the close-range matrix instruction in script form: an input, a through-output range with
 * From and To, and a connection rule, each kept by its own parameter object. SetData and
 * CreateDataForSave convert to and from MatrixCloseRangeData. Evaluate resolves all three
 * parameters against a script context, and Setup turns the resulting values into a
 * CloseRangeSetup. Preset replaces the matrix context before presetting each parameter.
 */
using System;
using System.Xml.Serialization;
using B1500 = Agilent.B1500;
using Agilent.B1500.Library;
using B220x = Agilent.B1500.Instrumentation.Models.AgB220xA;
using B220xPri = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;

using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.DataModels;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// マトリクスCloseRange定義
    /// </summary>
    /// <remarks>
    /// </remarks>
    public class MatrixCloseRangeDefinition
        : MatrixInstructionDefinition
        , ServiceInterface.IMatrixCloseRangeDefinition
    {
        /// <summary>
        /// Set once by the static constructor to the CloseRange descriptor and returned by
        /// Instruction for every instance.
        /// </summary>
        static readonly ServiceInterface.MatrixInstructionDescriptor instruction;

        private MatrixInputParameter        inputParam;
        private MatrixThroughOutputParameter throghParam;
        private MatrixConnectionRuleParameter   rule;
        

        // 名称
        static MatrixCloseRangeDefinition() 
        {
            instruction = ServiceInterface.MatrixInstructionDescriptor.CloseRange;
        }

        public MatrixCloseRangeDefinition(B220x.Primitives.IMatrixSetupContext context)
            :base (context)
        {
            // All three parameters are built on the same matrix context that the base stores.
            inputParam  = new MatrixInputParameter  ( context );
            throghParam = new MatrixThroughOutputParameter( context );
            rule        = new MatrixConnectionRuleParameter(context);
        }

        /// <summary>
        /// for Clone
        /// </summary>
        protected MatrixCloseRangeDefinition(MatrixCloseRangeDefinition x)
            :base (x)
        {
            inputParam  = (MatrixInputParameter)x.inputParam.Clone();
            throghParam = (MatrixThroughOutputParameter)x.throghParam.Clone();
            rule        = (MatrixConnectionRuleParameter)x.rule.Clone();
        }

        
        public B220xPri.ServiceInterface.ISwmInputDescriptor Input
        {
            get { return this.inputParam.Input;}
            set { this.inputParam.Input = value; }
        }
        
        public string InputScript
        {
            get { return this.inputParam.InputScript; }
            set { this.inputParam.InputScript = value; }
        }
        
        public B220xPri.ServiceInterface.ISwmInputDescriptorSet Inputs
        {
            get { return this.inputParam.Inputs; }
        }
        
       
        public ServiceInterface.IMatrixOutputParameter From
        {
            get { return this.throghParam.From; }
        }

       
        public ServiceInterface.IMatrixOutputParameter To
        {
            get { return this.throghParam.To; }
        }

        public IDescriptor Rule
        {
            get { return this.rule.Rule; }
            set { this.rule.Rule = value; }
        }

        public IDescriptorSet Rules
        {
            get { return this.rule.Rules; }
        }

        public override  ServiceInterface.MatrixInstructionDescriptor Instruction
        {
            get { return instruction; }
        }


        public override void SetData( MatrixInstructionData data )
        {
            MatrixCloseRangeData d = data as MatrixCloseRangeData;
            // Only MatrixCloseRangeData is accepted; other instruction data, and null, throw
            // ArgumentException.
            if( d == null )
                throw new ArgumentException();

            InputScript = d.Input;
            // The rule name is wrapped in a new Descriptor, and From and To are set as script
            // text.
            Rule = new B1500.DataModels.Descriptor( d.Rule );
            this.From.Script = d.From;
            this.To.Script   = d.To;
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            MatrixCloseRangeData x = new MatrixCloseRangeData();
            // Script text is saved when present; otherwise the input's name is saved. From and To
            // likewise fall back to their value as text, so a value of 3 saves "3".
            x.Input = ( this.inputParam.InputScript != null )? this.inputParam.InputScript : this.inputParam.Input.Name;
            x.Rule = this.rule.Rule.Name;
            x.From =  this.throghParam.From.Script != null ? this.throghParam.From.Script : this.throghParam.From.Value.Value.ToString();
            x.To   =  this.throghParam.To.Script != null ? this.throghParam.To.Script : this.throghParam.To.Value.Value.ToString();
            return x;
        }

        public override void Evaluate(IScriptContext context)
        {
            // All three parameters are evaluated against the same script context, input first.
            this.inputParam.Evaluate(context);
            this.throghParam.Evaluate(context);
            this.rule.Evaluate(context);
        }

        public override B220xPri.MatrixSetup Setup()
        {
            // If the value carries a fraction, the int cast drops it; for example, 3.7 becomes 3.
            int from = (int)this.throghParam.From.Value.Value;
            int to = (int)this.throghParam.To.Value.Value;
            // context is the matrix setup context held by MatrixSetupScript, not a script context.
            return new B220xPri.CloseRangeSetup( context, this.inputParam.Input, from, to, this.rule.RuleDscr );
        }

        public override object Clone()
        {
            return new MatrixCloseRangeDefinition(this);
        }

        public override void Preset(B220x.Primitives.IMatrixSetupContext context)
        {
            // The base Preset installs the new matrix context first. The parameters are then
            // preset against it, rule before through-output.
            base.Preset(context);
            this.inputParam.Preset(context);
            this.rule.Preset(context);
            this.throghParam.Preset(context);
        }
    }
}
