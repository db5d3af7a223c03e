/*
 * Holds a matrix connection sequence rule as a script parameter, limited to the two SequenceRule
 * values BBM and MBBR, with BBM as the default. Setting Rule maps any descriptor onto one of those
 * two by name, and null or an unknown name yields BBM. Evaluate does nothing, so script evaluation
 * never changes the stored rule. The protected copy constructor backs Clone: it shares the base
 * context and takes its own Clone of the rule.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class MatrixConnectionRuleParameter : MatrixScript, ServiceInterface.IMatrixConnectionRuleParameter, ICloneable
	{
        #region private data
        private SequenceRule rule;
        #endregion

        #region instantiation
		public MatrixConnectionRuleParameter(IMatrixSetupContext context)
            : base(context)
        {
            rule = SequenceRule.BBM;
        }

		protected MatrixConnectionRuleParameter(MatrixConnectionRuleParameter x)
            : base(x)
        {
            rule = (SequenceRule)x.rule.Clone();
        }
        #endregion

        #region public properties
		public IDescriptor Rule
		{
		    set
		    {
		        // Null resets to BBM rather than throwing, and every other value goes through
		        // Verify, so the field always holds one of the two known rules.
		        rule = value == null ? SequenceRule.BBM : Verify(value);
		    }
		    get
		    {
                return rule;
            }
		}

        /// <summary>
        /// Exposes the same field as Rule, but typed as SequenceRule so callers need no cast.
        /// </summary>
        public SequenceRule RuleDscr
        {
            get
            {
                return rule;
            }
        }

		public IDescriptorSet Rules
        {
            get
            {
                return SequenceRule.Rules;
            }
        }

        #endregion

        #region public methods
		public override void Evaluate(IScriptContext context)
		{
            // nothing to do.
		}

		public override object Clone()
		{
			return new MatrixConnectionRuleParameter(this);
		}
		#endregion

        #region private methods
        /// <summary>
        /// Only Name is compared, so any descriptor whose name matches BBM or MBBR resolves to that
        /// static instance, and every other name falls back to BBM instead of failing.
        /// </summary>
        private SequenceRule Verify(IDescriptor rule)
        {
            if (rule.Name == SequenceRule.BBM.Name)
            {
                return SequenceRule.BBM;
            }
            if (rule.Name == SequenceRule.MBBR.Name)
            {
                return SequenceRule.MBBR;
            }
            return SequenceRule.BBM;
        }
        #endregion
    }
}
