// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives) of the
// I/V-t sampling measurement: the SMU sampling setup (scale, interval, count, hold times, output sequence, post output) with
// its options, and the sampling monitors with their time stamp. Plain data holders with the sample arithmetic (sample count
// from the count, samples in a time from the interval). Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// The sampling scales: linear, or logarithmic with 10, 25, 50 or 100 samples a decade.
	public sealed class SmuSamplingMode : IntrinsicDescriptor
	{
		public static readonly SmuSamplingMode Linear = new SmuSamplingMode("LINEAR");
		public static readonly SmuSamplingMode Log10 = new SmuSamplingMode("LOG10");
		public static readonly SmuSamplingMode Log25 = new SmuSamplingMode("LOG25");
		public static readonly SmuSamplingMode Log50 = new SmuSamplingMode("LOG50");
		public static readonly SmuSamplingMode Log100 = new SmuSamplingMode("LOG100");
		public static readonly IDescriptorSet Set = MakeSet(Linear, Log10, Log25, Log50, Log100);

		private SmuSamplingMode(string name)
			: base(name)
		{
		}

		public static SmuSamplingMode FindInSet(string name)
		{
			return Find<SmuSamplingMode>(name, Set);
		}
	}

	// The order the sampling sources step from their base to their bias: all at once, or one after another.
	public static class StepMode
	{
		public static readonly IDescriptor Simultaneous = new Descriptor("SIMULTANEOUS");
		public static readonly IDescriptor Sequential = new Descriptor("SEQUENTIAL");
		public static readonly IDescriptorSet Set = Options.Set(Simultaneous, Sequential);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// What the sampling sources output after the sampling: their base or their bias.
	public sealed class PostSamplingOutput : IntrinsicDescriptor
	{
		public static readonly PostSamplingOutput Base = new PostSamplingOutput("BASE");
		public static readonly PostSamplingOutput Bias = new PostSamplingOutput("BIAS");
		public static readonly IDescriptorSet Set = MakeSet(Base, Bias);

		private PostSamplingOutput(string name)
			: base(name)
		{
		}

		public static PostSamplingOutput FindInSet(string name)
		{
			return Find<PostSamplingOutput>(name, Set);
		}
	}

	// The sampling of the SMUs: Count samples, Interval seconds apart, after the hold times; the biases marked for sampling
	// step from their base to their bias at the start (Stepping tells in what order).
	public class SmuSamplingSetup : Setup
	{
		private IDescriptor scale;
		private IQualifiedDouble interval;
		private IQualifiedDouble count;
		private IQualifiedDouble holdTime;
		private IQualifiedDouble baseHoldTime;
		private IDescriptor stepping;
		private IDescriptor postOutput;
		private IDescriptor biasRetention;
		private string indexName;
		private MultiChannelBiasSetup bias;
		private SmuBiasSetup[] steppedBiases;

		public SmuSamplingSetup(ISetupContext context)
			: base(context)
		{
			scale = SmuSamplingMode.Linear;
			interval = Num.Q(0.002);
			count = Num.Q(100);
			holdTime = Num.Q(0.0);
			baseHoldTime = Num.Q(0.0);
			stepping = StepMode.Simultaneous;
			postOutput = PostSamplingOutput.Base;
			biasRetention = Switch.Off;
			indexName = string.Empty;
			steppedBiases = new SmuBiasSetup[0];
		}

		protected SmuSamplingSetup(SmuSamplingSetup x)
			: base(x)
		{
			scale = x.scale;
			interval = x.interval;
			count = x.count;
			holdTime = x.holdTime;
			baseHoldTime = x.baseHoldTime;
			stepping = x.stepping;
			postOutput = x.postOutput;
			biasRetention = x.biasRetention;
			indexName = x.indexName;
			steppedBiases = new SmuBiasSetup[0];
		}

		public virtual IDescriptor Scale
		{
			get { return scale; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				scale = value;
			}
		}

		// The time between two samples; a positive number of seconds, SetupException otherwise.
		public virtual IQualifiedDouble Interval
		{
			get { return interval; }
			set
			{
				double v = Num.V(value);
				if (!(v > 0.0)) throw new SetupException("Sampling interval out of range: " + v.ToString(System.Globalization.CultureInfo.InvariantCulture));
				interval = value;
			}
		}

		public virtual IQualifiedDouble Count
		{
			get { return count; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				count = value;
			}
		}

		// Count x Interval.
		public virtual IQualifiedDouble Duration
		{
			get { return Num.Q(SampleCount * Num.V(interval)); }
		}

		public virtual IQualifiedDouble HoldTime
		{
			get { return holdTime; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				holdTime = value;
			}
		}

		public virtual IQualifiedDouble BaseHoldTime
		{
			get { return baseHoldTime; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				baseHoldTime = value;
			}
		}

		public virtual IDescriptor Stepping
		{
			get { return stepping; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				stepping = value;
			}
		}

		public virtual IDescriptor PostOutput
		{
			get { return postOutput; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				postOutput = value;
			}
		}

		public virtual IDescriptor BiasRetention
		{
			get { return biasRetention; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				biasRetention = value;
			}
		}

		// The name of the sample index datum; empty for none.
		public string IndexName
		{
			get { return indexName; }
			set { indexName = value ?? string.Empty; }
		}

		// The number of samples: Count rounded, 0 when it is not a number.
		public int SampleCount
		{
			get { return ToCount(Num.V(count)); }
		}

		// The samples taken in the given time: the time over the interval, rounded.
		public int GetSampleCount(IQualifiedDouble seconds)
		{
			return ToCount(Num.V(seconds) / Num.V(interval));
		}

		// The biases stepped from their base to their bias at the start of the sampling, in the order they step.
		internal SmuBiasSetup[] SteppedBiases
		{
			get { return steppedBiases; }
		}

		public void Associate(MultiChannelBiasSetup bias)
		{
			if (bias == null) throw new ArgumentNullException("bias");
			this.bias = bias;
		}

		// Takes the associated biases marked for sampling (not in common mode) as the ones stepped at the start, in their
		// sequence's order.
		public void SyncBiasStepping()
		{
			List<SmuBiasSetup> stepped = new List<SmuBiasSetup>();
			if (bias != null)
			{
				foreach (ChannelUnitBiasSetup item in bias.Sequence)
				{
					SmuIvBiasSetup smuBias = item as SmuIvBiasSetup;
					if (smuBias != null && !smuBias.Dependent && !smuBias.InCommonMode && smuBias.Bias.Sampling) stepped.Add(smuBias.Bias);
				}
			}
			steppedBiases = stepped.ToArray();
		}

		public override object Clone()
		{
			return new SmuSamplingSetup(this);
		}

		private static int ToCount(double value)
		{
			return double.IsNaN(value) || value < 0.0 ? 0 : (int)Math.Round(Math.Min(value, int.MaxValue));
		}
	}

	// The monitors of a sampling measurement, and the name of the time stamp datum (by default "Time").
	public class IvtSamplingMonitorSetup : MultiChannelMonitorSetup
	{
		private string timeStampName;
		private SmuSamplingSetup sampling;

		public IvtSamplingMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
			timeStampName = "Time";
		}

		protected IvtSamplingMonitorSetup(IvtSamplingMonitorSetup x)
			: base(x)
		{
			timeStampName = x.timeStampName;
		}

		// The name of the time stamp datum; empty for none.
		public string TimeStampName
		{
			get { return timeStampName; }
			set { timeStampName = value ?? string.Empty; }
		}

		// The sampling the monitors take their samples at.
		internal SmuSamplingSetup Sampling
		{
			get { return sampling; }
		}

		public void Associate(SmuSamplingSetup sampling)
		{
			if (sampling == null) throw new ArgumentNullException("sampling");
			this.sampling = sampling;
		}

		public override object Clone()
		{
			return new IvtSamplingMonitorSetup(this);
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	public class SmuSamplingModeOutOfOptionsException : SetupOptionException
	{
		public SmuSamplingModeOutOfOptionsException(string value, IDescriptorSet options)
			: base("Sampling scale", value, options)
		{
		}
	}

	public class SmuSamplingStepModeOutOfOptionsException : SetupOptionException
	{
		public SmuSamplingStepModeOutOfOptionsException(string value, IDescriptorSet options)
			: base("Output sequence", value, options)
		{
		}
	}
}
