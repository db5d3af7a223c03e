/*
 * Extends the CMU primary sweep setup so that locus, scale, start, stop and step width can each
 * hold either a concrete value or a script string that is resolved later. A non-null script field
 * marks that parameter as pending. Assigning the concrete value through an overridden property
 * clears the matching script, while assigning a script leaves the inherited value as it was.
 * Evaluate resolves each pending script against a script context and writes the result into the
 * base setup. Pack writes every parameter as either its script text or its value, and Unpack
 * decides per parameter which of the two it has read back.
 */
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("CmuPrimarySweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class CmuPrimarySweepScript : CmuPrimarySweepSetup, ICmuPrimarySweepScript
	{
		/// <summary>
		/// A script field is null when the matching base property holds the effective value; a
		/// non-null string overrides that value in Pack and replaces it on Evaluate.
		/// </summary>
		private string locusScript;
		private string scaleScript;
		private string startScript;
		private string stopScript;
		private string stepWidthScript;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor, which builds on a null setup
		/// context and a virtual CMU descriptor with no scripts pending.
		/// </summary>
		public CmuPrimarySweepScript () : base (new NullSetupContext (), CmuDescriptor.CreateVirtual ())
		{
			this.locusScript = null;
			this.scaleScript = null;
			this.startScript = null;
			this.stopScript = null;
			this.stepWidthScript = null;
		}

		/// <summary>
		/// Clone uses this copy constructor; the script strings are immutable, so the copy can
		/// share them.
		/// </summary>
		protected CmuPrimarySweepScript (CmuPrimarySweepScript x) : base (x)
		{
			this.locusScript = x.locusScript;
			this.scaleScript = x.scaleScript;
			this.startScript = x.startScript;
			this.stopScript = x.stopScript;
			this.stepWidthScript = x.stepWidthScript;
		}

		[XmlIgnore]
		public override IDescriptor Locus
		{
			get { return base.Locus; }
			set 
			{ 
				base.Locus = value;
				// Clearing the script makes a later Pack or Evaluate use the value just assigned
				// rather than an older script.
				this.locusScript = null;
			}
		}

		/// <summary>
		/// This string is serialized in place of Locus, which carries XmlIgnore; the other script
		/// properties pair with their ignored values the same way.
		/// </summary>
		public string LocusScript
		{
			get { return this.locusScript; }
			set { this.locusScript = value; }
		}

		[XmlIgnore]
		public override IDescriptor Scale
		{
			get { return base.Scale; }
			set 
			{ 
				base.Scale = value;
				this.scaleScript = null;
			}
		}

		public string ScaleScript
		{
			get { return this.scaleScript; }
			set { this.scaleScript = value; }
		}

		[XmlIgnore]
		public override IQualifiedDouble Start
		{
			get { return base.Start; }
			set 
			{ 
				base.Start = value;
				this.startScript = null;
			}
		}

		public string StartScript
		{
			get { return this.startScript; }
			set { this.startScript = value; }
		}

		[XmlIgnore]
		public override IQualifiedDouble Stop
		{
			get { return base.Stop; }
			set 
			{ 
				base.Stop = value;
				this.stopScript = null;
			}
		}

		public string StopScript
		{
			get { return this.stopScript; }
			set { this.stopScript = value; }
		}

		public string ComplianceScript
		{
		    // Reads as an empty string and discards any assigned value.
		    get { return string.Empty; }
		    set { }
		}

		[XmlIgnore]
		public override IQualifiedDouble StepWidth
		{
			get { return base.StepWidth; }
			set 
			{ 
				base.StepWidth = value;
				this.stepWidthScript = null;
			}
		}

		public string StepWidthScript
		{
			get { return this.stepWidthScript; }
			set { this.stepWidthScript = value; }
		}

		[XmlIgnore]
		public override IQualifiedDouble StepCount
		{
			get 
			{ 
				// No step count can be computed while start, stop or step width is still a script,
				// so the count is NaN with an invalid qualifier. For example, start script "Vs"
				// with stop 5 and step 1 gives NaN; with all three numeric, the base count is
				// returned.
				return null != this.startScript || null != this.stopScript || null != this.stepWidthScript ?
					new IntegralQualifiedDouble (double.NaN, new InvalidValidityQualifier ()) : base.StepCount;
			}
		}

		public override object Clone ()
		{
			return new CmuPrimarySweepScript (this);
		}

		/// <summary>
		/// Locus and scale are resolved first, then start and stop, and step width last, after
		/// start and stop have been assigned.
		/// </summary>
		public void Evaluate (IScriptContext context)
		{
			Throw.ForNull (context);
			this.EvaluateLocusScript (context);
			this.EvaluateScaleScript (context);
			this.EvaluateStartScript (context);
			this.EvaluateStopScript (context);
			this.EvaluateStepWidthScript (context);
		}

		public void Pack (IParameterPack package)
		{
			Throw.ForNull (package);

			// Both branches use the same key at index 0, holding either the script text or the
			// descriptor's text; Unpack tells them apart by looking the text up among the known
			// options.
			if (null != this.LocusScript)
			{
				package.AddParameter ("Measurement.Primary.Locus", 0, this.LocusScript);
			}
			else
			{
				package.AddParameter ("Measurement.Primary.Locus", 0, this.Locus.ToString ());
			}

			if (null != this.ScaleScript)
			{
				package.AddParameter ("Measurement.Primary.Scale", 0, this.ScaleScript);
			}
			else
			{
				package.AddParameter ("Measurement.Primary.Scale", 0, this.Scale.ToString ());
			}

			// Without a script the start is packed as a number, not as text; Unpack relies on this
			// when it tries a string read first.
			if (null != this.StartScript)
			{
				package.AddParameter ("Measurement.Primary.Start", 0, this.StartScript);
			}
			else
			{
				package.AddParameter ("Measurement.Primary.Start", 0, this.Start.Value);
			}

			if (null != this.StopScript)
			{
				package.AddParameter ("Measurement.Primary.Stop", 0, this.StopScript);
			}
			else
			{
				package.AddParameter ("Measurement.Primary.Stop", 0, this.Stop.Value);
			}

			if (null != this.StepWidthScript)
			{
				package.AddParameter ("Measurement.Primary.Step", 0, this.StepWidthScript);
			}
			else
			{
				package.AddParameter ("Measurement.Primary.Step", 0, this.StepWidth.Value);
			}
		}

	    public void Unpack (IParameterPack package)
	    {
	        Throw.ForNull (package);

	        // A parameter absent from the package leaves the current value and script untouched.
	        var locusParameter = package.Parameters["Measurement.Primary.Locus"];
	        if (null != locusParameter)
	        {
	            string locusString = null;
	            locusParameter.GetValue (ref locusString);
	            IDescriptor locus = SweepMode.FindInLoci (locusString);
	            if (null != locus)
	            {
	                // Text that names a known locus becomes the concrete Locus, which also clears
	                // any locus script; any other text is kept as a script for Evaluate.
	                this.Locus = locus;
	            }
	            else
	            {
	                this.LocusScript = locusString;
	            }
	        }

	        var scaleParameter = package.Parameters["Measurement.Primary.Scale"];
	        if (null != scaleParameter)
	        {
	            string scaleString = null;
	            scaleParameter.GetValue (ref scaleString);
	            IDescriptor scale = SweepScale.FindInSet (scaleString);
	            if (null != scale)
	            {
	                this.Scale = scale;
	            }
	            else
	            {
	                this.ScaleScript = scaleString;
	            }
	        }

	        var startParameter = package.Parameters["Measurement.Primary.Start"];
	        if (null != startParameter)
	        {
	            string startScript = null;
	            startParameter.GetValue (ref startScript);
	            // A null string after the read is taken to mean the parameter holds a number,
	            // which is then read into a value seeded with the current start.
	            if (null != startScript)
	            {
	                this.StartScript = startScript;
	            }
	            else
	            {
	                var start = this.Start.Value;
	                startParameter.GetValue (ref start);
	                this.Start = new FullScaleQualifiedDouble (start);
	            }
	        }

	        var stopParameter = package.Parameters["Measurement.Primary.Stop"];
	        if (null != stopParameter)
	        {
	            string stopScript = null;
	            stopParameter.GetValue (ref stopScript);
	            if (null != stopScript)
	            {
	                this.StopScript = stopScript;
	            }
	            else
	            {
	                var stop = this.Stop.Value;
	                stopParameter.GetValue (ref stop);
	                this.Stop = new FullScaleQualifiedDouble (stop);
	            }
	        }

	        var stepWidthParameter = package.Parameters["Measurement.Primary.Step"];
	        if (null != stepWidthParameter)
	        {
	            string stepWidthScript = null;
	            stepWidthParameter.GetValue (ref stepWidthScript);
	            if (null != stepWidthScript)
	            {
	                this.StepWidthScript = stepWidthScript;
	            }
	            else
	            {
	                var step = this.StepWidth.Value;
	                stepWidthParameter.GetValue (ref step);
	                this.StepWidth = new FullScaleQualifiedDouble (step);
	            }
	        }
	    }

	    /// <summary>
	    /// The script must evaluate to text that names one of the sweep loci. Unmatched text raises
	    /// CmuSweepLocusOutOfOptionsException with the text and the list of loci. Assigning through
	    /// base keeps the script so it can be evaluated again.
	    /// </summary>
	    private void EvaluateLocusScript (IScriptContext context)
		{
			if (null == this.locusScript)
			{
				return;
			}

			try
			{
				var locus = SweepMode.FindInLoci (context.EvaluateAsString (this.locusScript));
				if (null != locus)
				{
					base.Locus = locus;
				}
				else
				{
					throw new CmuSweepLocusOutOfOptionsException (
						context.EvaluateAsString (this.locusScript), SweepMode.Loci);
				}
			}
			catch (NonStringScriptException)
			{
				throw;
			}
		}

		private void EvaluateScaleScript (IScriptContext context)
		{
			if (null == this.scaleScript)
			{
				return;
			}

			try
			{
				// The evaluated text is matched against the scales the base setup offers; with no
				// match, CvSweepScaleOutOfOptionsException is raised.
				var scale = DescriptorFinder.Find (
					context.EvaluateAsString (this.scaleScript), base.Scales);
				if (null != scale)
				{
					base.Scale = scale;
				}
				else
				{
					throw new CvSweepScaleOutOfOptionsException (
						context.EvaluateAsString (this.scaleScript), SweepMode.Scales);
				}
			}
			catch (NonStringScriptException)
			{
				throw;
			}
		}

		private void EvaluateStartScript (IScriptContext context)
		{
			if (null == this.startScript)
			{
				return;
			}

			try
			{
				// The numeric result is assigned through base so that the start script is not
				// cleared.
				base.Start = context.EvaluateAsNumeric (startScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		private void EvaluateStopScript (IScriptContext context)
		{
			if (null == this.stopScript)
			{
				return;
			}

			try
			{
				base.Stop = context.EvaluateAsNumeric (stopScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		private void EvaluateStepWidthScript (IScriptContext context)
		{
			if (null == this.stepWidthScript)
			{
				return;
			}

			try
			{
				// Step width goes through FixStepWidth rather than the StepWidth setter, and the
				// script is kept.
				base.FixStepWidth (context.EvaluateAsNumeric (stepWidthScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
	}
}
