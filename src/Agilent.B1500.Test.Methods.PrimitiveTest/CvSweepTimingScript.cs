/*
 * Adds script strings to the CV sweep hold and delay times, so each time can be a fixed number or
 * an expression evaluated later. For each time, a script and a number exist side by side.
 * Assigning a number through the public property drops the script. Evaluate resolves each non-null
 * script through the context and writes the result straight to the base value, so the script is
 * kept. Pack writes the script when one is set, or the number otherwise, under one parameter name
 * per time. Unpack reads either form back.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("CvSweepTimingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class CvSweepTimingScript : CvSweepTimingSetup, ICvSweepTimingScript
	{
		/// <summary>
		/// Null means the hold time is a plain number; otherwise this expression wins over it in
		/// Pack and Evaluate.
		/// </summary>
		private string holdTimeScript;
		private string delayTimeScript;

		public CvSweepTimingScript()
			: base(new NullSetupContext())
		{
			this.holdTimeScript = null;
			this.delayTimeScript = null;
		}

		protected CvSweepTimingScript(CvSweepTimingScript x)
			: base(x)
		{
			// Strings are immutable, so copying the references gives the clone independent script
			// state.
			this.holdTimeScript = x.holdTimeScript;
			this.delayTimeScript = x.delayTimeScript;
		}

		[XmlIgnore]
		public override IQualifiedDouble HoldTime
		{
			get
			{
				return base.HoldTime;
			}
			set
			{
				// Clearing the script here makes an explicit numeric assignment take over from any
				// earlier expression.
				base.HoldTime = value;
				this.holdTimeScript = null;
			}
		}

		public string HoldTimeScript
		{
			get
			{
				return this.holdTimeScript;
			}
			set
			{
				// Setting a script leaves the numeric value in place until Evaluate overwrites it.
				this.holdTimeScript = value;
			}
		}


		[XmlIgnore]
		public override IQualifiedDouble DelayTime
		{
			get
			{
				return base.DelayTime;
			}
			set
			{
				base.DelayTime = value;
				this.delayTimeScript = null;
			}
		}

		public string DelayTimeScript
		{
			get
			{
				return this.delayTimeScript;
			}
			set
			{
				this.delayTimeScript = value;
			}
		}

#region IScript の設定
		//IScript のメンバー

		//ICloneable のメンバー
		public override object Clone()
		{
			return new CvSweepTimingScript(this);
		}
		//IScript.Evaluate(…) を実装しています。
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			// Hold time is evaluated before delay time; if the hold script fails, the delay script
			// is not evaluated.
			this.EvaluateHoldTimeScript(context);
			this.EvaluateDelayTimeScript(context);
		}

		//IPackable のメンバー
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			//ホールド時間スクリプト
			if (this.HoldTimeScript != null)
			{
				package.AddParameter("Measurement.Timing.Hold", 0, this.HoldTimeScript);
			}
			else
			{
				package.AddParameter("Measurement.Timing.Hold", 0, this.HoldTime.Value);
			}
			//ディレィ時間スクリプト
			if (this.DelayTimeScript != null)
			{
				package.AddParameter("Measurement.Timing.Delay", 0, this.DelayTimeScript);
			}
			else
			{
				package.AddParameter("Measurement.Timing.Delay", 0, this.DelayTime.Value);
			}
		}

		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			//ホールド時間スクリプト
			Parameter p = package.Parameters["Measurement.Timing.Hold"];
			// A missing parameter leaves both the script and the number unchanged.
			if (p != null)
			{
				string q = null;
				p.GetValue(ref q);
				// A string value restores the script; otherwise the parameter is read as a number,
				// with n seeded from the current value before reading.
				if (q != null)
				{
					this.HoldTimeScript = q;
				}
				else
				{
					double n = this.HoldTime.Value;
					p.GetValue(ref n);
					this.HoldTime = new FullScaleQualifiedDouble(n);
				}
			}
			//ディレィ時間スクリプト
			p = package.Parameters["Measurement.Timing.Delay"];
			if (p != null)
			{
				string q = null;
				p.GetValue(ref q);
				if (q != null)
				{
					this.DelayTimeScript = q;
				}
				else
				{
					double n = this.DelayTime.Value;
					p.GetValue(ref n);
					this.DelayTime = new FullScaleQualifiedDouble(n);
				}
			}
		}
#endregion

		// スクリプトの式を評価し、変数に反映させるメソッド
		private void EvaluateHoldTimeScript(IScriptContext context)
		{
			if (this.holdTimeScript == null)
			{
				return;
			}
			try
			{
				// Writing to base.HoldTime, not this.HoldTime, keeps the override from clearing
				// the script being evaluated.
				base.HoldTime = context.EvaluateAsNumeric(holdTimeScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
		private void EvaluateDelayTimeScript(IScriptContext context)
		{
			if (this.delayTimeScript == null)
			{
				return;
			}
			try
			{
				// Goes through base.DelayTime for the same reason, so the delay script survives
				// evaluation.
				base.DelayTime = context.EvaluateAsNumeric(delayTimeScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
	}
}
