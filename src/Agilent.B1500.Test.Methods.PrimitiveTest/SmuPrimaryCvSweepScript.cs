/*
 * Holds a primary C-V sweep setup in which locus, scale, start, stop, compliance and step width
 * are each either a concrete value kept by the base setup or a script string kept here. Assigning
 * a concrete value clears its script, while the script setters leave the concrete value alone, so
 * a non-null script takes precedence in Pack and in StepCount. Unpack turns named parameters back
 * into values or scripts. Evaluate later resolves each script through an IScriptContext into the
 * base values without discarding the script, so the same script can be evaluated again.
 */
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Intrinsics = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Primitives = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// XML root for serialization; the typed value overrides below are XmlIgnore, so the script
	/// string properties are the public members this class adds to the XML.
	/// </summary>
	[XmlRoot("SmuPrimaryCvSweepScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuPrimaryCvSweepScript : SmuPrimaryCvSweepSetup, IChannelUnitPrimaryCvSweepScript
	{
		/// <summary>
		/// Script text per parameter; null means the concrete base value is in use.
		/// </summary>
		private string locusScript;
		private string scaleScript;
		private string startScript;
		private string stopScript;
		private string complianceScript;
		private string stepWidthScript;

		/// <summary>
		/// Parameterless constructor, as XmlSerializer needs, built on a null setup context and a
		/// virtual SMU descriptor, with every script cleared.
		/// </summary>
		public SmuPrimaryCvSweepScript() : base(new NullSetupContext(), SmuDescriptor.CreateVirtual()) { LocusScript = ScaleScript = StartScript = StopScript = ComplianceScript = StepWidthScript = null; }

		/// <summary>
		/// Copy used by Clone: the base copies the concrete values, then the script strings are
		/// copied, so a pending script survives cloning.
		/// </summary>
		protected SmuPrimaryCvSweepScript(SmuPrimaryCvSweepScript x)
			: base(x) { LocusScript = x.LocusScript; ScaleScript = x.ScaleScript;
					   StartScript = x.StartScript; StopScript = x.StopScript; ComplianceScript = x.ComplianceScript;
						StepWidthScript = x.StepWidthScript; }

		/// <summary>
		/// Each typed override writes through to the base and drops the matching script, making the
		/// concrete value authoritative again; the evaluators below write base members directly
		/// instead, so the script stays in place.
		/// </summary>
		[XmlIgnore] public override IDescriptor Locus { get { return base.Locus; } set { base.Locus = value; LocusScript = null; } }
		public string LocusScript { get { return locusScript; } set { locusScript = value; } }
		[XmlIgnore] public override IDescriptor Scale { get { return base.Scale; } set { base.Scale = value; ScaleScript = null; } }
		public string ScaleScript { get { return scaleScript; } set { scaleScript = value; } }

		[XmlIgnore] public override IQualifiedDouble Start { get { return base.Start; } set { base.Start = value; StartScript = null; } }
		public string StartScript { get { return startScript; } set { startScript = value; } }
		[XmlIgnore] public override IQualifiedDouble Stop { get { return base.Stop; } set { base.Stop = value; StopScript = null; } }
		public string StopScript { get { return stopScript; } set { stopScript = value; } }
		[XmlIgnore] public override IQualifiedDouble Compliance { get { return base.Compliance; } set { base.Compliance = value; ComplianceScript = null; } }
		public string ComplianceScript { get { return complianceScript; } set { complianceScript = value; } }
		[XmlIgnore] public override IQualifiedDouble StepWidth { get { return base.StepWidth; } set { base.StepWidth = value; StepWidthScript = null; } }
		public string StepWidthScript { get { return stepWidthScript; } set { stepWidthScript = value; } }
		/// <summary>
		/// Any scripted start, stop or step width makes the count unknown until evaluation, so a
		/// NaN integral value with an invalid qualifier is returned; for example StartScript = "x"
		/// with the other two null gives NaN. Locus, scale and compliance scripts do not affect it.
		/// </summary>
		[XmlIgnore] public override IQualifiedDouble StepCount
		{ get { return (StartScript == null && StopScript == null && StepWidthScript == null) ? base.StepCount : new IntegralQualifiedDouble(double.NaN, new InvalidValidityQualifier()); } }

		public override object Clone() { return new SmuPrimaryCvSweepScript(this); }
		/// <summary>
		/// Resolves each non-null script into the base values in the fixed order locus, scale,
		/// start, stop, compliance, step width; a failing script throws and leaves the later ones
		/// unevaluated.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			EvaluateLocusScript(context); EvaluateScaleScript(context);
			EvaluateStartScript(context); EvaluateStopScript(context); EvaluateComplianceScript(context); EvaluateStepWidthScript(context);
		}

		/// <summary>
		/// Writes six parameters at index 0, each as its script text when one is set, else as the
		/// descriptor's ToString or the double Value.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			if (LocusScript != null) package.AddParameter("Measurement.Primary.Locus", 0, LocusScript);
			else package.AddParameter("Measurement.Primary.Locus", 0, Locus.ToString());

			if (ScaleScript != null) package.AddParameter("Measurement.Primary.Scale", 0, ScaleScript);
			else package.AddParameter("Measurement.Primary.Scale", 0, Scale.ToString());

			if (StartScript != null) package.AddParameter("Measurement.Primary.Start", 0, StartScript);
			else package.AddParameter("Measurement.Primary.Start", 0, Start.Value); 

			if (StopScript != null) package.AddParameter("Measurement.Primary.Stop", 0, StopScript);
			else package.AddParameter("Measurement.Primary.Stop", 0, Stop.Value); 

			if (ComplianceScript != null) package.AddParameter("Measurement.Primary.Compliance", 0, ComplianceScript);
			else package.AddParameter("Measurement.Primary.Compliance", 0, Compliance.Value);

			if (StepWidthScript != null) package.AddParameter("Measurement.Primary.Step", 0, StepWidthScript);
			else package.AddParameter("Measurement.Primary.Step", 0, StepWidth.Value); 
		}
		/// <summary>
		/// Reverse of Pack; a parameter missing from the package leaves the current setting as it
		/// is.
		/// </summary>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			Parameter modeParameter = package.Parameters["Measurement.Primary.Locus"];
			if (modeParameter != null)
			{
				string mode = null;
				modeParameter.GetValue(ref mode);
				// A locus name that matches a known loci entry becomes the concrete value,
				// clearing any script; any other text is kept as a locus script.
				IDescriptor locus = Intrinsics.SweepMode.FindInLoci(mode);
				if (locus != null) Locus = locus;
				else LocusScript = mode;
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
				// GetValue into a string comes first: a non-null result is taken as script text,
				// otherwise the parameter is read as a number.
				string script = null;
				startParameter.GetValue(ref script);
				if (script != null) StartScript = script;
				else
				{
					// val starts as the current start, so the present value remains if GetValue
					// does not overwrite it; the result is stored as a full-scale qualified
					// double, which clears StartScript.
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
		}

		/// <summary>
		/// Finds the evaluated text among the sweep-mode loci; on no match the script is evaluated
		/// a second time to build the out-of-options exception with the allowed loci.
		/// </summary>
		private void EvaluateLocusScript(IScriptContext context)
		{
			if (locusScript == null) return;
			try
			{
				IDescriptor locus = Intrinsics.SweepMode.FindInLoci(context.EvaluateAsString(locusScript));
				if (locus != null) { base.Locus = locus; return; }
				throw new Primitives.ServiceInterface.CmuSweepLocusOutOfOptionsException(context.EvaluateAsString(locusScript), Intrinsics.SweepMode.Loci);
			}
			catch (NonStringScriptException) { throw; }
		}
		private void EvaluateScaleScript(IScriptContext context)
		{
			if (scaleScript == null) return;
			try
			{
				// The evaluated scale is looked up in the inherited Scales; the local named Scale
				// shadows the property, so base.Scale is written explicitly, and a null result
				// raises the out-of-options exception.
				IDescriptor Scale = DescriptorFinder.Find(context.EvaluateAsString(scaleScript), Scales);
				if (Scale != null) { base.Scale = Scale; return; }
				throw new Primitives.ServiceInterface.CvSweepScaleOutOfOptionsException(context.EvaluateAsString(scaleScript), Intrinsics.SweepMode.Scales);
			}
			catch (NonStringScriptException) { throw; }
		}
		private void EvaluateStartScript(IScriptContext context)
		{
			if (startScript == null) return;
			// NonNumericScriptException is rethrown as is, so a non-numeric start script reaches
			// the caller of Evaluate.
			try { base.Start = context.EvaluateAsNumeric(startScript); }
			catch (NonNumericScriptException) { throw; }
		}
		private void EvaluateStopScript(IScriptContext context)
		{
			if (stopScript == null) return;
			try { base.Stop = context.EvaluateAsNumeric(stopScript); }
			catch (NonNumericScriptException) { throw; }
		}
		private void EvaluateComplianceScript(IScriptContext context)
		{
			if (complianceScript == null) return;
			try { base.Compliance = context.EvaluateAsNumeric(complianceScript);	}
			catch (NonNumericScriptException) { throw; }
		}
		private void EvaluateStepWidthScript(IScriptContext context)
		{
			if (stepWidthScript == null) return;
			// The evaluated width goes through the inherited FixStepWidth rather than the
			// StepWidth setter, which would clear StepWidthScript.
			try { FixStepWidth(context.EvaluateAsNumeric(stepWidthScript)); }
			catch (NonNumericScriptException) { throw; }
		}
	}
}
