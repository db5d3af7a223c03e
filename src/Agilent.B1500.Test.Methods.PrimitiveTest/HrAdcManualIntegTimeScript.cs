/*
 * Same scripting scheme as the automatic variant, here for the manual high-resolution ADC
 * integration time coefficient. A null coeffScript means the numeric coefficient is used as is.
 * Otherwise Evaluate replaces the coefficient with the script's numeric result and then calls
 * CommitSetting. Assigning Coeff directly discards the script, and cloning copies it along with
 * the base settings.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("HrAdcManualIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class HrAdcManualIntegTimeScript : HrAdcManualIntegTimeSetup, IHrAdcManualIntegTimeScript
	{
		private string coeffScript;

		public HrAdcManualIntegTimeScript()
		{
			this.coeffScript = null;
		}

		protected HrAdcManualIntegTimeScript(HrAdcManualIntegTimeScript x) : base(x)
		{
			this.coeffScript = x.coeffScript;
		}

		[XmlIgnore]//xml出力対象から除外します。
		public override IQualifiedDouble Coeff
		{
			get
			{
				return base.Coeff;
			}
			set
			{
				base.Coeff = value;
				// A number set directly takes over from the script; later Evaluate calls leave it
				// unchanged.
				this.coeffScript = null;
			}
		}

		public string CoeffScript
		{
			get
			{
				return this.coeffScript;
			}
			set
			{
				this.coeffScript = value;
			}
		}

		#region IScript の設定
		//IScript のメンバー

		//ICloneable のメンバー
		public override object Clone()
		{
			return new HrAdcManualIntegTimeScript(this);
		}
		//IScript.Evaluate(…) を実装しています。
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			this.EvaluateCoeffScript(context);
			// Commits only after the coefficient is evaluated; a failure in the script skips the
			// commit.
			base.CommitSetting();
		}

		#endregion

		// スクリプトの式を評価し、変数に反映させるメソッド
		private void EvaluateCoeffScript(IScriptContext context)
		{
			if (this.coeffScript == null)
			{
				return;
			}
			try
			{
				// Written to base.Coeff so that the script stays in place for the next evaluation.
				base.Coeff = context.EvaluateAsNumeric(coeffScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
	}
}
