/*
 * Holds the serializable values of a switch-setup matrix instruction: the input and rule as text
 * and an ArrayList of output strings. Pack writes them as indexed Instruction.Input,
 * Instruction.Rule and Instruction.Outputs parameters after the base fields, with the outputs
 * joined into one string by PackOutputs. Unpack reads each of the three back only when its
 * parameter is present, leaving the current value otherwise. Clone goes through the copy
 * constructor, which gives the copy its own outputs list.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Transport;
using EU = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.EAMatrixUtility;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region MatrixSwitchSetupData
    [Serializable()]
    public class MatrixSwitchSetupData : MatrixInstructionData
    {
        private string input;
        private string rule;
        private ArrayList outputs;

        public MatrixSwitchSetupData()
            : base(Test.Methods.PrimitiveTest.ServiceInterface.MatrixInstructionDescriptor.SwitchSetup.Name)
        {
            input = String.Empty;
            rule = String.Empty;
            outputs = new ArrayList();
        }

        /// <summary>
        /// Elements are read as string, so a non-string output throws InvalidCastException.
        /// </summary>
        protected MatrixSwitchSetupData(MatrixSwitchSetupData x)
            : base(x)
        {
            input = x.input;
            rule = x.rule;
            outputs = new ArrayList();
            foreach (string output in x.outputs)
                outputs.Add(output.Clone());    // strings are immutable anyway...
        }

        public string Input
        {
            get { return input; }
            set { input = (value == null) ? String.Empty : value; }
        }

        public string Rule
        {
            get { return rule; }
            set { rule = (value == null) ? String.Empty : value; }
        }

        public ArrayList Outputs
        {
            get { return outputs; }
            // A non-null list is stored as given, not copied, so later changes the caller makes to
            // it show up here.
            set { outputs = (value == null) ? new ArrayList() : value; }
        }

        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            base.Pack(package, index);

            package.AddParameter("Instruction.Input", index, input);
            package.AddParameter("Instruction.Rule", index, rule);
            package.AddParameter("Instruction.Outputs", index, PackOutputs(outputs));
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Parameters are looked up by the same name and index that Pack writes.
            Parameter inputParam = package.Parameters["Instruction.Input", index];
            if (inputParam != null)
            {
                string inputValue = null;
                inputParam.GetValue(ref inputValue);
                input = inputValue;
            }

            Parameter ruleParam = package.Parameters["Instruction.Rule", index];
            if (ruleParam != null)
            {
                string ruleValue = null;
                ruleParam.GetValue(ref ruleValue);
                rule = ruleValue;
            }

            Parameter outputsParam = package.Parameters["Instruction.Outputs", index];
            if (outputsParam != null)
            {
                string outputsValue = null;
                outputsParam.GetValue(ref outputsValue);
                // UnpackOutputs turns the single packed string back into the outputs list.
                outputs = UnpackOutputs(outputsValue);
            }
        }

        public override Object Clone()
        {
            return new MatrixSwitchSetupData(this);
        }
    }
    #endregion
}
