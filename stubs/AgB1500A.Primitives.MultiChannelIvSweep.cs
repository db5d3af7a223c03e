// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives) of the
// multi channel I/V sweep: the sweep range of each VAR1 channel (its own start and stop), the multi channel primary sweep that
// holds them with the one number of steps they share, the sweep source, the monitor, and the pulse channels of the pulsed
// SMUs. Plain data holders with the staircase arithmetic. Written from how the primitive tests plug-in calls it.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using IntrinsicPostSweepOutput = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.PostSweepOutput;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// A setup of one output mode of a channel: its voltage or its current setup.
	public interface IChannelModeSupport
	{
	}

	// Sweep range (VAR1 of a multi channel sweep): start and stop; the number of steps is the primary sweep's.

	public abstract class SmuSweepRangeSetup : SmuSweepSetupBase, IChannelModeSupport
	{
		private IQualifiedDouble start;
		private IQualifiedDouble stop;
		private bool multiChannelPulsed;

		protected SmuSweepRangeSetup(ISetupContext context, SmuDescriptor smuDscr, double stop, double compliance)
			: base(context, smuDscr, compliance)
		{
			start = Num.Q(0.0);
			this.stop = Num.Q(stop);
		}

		protected SmuSweepRangeSetup(SmuSweepRangeSetup x)
			: base(x)
		{
			start = x.start;
			stop = x.stop;
			multiChannelPulsed = x.multiChannelPulsed;
		}

		public virtual IQualifiedDouble Start
		{
			get { return start; }
			set { start = value; }
		}

		public virtual IQualifiedDouble Stop
		{
			get { return stop; }
			set { stop = value; }
		}

		public bool MultiChannelPulsed
		{
			get { return multiChannelPulsed; }
			set { multiChannelPulsed = value; }
		}

		// The output at step k of count steps from start to stop: equal differences, or equal ratios on a log scale.
		internal double ValueAt(int k, int count, bool log)
		{
			double first = Num.V(Start);
			double last = Num.V(Stop);
			if (count < 2) return first;
			double part = (double)k / (count - 1);
			return log ? first * Math.Pow(last / first, part) : first + (last - first) * part;
		}
	}

	public class SmuVSweepRangeSetup : SmuSweepRangeSetup
	{
		public SmuVSweepRangeSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context, smuDscr, 1.0, 0.1)
		{
		}

		protected SmuVSweepRangeSetup(SmuVSweepRangeSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuVSweepRangeSetup(this);
		}
	}

	public class SmuISweepRangeSetup : SmuSweepRangeSetup
	{
		public SmuISweepRangeSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context, smuDscr, 0.001, 2.0)
		{
		}

		protected SmuISweepRangeSetup(SmuISweepRangeSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuISweepRangeSetup(this);
		}
	}

	// The sweep range of an SMU: a voltage or a current range.
	public class SmuIvSweepRangeSetup : Setup
	{
		private SmuISweepRangeSetup iSweep;
		private SmuVSweepRangeSetup vSweep;
		private SmuSweepRangeSetup sweep;

		public SmuIvSweepRangeSetup(ISetupContext context, SmuDescriptor smuDscr, SmuISweepRangeSetup iSweep,
			SmuVSweepRangeSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			this.iSweep = iSweep;
			this.vSweep = vSweep;
			sweep = vSweep;
			SmuDscr = smuDscr;
		}

		protected SmuIvSweepRangeSetup(SmuIvSweepRangeSetup x)
			: base(x)
		{
			iSweep = (SmuISweepRangeSetup)x.iSweep.Clone();
			vSweep = (SmuVSweepRangeSetup)x.vSweep.Clone();
			sweep = x.sweep == x.iSweep ? (SmuSweepRangeSetup)iSweep : vSweep;
		}

		public enum SetupSwitch
		{
			Voltage,
			Current
		}

		public SmuDescriptor SmuDscr
		{
			get { return vSweep.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				iSweep.SmuDscr = vSweep.SmuDscr = value;
			}
		}

		public SmuSweepRangeSetup Sweep
		{
			get { return sweep; }
			set
			{
				if (value != iSweep && value != vSweep) throw new ArgumentException("Not a range of this setup.", "value");
				sweep = value;
			}
		}

		public SmuISweepRangeSetup ISweep
		{
			get { return iSweep; }
		}

		public SmuVSweepRangeSetup VSweep
		{
			get { return vSweep; }
		}

		public virtual SmuISweepRangeSetup ISweepIO
		{
			get { return iSweep; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (sweep == iSweep) sweep = value;
				iSweep = value;
			}
		}

		public virtual SmuVSweepRangeSetup VSweepIO
		{
			get { return vSweep; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (sweep == vSweep) sweep = value;
				vSweep = value;
			}
		}

		public SetupSwitch Effective
		{
			get { return sweep == vSweep ? SetupSwitch.Voltage : SetupSwitch.Current; }
		}

		internal override ResourceDescriptor Unit
		{
			get { return SmuDscr; }
		}

		public override object Clone()
		{
			return new SmuIvSweepRangeSetup(this);
		}
	}

	public class SmuIvSweepRangeSetupSequence : SetupSequence<SmuIvSweepRangeSetup>
	{
		public SmuIvSweepRangeSetupSequence()
		{
		}

		public SmuIvSweepRangeSetupSequence(SmuIvSweepRangeSetup[] setups)
			: base(setups)
		{
		}

		protected SmuIvSweepRangeSetupSequence(SmuIvSweepRangeSetupSequence x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuIvSweepRangeSetupSequence(this);
		}

		// The range of the unit, or null when the unit is not an SMU.
		protected virtual SmuIvSweepRangeSetup Create(ISetupContext context, IResourceDescriptor resDscr)
		{
			SmuDescriptor smu = resDscr as SmuDescriptor;
			if (smu == null) return null;
			return new SmuIvSweepRangeSetup(context, smu, new SmuISweepRangeSetup(context, smu), new SmuVSweepRangeSetup(context, smu));
		}

		protected sealed override SmuIvSweepRangeSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			SmuIvSweepRangeSetup setup = Create(context, unit);
			if (setup == null) throw new ArgumentException("Not an SMU: " + unit, "unit");
			return setup;
		}
	}

	// The primary sweep of a multi channel I/V sweep: the ranges of the VAR1 channels, swept together in one number of steps.
	public class PrimaryMultiChannelIvSweepSetup : Setup
	{
		private SmuIvSweepRangeSetupSequence sequence;
		private IDescriptor locus;
		private IDescriptor scale;
		private IQualifiedDouble step;
		private IDescriptor stopCondition;
		private IDescriptor postOutput;
		private IDescriptor biasRetention;

		public PrimaryMultiChannelIvSweepSetup(ISetupContext context, SmuIvSweepRangeSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
			locus = SweepOptions.SingleLocus;
			scale = SweepScale.Linear;
			step = new IntegralQualifiedDouble(11);
			stopCondition = SweepCondition.None;
			postOutput = IntrinsicPostSweepOutput.Start;
			biasRetention = SmuOptions.Off;
		}

		protected PrimaryMultiChannelIvSweepSetup(PrimaryMultiChannelIvSweepSetup x)
			: base(x)
		{
			sequence = (SmuIvSweepRangeSetupSequence)x.sequence.Clone();
			locus = x.locus;
			scale = x.scale;
			step = x.step;
			stopCondition = x.stopCondition;
			postOutput = x.postOutput;
			biasRetention = x.biasRetention;
		}

		public SmuIvSweepRangeSetupSequence Sequence
		{
			get { return sequence; }
		}

		// The sequence's setups, for serialization.
		public virtual SmuIvSweepRangeSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				sequence = CreateSequence(value);
				sequence.Context = Context;
			}
		}

		// Single or double (there and back) sweep.
		public virtual IDescriptor Locus
		{
			get { return locus; }
			set { locus = value; }
		}

		public virtual IDescriptor Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		public IDescriptorSet Scales
		{
			get { return SweepScale.Set; }
		}

		// The number of steps every range takes; on a log scale, the steps from the first range's start to its stop.
		public virtual IQualifiedDouble Step
		{
			get
			{
				if (!IsLogSweepMode() || sequence.Count == 0) return step;
				SmuSweepRangeSetup first = sequence[0].Sweep;
				return new IntegralQualifiedDouble(SweepMath.Count(
					Num.V(first.Start), Num.V(first.Stop), double.NaN, SweepScale.PointsPerDecade(scale)));
			}
			set { step = value; }
		}

		// The number of steps as a number (0 when unknown).
		public int StepCount
		{
			get
			{
				double count = Num.V(Step);
				return double.IsNaN(count) || count < 0.0 ? 0 : (int)Math.Round(Math.Min(count, int.MaxValue));
			}
		}

		// The number of points the sweep measures: the steps, both ways for a double sweep.
		public int SampleCount
		{
			get { return Locus == SweepOptions.DoubleLocus ? 2 * StepCount : StepCount; }
		}

		public virtual IDescriptor StopCondition
		{
			get { return stopCondition; }
			set { stopCondition = value; }
		}

		public IDescriptorSet StopConditions
		{
			get { return SweepCondition.StopConditions; }
		}

		public virtual IDescriptor PostOutput
		{
			get { return postOutput; }
			set { postOutput = value; }
		}

		public IDescriptorSet PostOutputs
		{
			get { return IntrinsicPostSweepOutput.Set; }
		}

		// Whether the biases keep their output after the sweep.
		public virtual IDescriptor BiasRetention
		{
			get { return biasRetention; }
			set { biasRetention = value; }
		}

		public override object Clone()
		{
			return new PrimaryMultiChannelIvSweepSetup(this);
		}

		protected bool IsLogSweepMode()
		{
			return SweepScale.PointsPerDecade(scale) > 0;
		}

		// The number of steps set for a linear sweep, whatever the scale.
		protected IQualifiedDouble GetStepForLinearSweepMode()
		{
			return step;
		}

		protected void SetStepForLinearSweepMode(IQualifiedDouble value)
		{
			step = value;
		}

		protected virtual SmuIvSweepRangeSetupSequence CreateSequence(SmuIvSweepRangeSetup[] setups)
		{
			return new SmuIvSweepRangeSetupSequence(setups);
		}
	}

	// The sources of a multi channel I/V sweep: the multi channel primary sweep and the secondary sweep.
	public class MultiChannelIvSweepSourceSetup : Setup
	{
		private PrimaryMultiChannelIvSweepSetup primary;
		private SecondaryIvSweepSetup secondary;
		private string indexName;

		public MultiChannelIvSweepSourceSetup(ISetupContext context, PrimaryMultiChannelIvSweepSetup primary,
			SecondaryIvSweepSetup secondary)
			: base(context)
		{
			if (primary == null || secondary == null) throw new ArgumentNullException();
			this.primary = primary;
			this.secondary = secondary;
			indexName = string.Empty;
		}

		protected MultiChannelIvSweepSourceSetup(MultiChannelIvSweepSourceSetup x)
			: base(x)
		{
			primary = (PrimaryMultiChannelIvSweepSetup)x.primary.Clone();
			secondary = (SecondaryIvSweepSetup)x.secondary.Clone();
			indexName = x.indexName;
		}

		public PrimaryMultiChannelIvSweepSetup Primary
		{
			get { return primary; }
		}

		public SecondaryIvSweepSetup Secondary
		{
			get { return secondary; }
		}

		public virtual PrimaryMultiChannelIvSweepSetup PrimaryIO
		{
			get { return primary; }
			set { if (value == null) throw new ArgumentNullException("value"); primary = value; }
		}

		public virtual SecondaryIvSweepSetup SecondaryIO
		{
			get { return secondary; }
			set { if (value == null) throw new ArgumentNullException("value"); secondary = value; }
		}

		// The name of the index datum; empty for none.
		public string IndexName
		{
			get { return indexName; }
			set { indexName = value ?? string.Empty; }
		}

		// The number of points the sweep measures: primary points x secondary steps.
		public int MonitoringTotalCount
		{
			get
			{
				long count = primary.SampleCount;
				if (secondary.Sweep.Enabled) count *= secondary.Sweep.Count;
				return (int)Math.Min(count, int.MaxValue);
			}
		}

		protected void AssertMonitoringTotalCountInRange()
		{
			if (MonitoringTotalCount > IvSweepSourceSetup.MaxMonitoringTotalCount)
				throw new InvalidOperationException(string.Format(
					"The sweep measures {0} points, more than {1}.", MonitoringTotalCount, IvSweepSourceSetup.MaxMonitoringTotalCount));
		}

		public override object Clone()
		{
			return new MultiChannelIvSweepSourceSetup(this);
		}
	}

	// The monitors of a multi channel I/V sweep, and the name of its time stamp.
	public class MultiChannelIvSweepMonitorSetup : Setup
	{
		private MonitorSetupSequence sequence;
		private string timeStampName;

		public MultiChannelIvSweepMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
			timeStampName = string.Empty;
		}

		protected MultiChannelIvSweepMonitorSetup(MultiChannelIvSweepMonitorSetup x)
			: base(x)
		{
			sequence = (MonitorSetupSequence)x.sequence.Clone();
			timeStampName = x.timeStampName;
		}

		// The name of the time stamp datum; empty for none.
		public string TimeStampName
		{
			get { return timeStampName; }
			set { timeStampName = value ?? string.Empty; }
		}

		public MonitorSetupSequence Sequence
		{
			get { return sequence; }
		}

		public virtual ChannelUnitMonitorSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				sequence = CreateSequence(value);
				sequence.Context = Context;
			}
		}

		public override object Clone()
		{
			return new MultiChannelIvSweepMonitorSetup(this);
		}

		protected virtual MonitorSetupSequence CreateSequence(ChannelUnitMonitorSetup[] setups)
		{
			return new MonitorSetupSequence(setups, sequence.Providers);
		}
	}

	// Pulse channel: the pulse of one SMU of a multi channel pulsed measurement.

	public abstract class SmuPulseChannelSetup : SmuPulseSetup
	{
		private IQualifiedDouble delayTime;

		protected SmuPulseChannelSetup()
		{
			delayTime = Num.Q(0.0);
		}

		protected SmuPulseChannelSetup(SmuPulseChannelSetup x)
			: base(x)
		{
			delayTime = x.delayTime;
		}

		// The time from the start of the pulse to the start of its measurement.
		public virtual IQualifiedDouble DelayTime
		{
			get { return delayTime; }
			set { delayTime = value; }
		}
	}

	public class SmuVPulseChannelSetup : SmuPulseChannelSetup
	{
		public SmuVPulseChannelSetup()
		{
		}

		protected SmuVPulseChannelSetup(SmuVPulseChannelSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuVPulseChannelSetup(this);
		}
	}

	public class SmuIPulseChannelSetup : SmuPulseChannelSetup
	{
		public SmuIPulseChannelSetup()
		{
		}

		protected SmuIPulseChannelSetup(SmuIPulseChannelSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuIPulseChannelSetup(this);
		}
	}

	// The pulse channel of an SMU: a current or a voltage pulse.
	public class SmuIvPulseChannelSetup : Setup
	{
		private SmuIPulseChannelSetup iPulse;
		private SmuVPulseChannelSetup vPulse;
		private SmuPulseChannelSetup pulse;

		public SmuIvPulseChannelSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIPulseChannelSetup iPulse,
			SmuVPulseChannelSetup vPulse)
			: base(context)
		{
			if (smuDscr == null || iPulse == null || vPulse == null) throw new ArgumentNullException();
			this.iPulse = iPulse;
			this.vPulse = vPulse;
			pulse = vPulse;
			SmuDscr = smuDscr;
		}

		protected SmuIvPulseChannelSetup(SmuIvPulseChannelSetup x)
			: base(x)
		{
			iPulse = (SmuIPulseChannelSetup)x.iPulse.Clone();
			vPulse = (SmuVPulseChannelSetup)x.vPulse.Clone();
			pulse = x.pulse == x.iPulse ? (SmuPulseChannelSetup)iPulse : vPulse;
		}

		public SmuDescriptor SmuDscr
		{
			get { return vPulse.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				iPulse.SmuDscr = vPulse.SmuDscr = value;
			}
		}

		public ResourceDescriptor ResDscr
		{
			get { return SmuDscr; }
		}

		public SmuPulseChannelSetup Pulse
		{
			get { return pulse; }
			set
			{
				if (value != iPulse && value != vPulse) throw new ArgumentException("Not a pulse of this setup.", "value");
				pulse = value;
				pulse.Enabled = true;
			}
		}

		public SmuIPulseChannelSetup IPulse
		{
			get { return iPulse; }
		}

		public SmuVPulseChannelSetup VPulse
		{
			get { return vPulse; }
		}

		public virtual SmuIPulseChannelSetup IPulseIO
		{
			get { return iPulse; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (pulse == iPulse) pulse = value;
				iPulse = value;
			}
		}

		public virtual SmuVPulseChannelSetup VPulseIO
		{
			get { return vPulse; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (pulse == vPulse) pulse = value;
				vPulse = value;
			}
		}

		internal override ResourceDescriptor Unit
		{
			get { return SmuDscr; }
		}

		public override object Clone()
		{
			return new SmuIvPulseChannelSetup(this);
		}
	}

	public class SmuIvPulseChannelSetupSequence : SetupSequence<SmuIvPulseChannelSetup>
	{
		public SmuIvPulseChannelSetupSequence()
		{
		}

		public SmuIvPulseChannelSetupSequence(SmuIvPulseChannelSetup[] setups)
			: base(setups)
		{
		}

		protected SmuIvPulseChannelSetupSequence(SmuIvPulseChannelSetupSequence x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuIvPulseChannelSetupSequence(this);
		}

		// The pulse channel of the unit, or null when the unit is not an SMU.
		protected virtual SmuIvPulseChannelSetup Create(ISetupContext context, IResourceDescriptor resDscr)
		{
			SmuDescriptor smu = resDscr as SmuDescriptor;
			if (smu == null) return null;
			return new SmuIvPulseChannelSetup(context, smu, new SmuIPulseChannelSetup(), new SmuVPulseChannelSetup());
		}

		protected sealed override SmuIvPulseChannelSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			SmuIvPulseChannelSetup setup = Create(context, unit);
			if (setup == null) throw new ArgumentException("Not an SMU: " + unit, "unit");
			return setup;
		}
	}

	// A multi channel pulse setup.
	public interface IMultiChannelIvPulseSetup
	{
	}

	// The pulses of a multi channel pulsed measurement: a pulse channel a pulsed SMU, and the period, the measurement delay
	// and the averaging they share.
	public class MultiChannelIvPulseSetup : Setup, IMultiChannelIvPulseSetup
	{
		private SmuIvPulseChannelSetupSequence sequence;
		private IQualifiedDouble period;
		private IQualifiedDouble measurementDelayTime;
		private IQualifiedDouble pulseAveragingCount;

		public MultiChannelIvPulseSetup(ISetupContext context, SmuIvPulseChannelSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
			period = Num.Q(0.01);
			measurementDelayTime = Num.Q(0.0);
			pulseAveragingCount = new IntegralQualifiedDouble(1);
		}

		protected MultiChannelIvPulseSetup(MultiChannelIvPulseSetup x)
			: base(x)
		{
			sequence = (SmuIvPulseChannelSetupSequence)x.sequence.Clone();
			period = x.period;
			measurementDelayTime = x.measurementDelayTime;
			pulseAveragingCount = x.pulseAveragingCount;
		}

		public SmuIvPulseChannelSetupSequence Sequence
		{
			get { return sequence; }
		}

		// The sequence's setups, for serialization.
		public virtual SmuIvPulseChannelSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				sequence = CreateSequence(value);
				sequence.Context = Context;
			}
		}

		// The pulse period; the word AUTO lets the instrument choose it.
		public virtual IQualifiedDouble Period
		{
			get { return period; }
			set { period = value; }
		}

		// The time from the start of the pulses to the measurement; the word AUTO lets the instrument choose it.
		public virtual IQualifiedDouble MeasurementDelayTime
		{
			get { return measurementDelayTime; }
			set { measurementDelayTime = value; }
		}

		public virtual IQualifiedDouble PulseAveragingCount
		{
			get { return pulseAveragingCount; }
			set { pulseAveragingCount = value; }
		}

		public override object Clone()
		{
			return new MultiChannelIvPulseSetup(this);
		}

		// Sets the period to AUTO when the text is that word; ArgumentException for any other text.
		protected void ParseAsAutoPeriod(string text)
		{
			Period = ParseAsAuto(text);
		}

		// Sets the measurement delay to AUTO when the text is that word; ArgumentException for any other text.
		protected void ParseAsAutoMeasurementDelayTime(string text)
		{
			MeasurementDelayTime = ParseAsAuto(text);
		}

		protected virtual SmuIvPulseChannelSetupSequence CreateSequence(SmuIvPulseChannelSetup[] setups)
		{
			return new SmuIvPulseChannelSetupSequence(setups);
		}

		private static IQualifiedDouble ParseAsAuto(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (text.Trim() != SetupIntrinsic.AutoPeriod.ToString()) throw new ArgumentException("Not AUTO: " + text, "text");
			return SetupIntrinsic.AutoPeriod;
		}
	}
}
