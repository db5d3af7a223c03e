/*
 * Keeps an SMU sampling setup in which each setting holds either a concrete value in the base
 * SmuSamplingSetup or unevaluated script text. Each overridden setter stores its value in the base
 * and clears the matching script. Each script property only records text and leaves the base value
 * alone. Evaluate later resolves every non-null script through an IScriptContext and writes the
 * result straight into the base, so the scripts survive and can be evaluated again. Pack and
 * Unpack move each setting through an IParameterPack under a fixed key, as script text when a
 * script is set and otherwise as the concrete value.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using System;
	using System.Xml.Serialization;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Test.Methods.ServiceInterface;
	using Agilent.B1500.Transport;
	
	[XmlRoot("SmuSamplingScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuSamplingScript : SmuSamplingSetup, ISmuSamplingScript
	{
		/// <summary>
		/// Script text for Scale; null means the base value is in force. The seven fields below
		/// follow the same rule for their own settings.
		/// </summary>
		private string scaleScript;
		private string intervalScript;
		private string countScript;
		private string holdTimeScript;
		private string baseHoldTimeScript;
		private string steppingScript;
		private string postOutputScript;
		private string biasRetentionScript;
		
		/// <summary>
		/// Starts from a NullSetupContext with every script null, so each setting begins at the
		/// base default.
		/// </summary>
		public SmuSamplingScript() : base(new NullSetupContext())
		{
			this.scaleScript = null;
			this.intervalScript = null;
			this.countScript = null;
			this.holdTimeScript = null;
			this.baseHoldTimeScript = null;
			this.steppingScript = null;
			this.postOutputScript = null;
			this.biasRetentionScript = null;
		}
		
		/// <summary>
		/// Used by Clone; strings are immutable in .NET, so sharing the script references with the
		/// source is enough to copy them.
		/// </summary>
		protected SmuSamplingScript(SmuSamplingScript x) : base(x)
		{
			this.scaleScript = x.scaleScript;
			this.intervalScript = x.intervalScript;
			this.countScript = x.countScript;
			this.holdTimeScript = x.holdTimeScript;
			this.baseHoldTimeScript = x.baseHoldTimeScript;
			this.steppingScript = x.steppingScript;
			this.postOutputScript = x.postOutputScript;
			this.biasRetentionScript = x.biasRetentionScript;
		}
		
		/// <summary>
		/// XmlIgnore keeps the concrete value out of XML serialization, while ScaleScript, a public
		/// read/write property without the attribute, is written by the serializer.
		/// </summary>
		[XmlIgnore]
		public override IDescriptor Scale
		{
			get
			{
				return base.Scale;
			}
			set
			{
				base.Scale = value;
				// Assigning a concrete value drops any pending script, so Pack sends this value
				// and Evaluate skips the setting.
				this.scaleScript = null;
			}
		}
		
		/// <summary>
		/// Setting the text does not touch base.Scale; the old value stays until Evaluate replaces
		/// it.
		/// </summary>
		public string ScaleScript
		{
			get
			{
				return this.scaleScript;
			}
			set
			{
				this.scaleScript = value;
			}
		}
		
		[XmlIgnore]
		public override IQualifiedDouble Interval
		{
			get
			{
				return base.Interval;
			}
			set
			{
				base.Interval = value;
				this.intervalScript = null;
			}
		}
		
		public string IntervalScript
		{
			get
			{
				return this.intervalScript;
			}
			set
			{
				this.intervalScript = value;
			}
		}
		
		[XmlIgnore]
		public override IQualifiedDouble Count
		{
			get
			{
				return base.Count;
			}
			set
			{
				base.Count = value;
				this.countScript = null;
			}
		}
		
		public string CountScript
		{
			get
			{
				return this.countScript;
			}
			set
			{
				this.countScript = value;
			}
		}
		
		/// <summary>
		/// Read-only override that reports NaN with an InvalidValidityQualifier while a scale,
		/// interval or count script is pending, because the stored base values for those may not
		/// yet match what the scripts produce; the other five scripts do not affect it.
		/// </summary>
		[XmlIgnore]
		public override IQualifiedDouble Duration
		{
			get
			{
				if(this.scaleScript != null || this.intervalScript != null || this.countScript != null)
					return new FullScaleQualifiedDouble(Double.NaN, new InvalidValidityQualifier());
				else
					return base.Duration;
			}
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
				this.holdTimeScript = value;
			}
		}
		
		[XmlIgnore]
		public override IQualifiedDouble BaseHoldTime
		{
			get
			{
				return base.BaseHoldTime;
			}
			set
			{
				base.BaseHoldTime = value;
				this.baseHoldTimeScript = null;
			}
		}
		
		public string BaseHoldTimeScript
		{
			get
			{
				return this.baseHoldTimeScript;
			}
			set
			{
				this.baseHoldTimeScript = value;
			}
		}
		
		[XmlIgnore]
		public override IDescriptor Stepping
		{
			get
			{
				return base.Stepping;
			}
			set
			{
				base.Stepping = value;
				this.steppingScript = null;
			}
		}
		
		/// <summary>
		/// Besides storing the text, the setter puts base.Stepping at StepMode.Simultaneous. It
		/// writes through base so that the script just stored is not cleared again by the
		/// overridden Stepping setter.
		/// </summary>
		public string SteppingScript
		{
			get
			{
				return this.steppingScript;
			}
			set
			{
				this.steppingScript = value;
				base.Stepping = StepMode.Simultaneous;
			}
		}
		
		[XmlIgnore]
		public override IDescriptor PostOutput
		{
			get
			{
				return base.PostOutput;
			}
			set
			{
				base.PostOutput = value;
				this.postOutputScript = null;
			}
		}
		
		public string PostOutputScript
		{
			get
			{
				return this.postOutputScript;
			}
			set
			{
				this.postOutputScript = value;
			}
		}
		
		[XmlIgnore]
		public override IDescriptor BiasRetention
		{
			get
			{
				return base.BiasRetention;
			}
			set
			{
				base.BiasRetention = value;
				this.biasRetentionScript = null;
			}
		}
		
		public string BiasRetentionScript
		{
			get
			{
				return this.biasRetentionScript;
			}
			set
			{
				this.biasRetentionScript = value;
			}
		}

		/// <summary>
		/// The copy carries any pending scripts along with the base values.
		/// </summary>
		public override object Clone()
		{
			return new SmuSamplingScript(this);
		}
		
		/// <summary>
		/// Resolves pending scripts in a fixed order, each step returning at once when its script
		/// is null. If one step throws, the steps before it have already written their results into
		/// the base and the later ones do not run.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			
			this.EvaluateScaleScript(context);
			this.EvaluateIntervalScript(context);
			this.EvaluateCountScript(context);
			this.EvaluateHoldTimeScript(context);
			this.EvaluateBaseHoldTimeScript(context);
			this.EvaluateSteppingScript(context);
			this.EvaluatePostOutputScript(context);
			this.EvaluateBiasRetentionScript(context);
		}
		
		/// <summary>
		/// Each key gets exactly one AddParameter call. Script text is sent when present; otherwise
		/// descriptor settings are sent by ToString and numeric ones as their double Value. For
		/// example, with ScaleScript null and IntervalScript set, Scale goes out as its descriptor
		/// text and Interval as the script string.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			
			if(this.scaleScript != null)
				package.AddParameter("Measurement.Sampling.Scale", 0, this.ScaleScript);
			else
				package.AddParameter("Measurement.Sampling.Scale", 0, this.Scale.ToString());
			
			if(this.IntervalScript != null)
				package.AddParameter("Measurement.Sampling.Interval", 0, this.IntervalScript);
			else
				package.AddParameter("Measurement.Sampling.Interval", 0, this.Interval.Value);
			
			if(this.CountScript != null)
				package.AddParameter("Measurement.Sampling.Count", 0, this.CountScript);
			else
				package.AddParameter("Measurement.Sampling.Count", 0, this.Count.Value);

			if(this.HoldTimeScript != null)
				package.AddParameter("Measurement.Sampling.HoldTime", 0, this.HoldTimeScript);
			else
				package.AddParameter("Measurement.Sampling.HoldTime", 0, this.HoldTime.Value);
			
			if(this.BaseHoldTimeScript != null)
				package.AddParameter("Measurement.Sampling.BaseHoldTime", 0, this.BaseHoldTimeScript);
			else
				package.AddParameter("Measurement.Sampling.BaseHoldTime", 0, this.BaseHoldTime.Value);
			
			if(this.SteppingScript != null)
				package.AddParameter("Measurement.Sampling.OutputSequence", 0, this.SteppingScript);
			else
				package.AddParameter("Measurement.Sampling.OutputSequence", 0, this.Stepping.ToString());
			
			if(this.PostOutputScript != null)
				package.AddParameter("Measurement.PostOutput.Value", 0, this.PostOutputScript);
			else
				package.AddParameter("Measurement.PostOutput.Value", 0, this.PostOutput.ToString());
			
			if(this.BiasRetentionScript != null)
				package.AddParameter("Measurement.PostOutput.Retention", 0, this.BiasRetentionScript);
			else
				package.AddParameter("Measurement.PostOutput.Retention", 0, this.BiasRetention.ToString());
		}
				
		/// <summary>
		/// A key whose lookup yields null leaves that setting as it is. Descriptor settings read a
		/// string and try FindInSet: a match goes through the typed setter, which also clears the
		/// script, and anything else is kept as script text. Numeric settings first try a string,
		/// taken as script, and otherwise read a double.
		/// </summary>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			
			Parameter param_scale = package.Parameters["Measurement.Sampling.Scale"];
			
			if(param_scale != null)
			{
				string scale = default(string);
				
				param_scale.GetValue(ref scale);
				
				SmuSamplingMode scaleMode = SmuSamplingMode.FindInSet(scale);
				
				if(scaleMode != null)
					this.Scale = scaleMode;
				else
					this.ScaleScript = scale;
			}
			
			Parameter param_interval = package.Parameters["Measurement.Sampling.Interval"];
			
			if(param_interval != null)
			{
				string interval = default(string);
				
				param_interval.GetValue(ref interval);
				
				// A string here is treated as script text and stored in the field directly,
				// leaving base.Interval unchanged.
				if(interval != null)
				{
					this.intervalScript = interval;
				} 
				else
				{
					// The current interval is the starting value handed to the by-reference read.
					double intervalValue = this.Interval.Value;
					
					param_interval.GetValue(ref intervalValue);
					
					// If the setter rejects the number with SetupException, its text is kept as
					// the interval script instead, to be checked again by Evaluate. Count,
					// HoldTime and BaseHoldTime have no such catch, so exceptions from their
					// setters leave Unpack.
					try
					{
						this.Interval = new FullScaleQualifiedDouble(intervalValue);
					}
					catch(SetupException)
					{
						intervalScript = intervalValue.ToString();
					}
				}
			}
			
			Parameter param_count = package.Parameters["Measurement.Sampling.Count"];
			
			if(param_count != null)
			{
				string count = default(string);
				
				param_count.GetValue(ref count);
				
				if(count != null)
				{
					this.countScript = count;
				} 
				else
				{
					double countValue = this.Count.Value;
					
					param_count.GetValue(ref countValue);

					this.Count = new FullScaleQualifiedDouble(countValue);
				}
			}
			
			Parameter param_holdTime = package.Parameters["Measurement.Sampling.HoldTime"];
			
			if(param_holdTime != null)
			{
				string holdTime = default(string);
				
				param_holdTime.GetValue(ref holdTime);
				
				if(holdTime != null)
				{
					this.holdTimeScript = holdTime;
				} 
				else
				{
					double holdTimeValue = this.HoldTime.Value;
					
					param_holdTime.GetValue(ref holdTimeValue);
					
					this.HoldTime = new FullScaleQualifiedDouble(holdTimeValue);
				}
			}
			
			Parameter param_baseHoldTime = package.Parameters["Measurement.Sampling.BaseHoldTime"];
			
			if(param_baseHoldTime != null)
			{
				string baseHoldTime = default(string);
				
				param_baseHoldTime.GetValue(ref baseHoldTime);
				
				if(baseHoldTime != null)
				{
					this.baseHoldTimeScript = baseHoldTime;
				} 
				else
				{
					double baseHoldTimeValue = this.BaseHoldTime.Value;
					
					param_baseHoldTime.GetValue(ref baseHoldTimeValue);
					
					this.BaseHoldTime = new FullScaleQualifiedDouble(baseHoldTimeValue);
				}
			}
			
			Parameter param_stepping = package.Parameters["Measurement.Sampling.OutputSequence"];
			
			if(param_stepping != null)
			{
				string stepping = default(string);
				
				param_stepping.GetValue(ref stepping);
				
				IDescriptor steppingMode = StepMode.FindInSet(stepping);
				
				if(steppingMode != null)
					this.Stepping = steppingMode;
				else
					this.SteppingScript = stepping;
			}
			
			Parameter param_postOutput = package.Parameters["Measurement.PostOutput.Value"];
			
			if(param_postOutput != null)
			{
				string postOutput = default(string);
				
				param_postOutput.GetValue(ref postOutput);
				
				PostSamplingOutput postOutputMode = PostSamplingOutput.FindInSet(postOutput);
				
				if(postOutputMode != null)
					this.PostOutput = postOutputMode;
				else
					this.PostOutputScript = postOutput;
			}
			
			Parameter param_biasRetention = package.Parameters["Measurement.PostOutput.Retention"];
			
			if(param_biasRetention != null)
			{
				string biasRetention = default(string);
				
				param_biasRetention.GetValue(ref biasRetention);
				
				Switch biasRetentionMode = Switch.FindInSet(biasRetention);
				
				if(biasRetentionMode != null)
					this.BiasRetention = biasRetentionMode;
				else
					this.BiasRetentionScript = biasRetention;
			}
		}

		/// <summary>
		/// Evaluates the script as a string and resolves it against SmuSamplingMode.Set, writing to
		/// base.Scale so the script remains. A name outside the set becomes
		/// SmuSamplingModeOutOfOptionsException carrying the offending value and the allowed set;
		/// NonStringScriptException passes through unchanged.
		/// </summary>
		private void EvaluateScaleScript(IScriptContext context)
		{
			if(this.scaleScript == null)
				return;
			
			try
			{
				base.Scale = DescriptorResolver.Resolve
				(
					context.EvaluateAsString(this.scaleScript),
					SmuSamplingMode.Set
				);
			}
			catch(NonStringScriptException)
			{
				throw;
			}
			catch(UnresolvedDescriptorException x)
			{
				throw new SmuSamplingModeOutOfOptionsException(x.Value, SmuSamplingMode.Set);
			}
		}
		
		/// <summary>
		/// EvaluateAsNumeric's result is assigned to base.Interval and NonNumericScriptException is
		/// rethrown as is. Count, hold time and base hold time follow the same pattern below.
		/// </summary>
		private void EvaluateIntervalScript(IScriptContext context)
		{
			if(this.intervalScript == null)
				return;
			
			try
			{
				base.Interval = context.EvaluateAsNumeric(this.intervalScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		private void EvaluateCountScript(IScriptContext context)
		{
			if(this.countScript == null)
				return;
			
			try
			{
				base.Count = context.EvaluateAsNumeric(this.countScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		private void EvaluateHoldTimeScript(IScriptContext context)
		{
			if(this.holdTimeScript == null)
				return;
			
			try
			{
				base.HoldTime = context.EvaluateAsNumeric(this.holdTimeScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		private void EvaluateBaseHoldTimeScript(IScriptContext context)
		{
			if(this.baseHoldTimeScript == null)
				return;
			
			try
			{
				base.BaseHoldTime = context.EvaluateAsNumeric(this.baseHoldTimeScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Same pattern as scale, resolving against StepMode.Set and raising
		/// SmuSamplingStepModeOutOfOptionsException. Writing base.Stepping replaces the
		/// Simultaneous value that SteppingScript put there.
		/// </summary>
		private void EvaluateSteppingScript(IScriptContext context)
		{
			if(this.steppingScript == null)
				return;
			
			try
			{
				base.Stepping = DescriptorResolver.Resolve
				(
					context.EvaluateAsString(this.steppingScript),
					StepMode.Set
				);
			}
			catch(NonStringScriptException)
			{
				throw;
			}
			catch(UnresolvedDescriptorException x)
			{
				throw new SmuSamplingStepModeOutOfOptionsException(x.Value, StepMode.Set);
			}
		}
		
		/// <summary>
		/// Resolves against PostSamplingOutput.Set; an unmatched name raises
		/// PostOutputOutOfOptionsException.
		/// </summary>
		private void EvaluatePostOutputScript(IScriptContext context)
		{
			if(this.postOutputScript == null)
				return;
			
			try
			{
				base.PostOutput = DescriptorResolver.Resolve
				(
					context.EvaluateAsString(this.postOutputScript),
					PostSamplingOutput.Set
				);
			}
			catch(NonStringScriptException)
			{
				throw;
			}
			catch(UnresolvedDescriptorException x)
			{
				throw new PostOutputOutOfOptionsException(x.Value, PostSamplingOutput.Set);
			}
		}
		
		/// <summary>
		/// Resolves against Switch.Set; an unmatched name raises
		/// BiasRetentionOutOfOptionsException.
		/// </summary>
		private void EvaluateBiasRetentionScript(IScriptContext context)
		{
			if(this.biasRetentionScript == null)
				return;
			
			try
			{
				base.BiasRetention = DescriptorResolver.Resolve
				(
					context.EvaluateAsString(this.biasRetentionScript),
					Switch.Set
				);
			}
			catch(NonStringScriptException)
			{
				throw;
			}
			catch(UnresolvedDescriptorException x)
			{
				throw new BiasRetentionOutOfOptionsException(x.Value, Switch.Set);
			}
		}
	}
}
