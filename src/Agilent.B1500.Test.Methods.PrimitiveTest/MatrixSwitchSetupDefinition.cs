/*
 * Editable definition of a switch-setup matrix instruction, made of an input parameter, a
 * multi-output parameter and a connection-rule parameter, all built against the same setup
 * context. SetData loads scripts from a MatrixSwitchSetupData and CreateDataForSave writes them
 * back out, preferring script text over resolved values. Evaluate resolves the three parameters
 * against a script context, and Setup turns their resolved values into a SwitchSetupSetup. Clone
 * copies each parameter through its own Clone instead of sharing it.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;

using IM = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

using System;
using EU = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.EAMatrixUtility;

using PS = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region MatrixSwitchSetupDefinition
    public class MatrixSwitchSetupDefinition : MatrixInstructionDefinition, PS.IMatrixSwitchSetupDefinition
    {
        /// <summary>
        /// Descriptor returned by Instruction for every instance.
        /// </summary>
        private static readonly
            Test.Methods.PrimitiveTest.ServiceInterface.MatrixInstructionDescriptor
            instruction = Test.Methods.PrimitiveTest.ServiceInterface.MatrixInstructionDescriptor.SwitchSetup;

        private MatrixInputParameter inputParam;
        private MatrixMultiOutputsParameter outputsParam;
        private MatrixConnectionRuleParameter rule;

        public MatrixSwitchSetupDefinition(IMatrixSetupContext context)
            : base(context)
        {
            inputParam = new MatrixInputParameter(context);
            outputsParam = new MatrixMultiOutputsParameter(context, 4);
            rule = new MatrixConnectionRuleParameter(context);
        }

        protected MatrixSwitchSetupDefinition(MatrixSwitchSetupDefinition x)
            : base(x)
        {
            inputParam = (MatrixInputParameter)x.inputParam.Clone();
            outputsParam = (MatrixMultiOutputsParameter)x.outputsParam.Clone();
            rule = (MatrixConnectionRuleParameter)x.rule.Clone();
        }

        #region IMatrixSwitchSetupDefinition
        public ISwmInputDescriptor Input
        {
            get { return inputParam.Input; }
            set { inputParam.Input = value; }
        }

        public string InputScript
        {
            get { return inputParam.InputScript; }
            set { inputParam.InputScript = value; }
        }

        public ISwmInputDescriptorSet Inputs
        {
            get { return inputParam.Inputs; }
        }

        public int Count
        {
            get { return outputsParam.Count; }
        }

        public PS.IMatrixOutputParameter this[int index]
        {
            get { return outputsParam[index]; }
        }

        public IDescriptor Rule
        {
            get { return rule.Rule; }
            set { rule.Rule = value; }
        }

        public IDescriptorSet Rules
        {
            get { return rule.Rules; }
        }
        #endregion

        #region IMatrixInstructionDefinition
        public override Test.Methods.PrimitiveTest.ServiceInterface.MatrixInstructionDescriptor Instruction
        {
            get { return instruction; }
        }

        public override void SetData(MatrixInstructionData data)
        {
            MatrixSwitchSetupData idata = (data as MatrixSwitchSetupData);
            // Any data other than MatrixSwitchSetupData, null included, is rejected with
            // ArgumentException.
            if (idata == null) throw new ArgumentException();

            InputScript = idata.Input;
            // The rule is rebuilt as a Descriptor from its stored name.
            Rule = new Descriptor(idata.Rule);

            // Only the overlap is copied. Example: with 4 output parameters and 2 stored outputs,
            // outputs 0 and 1 get scripts while 2 and 3 keep theirs; with 6 stored outputs only
            // the first 4 are used.
            int count = (outputsParam.Count > idata.Outputs.Count)
                            ? idata.Outputs.Count : outputsParam.Count;
            for (int i = 0; i < count; i++)
                outputsParam[i].Script = (String)idata.Outputs[i];
        }

        public override MatrixInstructionData CreateDataForSave()
        {
            MatrixSwitchSetupData data = new MatrixSwitchSetupData();
            // Falls back to the selected input's name when there is no input script.
            data.Input = (inputParam.InputScript != null)
                       ? inputParam.InputScript : inputParam.Input.Name;
            data.Rule = rule.Rule.Name;
            // Each output is saved as its script, or as the text of its current value when it has
            // no script.
            for (int i = 0; i < outputsParam.Count; i++)
                data.Outputs.Add((outputsParam[i].Script != null)
                                 ? outputsParam[i].Script : outputsParam[i].Value.Value.ToString());
            return data;
        }


        public override void Evaluate(IScriptContext context)
        {
            inputParam.Evaluate(context);
            outputsParam.Evaluate(context);
            rule.Evaluate(context);
        }

        public override MatrixSetup Setup()
        {
            // Each output's resolved value is cast to int, giving one index per output parameter
            // in order.
            int[] indices = new int[outputsParam.Count];
            for (int i = 0; i < outputsParam.Count; i++)
                indices[i] = (int)(outputsParam[i].Value.Value);

            // context is the inherited field, not a parameter, and the rule goes in as RuleDscr
            // rather than through the Rule property.
            return new SwitchSetupSetup(context
                , inputParam.Input, indices, rule.RuleDscr);
        }
        #endregion

        #region ICloneable
        public override Object Clone()
        {
            return new MatrixSwitchSetupDefinition(this);
        }
        #endregion

        #region IPersistent
        public override void Preset(IMatrixSetupContext context)
        {
            // The base preset runs before the three parameters are preset against the same
            // context.
            base.Preset(context);
            inputParam.Preset(context);
            outputsParam.Preset(context);
            rule.Preset(context);
        }
        #endregion
    }
    #endregion 
}
