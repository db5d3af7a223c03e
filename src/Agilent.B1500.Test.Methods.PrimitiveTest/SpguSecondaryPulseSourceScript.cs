/*
 * Adds an optional script to each of the six secondary pulse parameters (Base, Peak, Delay, Width,
 * Leading, Trailing), so each one holds either a fixed number or an expression to be evaluated
 * later. A non-null script takes precedence over the number. Assigning a number through an
 * overridden property clears the matching script. Assigning a script leaves the stored number
 * alone. Evaluate turns the scripts into numbers through the script context, and Pack and Unpack
 * move each parameter in or out of a parameter package under a shared key, as script text or as a
 * number.
 */
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class SpguSecondaryPulseSourceScript : SpguSecondaryPulseSourceSetup, ISpguPulseSourceScript
	{
		/// <summary>
		/// Parameterless constructor that uses a NullSetupContext and a virtual SpguDescriptor.
		/// </summary>
		public SpguSecondaryPulseSourceScript()
			: this(
				new NullSetupContext(),
				SpguDescriptor.CreateVirtual()
			)
		{
		}

		/// <summary>
		/// Every parameter starts with a null script, so its numeric value from the base setup is
		/// the one used.
		/// </summary>
		public SpguSecondaryPulseSourceScript(ISetupContext context, SpguDescriptor spguDscr)
			: base(context, spguDscr)
		{
			this.baseScript = null;
			this.peakScript = null;
			this.delayScript = null;
			this.widthScript = null;
			this.leadingScript = null;
			this.trailingScript = null;
		}

		/// <summary>
		/// Strings are immutable, so sharing the script references still gives the clone script
		/// state of its own.
		/// </summary>
		protected SpguSecondaryPulseSourceScript(SpguSecondaryPulseSourceScript x)
			: base(x)
		{
			this.baseScript = x.baseScript;
			this.peakScript = x.peakScript;
			this.delayScript = x.delayScript;
			this.widthScript = x.widthScript;
			this.leadingScript = x.leadingScript;
			this.trailingScript = x.trailingScript;
		}

		public override IQualifiedDouble Base
		{
			get
			{
				return base.Base;
			}
			// A direct numeric assignment makes the number authoritative again by dropping any
			// Base script.
			set
			{
				base.Base = value;
				this.baseScript = null;
			}
		}

		public string BaseScript
		{
			get
			{
				return this.baseScript;
			}
			// Stores the expression without checking it; it is only parsed when Evaluate runs.
			set
			{
				this.baseScript = value;
			}
		}

		public override IQualifiedDouble Peak
		{
			get
			{
				return base.Peak;
			}
			set
			{
				base.Peak = value;
				this.peakScript = null;
			}
		}

		public string PeakScript
		{
			get
			{
				return this.peakScript;
			}
			set
			{
				this.peakScript = value;
			}
		}

		public override IQualifiedDouble Delay
		{
			get
			{
				return base.Delay;
			}
			set
			{
				base.Delay = value;
				this.delayScript = null;
			}
		}

		public string DelayScript
		{
			get
			{
				return this.delayScript;
			}
			set
			{
				this.delayScript = value;
			}
		}

		public override IQualifiedDouble Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
				this.widthScript = null;
			}
		}

		public string WidthScript
		{
			get
			{
				return this.widthScript;
			}
			set
			{
				this.widthScript = value;
			}
		}

		public override IQualifiedDouble Leading
		{
			get
			{
				return base.Leading;
			}
			set
			{
				base.Leading = value;
				this.leadingScript = null;
			}
		}

		public string LeadingScript
		{
			get
			{
				return this.leadingScript;
			}
			set
			{
				this.leadingScript = value;
			}
		}

		public override IQualifiedDouble Trailing
		{
			get
			{
				return base.Trailing;
			}
			set
			{
				base.Trailing = value;
				this.trailingScript = null;
			}
		}

		public string TrailingScript
		{
			get
			{
				return this.trailingScript;
			}
			set
			{
				this.trailingScript = value;
			}
		}

		/// <summary>
		/// Uses the protected copy constructor so the clone keeps this derived type and its
		/// scripts.
		/// </summary>
		public override object Clone()
		{
			return new SpguSecondaryPulseSourceScript(this);
		}

		/// <summary>
		/// A null context throws ArgumentNullException even when the source is disabled. Parameters
		/// are evaluated in the fixed order Base, Peak, Delay, Width, Leading, Trailing. If one
		/// fails, the ones before it have already been updated.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);

			// A disabled source keeps its scripts and numbers untouched.
			if (false == this.Enabled)
				return;

			this.EvaluateBaseScript(context);
			this.EvaluatePeakScript(context);
			this.EvaluateDelayScript(context);
			this.EvaluateWidthScript(context);
			this.EvaluateLeadingScript(context);
			this.EvaluateTrailingScript(context);
		}

		/// <summary>
		/// For each parameter the script is written if present, otherwise the current numeric
		/// value, so a packed item carries one or the other. The index separates several sources in
		/// the same package. The key strings must match those read in Unpack.
		/// </summary>
		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			if (null != this.BaseScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Base", index, this.BaseScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Base", index, this.Base.Value);
			if (null != this.PeakScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Peak", index, this.PeakScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Peak", index, this.Peak.Value);
			if (null != this.DelayScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Delay", index, this.DelayScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Delay", index, this.Delay.Value);
			if (null != this.WidthScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Width", index, this.WidthScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Width", index, this.Width.Value);
			if (null != this.LeadingScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Leading", index, this.LeadingScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Leading", index, this.Leading.Value);
			if (null != this.TrailingScript)
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Trailing", index, this.TrailingScript);
			else
				package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Trailing", index, this.Trailing.Value);
		}

		/// <summary>
		/// Only parameters present in the package are changed; a missing key leaves both the number
		/// and the script as they were.
		/// </summary>
		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			Parameter p;
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Base", index];
			if (null != p)
			{
				string script = null;
				// A non-null string here means the package stored script text for Base.
				p.GetValue(ref script);
				if (null != script)
					this.BaseScript = script;
				else
				{
					// Seeded with the current value, which remains in use if GetValue leaves the
					// ref argument unchanged.
					double value = this.Base.Value;
					p.GetValue(ref value);
					try
					{
						// Goes through SetBase, so a value the setup rejects raises
						// SetupException.
						this.SetBase(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						// A rejected number is kept as script text rather than dropped, so it is
						// re-applied on the next Evaluate; for example, a rejected 12.5 becomes
						// the script "12.5".
						this.BaseScript = value.ToString();
					}
				}
			}
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Peak", index];
			if (null != p)
			{
				string script = null;
				p.GetValue(ref script);
				if (null != script)
					this.PeakScript = script;
				else
				{
					double value = this.Peak.Value;
					p.GetValue(ref value);
					try
					{
						this.SetPeak(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						this.PeakScript = value.ToString();
					}
				}
			}
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Delay", index];
			if (null != p)
			{
				string script = null;
				p.GetValue(ref script);
				if (null != script)
					this.DelayScript = script;
				else
				{
					double value = this.Delay.Value;
					p.GetValue(ref value);
					try
					{
						this.SetDelay(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						this.DelayScript = value.ToString();
					}
				}
			}
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Width", index];
			if (null != p)
			{
				string script = null;
				p.GetValue(ref script);
				if (null != script)
					this.WidthScript = script;
				else
				{
					double value = this.Width.Value;
					p.GetValue(ref value);
					try
					{
						this.SetWidth(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						this.WidthScript = value.ToString();
					}
				}
			}
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Leading", index];
			if (null != p)
			{
				string script = null;
				p.GetValue(ref script);
				if (null != script)
					this.LeadingScript = script;
				else
				{
					double value = this.Leading.Value;
					p.GetValue(ref value);
					try
					{
						this.SetLeading(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						this.LeadingScript = value.ToString();
					}
				}
			}
			p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.SecondaryPulseSource.Trailing", index];
			if (null != p)
			{
				string script = null;
				p.GetValue(ref script);
				if (null != script)
					this.TrailingScript = script;
				else
				{
					double value = this.Trailing.Value;
					p.GetValue(ref value);
					try
					{
						this.SetTrailing(new FullScaleQualifiedDouble(value));
					}
					catch (SetupException)
					{
						this.TrailingScript = value.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when there is no script. Otherwise it evaluates the script to a number and
		/// applies it through SetBase, not the Base setter of this class, whose override would null
		/// baseScript. A script that does not yield a number reaches the caller of Evaluate as
		/// NonNumericScriptException.
		/// </summary>
		private void EvaluateBaseScript(IScriptContext context)
		{
			if (null == this.baseScript)
				return;
			
			try
			{
				this.SetBase(context.EvaluateAsNumeric(this.baseScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Same pattern as EvaluateBaseScript, for Peak through SetPeak.
		/// </summary>
		private void EvaluatePeakScript(IScriptContext context)
		{
			if (null == this.peakScript)
				return;
			
			try
			{
				this.SetPeak(context.EvaluateAsNumeric(this.peakScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Same pattern for Delay through SetDelay.
		/// </summary>
		private void EvaluateDelayScript(IScriptContext context)
		{
			if (null == this.delayScript)
				return;
			
			try
			{
				this.SetDelay(context.EvaluateAsNumeric(this.delayScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Same pattern for Width through SetWidth.
		/// </summary>
		private void EvaluateWidthScript(IScriptContext context)
		{
			if (null == this.widthScript)
				return;
			
			try
			{
				this.SetWidth(context.EvaluateAsNumeric(this.widthScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Same pattern for Leading through SetLeading.
		/// </summary>
		private void EvaluateLeadingScript(IScriptContext context)
		{
			if (null == this.leadingScript)
				return;
			
			try
			{
				this.SetLeading(context.EvaluateAsNumeric(this.leadingScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Same pattern for Trailing through SetTrailing.
		/// </summary>
		private void EvaluateTrailingScript(IScriptContext context)
		{
			if (null == this.trailingScript)
				return;
			
			try
			{
				this.SetTrailing(context.EvaluateAsNumeric(this.trailingScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// One script per parameter. Null means the inherited numeric value is the one in use.
		/// </summary>
		private string baseScript;
		private string peakScript;
		private string delayScript;
		private string widthScript;
		private string leadingScript;
		private string trailingScript;
	}
}
