/*
 * Holds a primary current-sweep SMU setup in which locus, scale, start, stop, step width,
 * compliance and power compliance may each be a concrete value in the base setup or a script
 * string kept here, together with an attached synchronous sweep script. Typed setters clear their
 * script, and a non-null script wins in Pack, StepCount and PowerCompliant. Unpack reads named
 * parameters into values or scripts. Evaluate then resolves scripts into base values in a set
 * order, restores the earlier step width when start or stop changed without a step width script,
 * and finally evaluates the synchronous sweep when it is enabled.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Intrinsics = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Primitives = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("SmuPrimaryISweepScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuPrimaryISweepScript : SmuPrimaryISweepSetup, ISmuPrimaryISweepScript
	{
		/// <summary>
		/// Script text per parameter; null means the base value is in force.
		/// </summary>
		private string locusScript;
		private string scaleScript;
		private string startScript;
		private string stopScript;
		private string stepWidthScript;
		private string complianceScript;
		private string powerComplianceScript;

		/// <summary>
		/// Parameterless constructor for XmlSerializer; it supplies a SmuSynchronousISweepScript as
		/// the synchronous sweep, which the Synchronous cast below relies on, and assigns
		/// powerComplianceScript directly so the power-compliance setter's parse step is skipped.
		/// </summary>
		public SmuPrimaryISweepScript() : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), new SmuSynchronousISweepScript())
		{
			LocusScript = ScaleScript = StartScript = StopScript = StepWidthScript = ComplianceScript = powerComplianceScript = null;
		}

		/// <summary>
		/// Clone copy: scripts are copied after the base copy, and the power-compliance field is
		/// assigned directly so its text is not parsed again.
		/// </summary>
		protected SmuPrimaryISweepScript(SmuPrimaryISweepScript x)
			: base(x)
		{
			LocusScript = x.LocusScript; ScaleScript = x.ScaleScript;
			StartScript = x.StartScript; StopScript = x.StopScript; StepWidthScript = x.StepWidthScript;
			ComplianceScript = x.ComplianceScript; powerComplianceScript = x.powerComplianceScript;
		}

		[XmlIgnore] public override IDescriptor Locus { get { return base.Locus; } set { base.Locus = value; LocusScript = null; } }
		public string LocusScript { get { return locusScript; } set { locusScript = value; } }
		[XmlIgnore] public override IDescriptor Scale { get { return base.Scale; } set { base.Scale = value; ScaleScript = null; } }
		public string ScaleScript { get { return scaleScript; } set { scaleScript = value; } }

		[XmlIgnore] public override IQualifiedDouble Start { get { return base.Start; } set { base.Start = value; StartScript = null; } }
		public string StartScript { get { return startScript; } set { startScript = value; } }
		[XmlIgnore] public override IQualifiedDouble Stop { get { return base.Stop; } set { base.Stop = value; StopScript = null; } }
		public string StopScript { get { return stopScript; } set { stopScript = value; } }
		/// <summary>
		/// While the scale is still a script, the step width is derived and stored through the
		/// base's linear-series helpers instead of base.StepWidth; either way, assigning it drops
		/// StepWidthScript.
		/// </summary>
		[XmlIgnore] public override IQualifiedDouble StepWidth
		{
			get { return ScaleScript != null ? CalcStepWidthForLinearSeries() : base.StepWidth; }
			set
			{
				if (ScaleScript == null) { base.StepWidth = value; }
				else { SetStepWidthForLinearSeries(value); }
				StepWidthScript = null;
			}
		}
		/// <summary>
		/// Likewise offers typicalLinearStepWidths while the scale is scripted.
		/// </summary>
		[XmlIgnore] public override IQualifiedDouble[] StepWidths { get { return ScaleScript != null ? typicalLinearStepWidths : base.StepWidths; } }
		public string StepWidthScript { get { return stepWidthScript; } set { stepWidthScript = value; } }
		/// <summary>
		/// Unknown (NaN with an invalid qualifier) whenever start, stop or step width is scripted,
		/// since the count cannot be computed before evaluation.
		/// </summary>
		[XmlIgnore] public override IQualifiedDouble StepCount
		{
			get
			{
				return (StartScript == null && StopScript == null && StepWidthScript == null) ?
					base.StepCount : new IntegralQualifiedDouble(double.NaN, new InvalidValidityQualifier());
			}
		}

		[XmlIgnore] public override IQualifiedDouble Compliance { get { return base.Compliance; } set { base.Compliance = value; ComplianceScript = null; } }
		public string ComplianceScript { get { return complianceScript; } set { complianceScript = value; } }
		[XmlIgnore] public override IQualifiedDouble PowerCompliance { get { return base.PowerCompliance; } set { base.PowerCompliance = value; powerComplianceScript = null; } }
		/// <summary>
		/// Text is first offered to ParseAsPowerCompliance; only when that throws ArgumentException
		/// is it stored as script, and a successful parse leaves powerComplianceScript unchanged by
		/// this setter.
		/// </summary>
		public string PowerComplianceScript
		{
			get
			{
				return powerComplianceScript;
			}
			set
			{
				try { ParseAsPowerCompliance(value); }
				catch (ArgumentException) { powerComplianceScript = value; }
			}
		}
		/// <summary>
		/// A pending power-compliance script makes the setup report no power compliance.
		/// </summary>
		[XmlIgnore] public override bool PowerCompliant { get { return powerComplianceScript == null && base.PowerCompliant; } }

		/// <summary>
		/// Both interface views return the same object as the public Synchronous, which casts the
		/// base synchronous setup to the script type.
		/// </summary>
		[XmlIgnore] ISmuSynchronousSweepScript ISmuPrimarySweepScript.Synchronous { get { return Synchronous; } }
		[XmlIgnore] ISmuSynchronousISweepScript ISmuPrimaryISweepScript.Synchronous { get { return Synchronous; } }
		[XmlIgnore] public SmuSynchronousISweepScript Synchronous { get { return (SmuSynchronousISweepScript)base.Synchronous; } }
		/// <summary>
		/// SynchronousIO is hidden from serialization, reads as null and ignores writes;
		/// ScriptableSynchronousIO carries the base value for XML instead.
		/// </summary>
		[XmlIgnore] public override SmuSynchronousISweepSetup SynchronousIO { get { return null; } set { } }
		public virtual SmuSynchronousISweepScript ScriptableSynchronousIO { get { return (SmuSynchronousISweepScript)base.SynchronousIO; } set { base.SynchronousIO = value; } }

		public override object Clone() { return new SmuPrimaryISweepScript(this); }
		/// <summary>
		/// The base step width is cloned before anything is evaluated. For example, with start and
		/// stop scripts, no step width script and a saved width of 0.1, the evaluated start and
		/// stop are applied and then FixStepWidth(0.1) reapplies the width; with a step width
		/// script present, the saved copy is not used.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			IQualifiedDouble SavedStepWidth = (IQualifiedDouble)base.StepWidth.Clone();
			bool wasStartOrStopChanged = false;
			EvaluateLocusScript(context); EvaluateScaleScript(context);
			if (EvaluateStartScript(context)) wasStartOrStopChanged = true;
			if (EvaluateStopScript(context)) wasStartOrStopChanged = true;
			if (!EvaluateStepWidthScript(context))
				if (wasStartOrStopChanged)
					FixStepWidth(SavedStepWidth);
			EvaluateComplianceScript(context);
			EvaluatePowerComplianceScript(context);
			// Only an enabled synchronous sweep that implements IScript is evaluated; otherwise it
			// is skipped without error.
			if (base.Synchronous.Enabled)
			{
				IScript syncScript = base.Synchronous as IScript;
				if (syncScript != null) syncScript.Evaluate(context);
			}
		}

		/// <summary>
		/// Writes seven parameters at index 0, scripts taking precedence over values, and appends
		/// the synchronous sweep's parameters only when it is enabled.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			package.AddParameter("Measurement.Primary.Locus", 0,
				LocusScript == null ? Locus.ToString() : LocusScript);
			package.AddParameter("Measurement.Primary.Scale", 0,
				ScaleScript == null ? Scale.ToString() : ScaleScript);

			if (StartScript != null) package.AddParameter("Measurement.Primary.Start", 0, StartScript);
			else package.AddParameter("Measurement.Primary.Start", 0, Start.Value);

			if (StopScript != null) package.AddParameter("Measurement.Primary.Stop", 0, StopScript);
			else package.AddParameter("Measurement.Primary.Stop", 0, Stop.Value);

			if (StepWidthScript != null) package.AddParameter("Measurement.Primary.Step", 0, StepWidthScript);
			else package.AddParameter("Measurement.Primary.Step", 0, StepWidth.Value);

			if (ComplianceScript != null) package.AddParameter("Measurement.Primary.Compliance", 0, ComplianceScript);
			else package.AddParameter("Measurement.Primary.Compliance", 0, Compliance.Value);

			if (PowerComplianceScript != null) package.AddParameter("Measurement.Primary.PowerCompliance", 0, PowerComplianceScript);
			else package.AddParameter("Measurement.Primary.PowerCompliance", 0, PowerCompliance.Value);

			if (Synchronous.Enabled) Synchronous.Pack(package);
		}
		/// <summary>
		/// Parameters are read in a fixed order that matters: Scale comes before Step, so when the
		/// scale arrives as a script the packed width goes through the linear-series path of the
		/// StepWidth setter.
		/// </summary>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			Parameter locusParameter = package.Parameters["Measurement.Primary.Locus"];
			if (locusParameter != null)
			{
				string locus = null;
				locusParameter.GetValue(ref locus);
				// A known locus becomes the concrete value and clears LocusScript; unknown text is
				// kept as script.
				IDescriptor val = Intrinsics.SweepMode.FindInLoci(locus);
				if (val != null) Locus = val;
				else LocusScript = locus;
			}
			Parameter scaleParameter = package.Parameters["Measurement.Primary.Scale"];
			if (scaleParameter != null)
			{
				string scale = null;
				scaleParameter.GetValue(ref scale);
				IDescriptor val = Primitives.SweepScale.FindInSet(scale);
				if (val != null) Scale = val;
				else ScaleScript = scale;
			}
			Parameter startParameter = package.Parameters["Measurement.Primary.Start"];
			if (startParameter != null)
			{
				// String first: non-null text is a script; otherwise the number is read into val,
				// which starts as the current value.
				string script = null;
				startParameter.GetValue(ref script);
				if (script != null) StartScript = script;
				else
				{
					double val = Start.Value;
					startParameter.GetValue(ref val);
					Start = new FullScaleQualifiedDouble(val);
				}
			}
			Parameter stopParameter = package.Parameters["Measurement.Primary.Stop"];
			if (stopParameter != null)
			{
				string script = null;
				stopParameter.GetValue(ref script);
				if (script != null) StopScript = script;
				else
				{
					double val = Stop.Value;
					stopParameter.GetValue(ref val);
					Stop = new FullScaleQualifiedDouble(val);
				}
			}
			Parameter stepWidthParameter = package.Parameters["Measurement.Primary.Step"];
			if (stepWidthParameter != null)
			{
				string script = null;
				stepWidthParameter.GetValue(ref script);
				if (script != null) StepWidthScript = script;
				else
				{
					double val = StepWidth.Value;
					stepWidthParameter.GetValue(ref val);
					StepWidth = new FullScaleQualifiedDouble(val);
				}
			}
			Parameter complianceParameter = package.Parameters["Measurement.Primary.Compliance"];
			if (complianceParameter != null)
			{
				string script = null;
				complianceParameter.GetValue(ref script);
				if (script != null) ComplianceScript = script;
				else
				{
					double val = Compliance.Value;
					complianceParameter.GetValue(ref val);
					Compliance = new FullScaleQualifiedDouble(val);
				}
			}
			Parameter powerComplianceParameter = package.Parameters["Measurement.Primary.PowerCompliance"];
			if (powerComplianceParameter != null)
			{
				string script = null;
				powerComplianceParameter.GetValue(ref script);
				// Text goes through the PowerComplianceScript setter, so it is stored as script
				// only when ParseAsPowerCompliance rejects it.
				if (script != null) PowerComplianceScript = script;
				else
				{
					double val = PowerCompliance.Value;
					powerComplianceParameter.GetValue(ref val);
					// An out-of-range power compliance is tolerated when its magnitude is at most
					// WrongMaxPower, and RightMaxPower is stored instead; a larger magnitude
					// rethrows the exception.
					try { PowerCompliance = new FullScaleQualifiedDouble(val); }
					catch (SmuPwrCmpOutOfRangeException exc)
					{
						if (Math.Abs(val) > IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower) throw exc;
						else PowerCompliance = new FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
					}
				}
            }
			// The synchronous sweep reads its parameters only if it is already enabled; this
			// method does not change Enabled.
			if (Synchronous.Enabled) Synchronous.Unpack(package);
		}

		/// <summary>
		/// The script is evaluated once and the same text feeds both the lookup and the
		/// out-of-options exception; base.Locus is written so LocusScript stays.
		/// </summary>
		private void EvaluateLocusScript(IScriptContext context)
		{
			if (locusScript == null) return;
			string parsed = string.Empty;
			try { parsed = context.EvaluateAsString(locusScript); }
			catch (NonStringScriptException) { throw; }
			IDescriptor newLocus = Intrinsics.SweepMode.FindInLoci(parsed);
			if (newLocus == null) throw new Primitives.ServiceInterface.CmuSweepLocusOutOfOptionsException(parsed, Intrinsics.SweepMode.Loci);
			base.Locus = newLocus;
		}
		private void EvaluateScaleScript(IScriptContext context)
		{
			if (scaleScript == null) return;
			string parsed = string.Empty;
			try { parsed = context.EvaluateAsString(scaleScript); }
			catch (NonStringScriptException) { throw; }
			// Lookup is against the inherited Scales, which also form the allowed list in the
			// exception.
			IDescriptor newScale = DescriptorFinder.Find(parsed, Scales);
			if (newScale == null) throw new Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuSweepScaleOutOfOptionsException(parsed, Scales);
			base.Scale = newScale;
		}
		/// <summary>
		/// Returns true when a start script was present and applied, which tells Evaluate that the
		/// step width may need restoring.
		/// </summary>
		private bool EvaluateStartScript(IScriptContext context)
		{
			if (startScript == null) return false;
			try{ base.Start = context.EvaluateAsNumeric(startScript); }
			catch(NonNumericScriptException){ throw; }
			return true;
		}
		private bool EvaluateStopScript(IScriptContext context)
		{
			if (stopScript == null) return false;
			try{ base.Stop = context.EvaluateAsNumeric(stopScript); }
			catch(NonNumericScriptException){ throw; }
			return true;
		}
		/// <summary>
		/// True means a step width script supplied the width, so Evaluate skips restoring the saved
		/// one.
		/// </summary>
		private bool EvaluateStepWidthScript(IScriptContext context)
		{
			if (stepWidthScript == null) return false;
			try { FixStepWidth(context.EvaluateAsNumeric(stepWidthScript)); }
			catch (NonNumericScriptException) { throw; }
			return true;
		}
		private void EvaluateComplianceScript(IScriptContext context)
		{
			if (complianceScript == null) return;
			try { base.Compliance = context.EvaluateAsNumeric(complianceScript);	}
			catch (NonNumericScriptException) { throw; }
		}
		/// <summary>
		/// Writes base.PowerCompliance so powerComplianceScript is kept for later evaluations.
		/// </summary>
		private void EvaluatePowerComplianceScript(IScriptContext context)
		{
			if (powerComplianceScript == null) return;
			try { base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript); }
			catch (NonNumericScriptException) { throw; }
		}
	}
}
