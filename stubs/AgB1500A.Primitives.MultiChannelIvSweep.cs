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
		private readonly SmuIvPair<SmuSweepRangeSetup, SmuISweepRangeSetup, SmuVSweepRangeSetup> pair;

		public SmuIvSweepRangeSetup(ISetupContext context, SmuDescriptor smuDscr, SmuISweepRangeSetup iSweep,
			SmuVSweepRangeSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuSweepRangeSetup, SmuISweepRangeSetup, SmuVSweepRangeSetup>(iSweep, vSweep);
			SmuDscr = smuDscr;
		}

		protected SmuIvSweepRangeSetup(SmuIvSweepRangeSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuSweepRangeSetup, SmuISweepRangeSetup, SmuVSweepRangeSetup>(x.pair);
		}

		public enum SetupSwitch
		{
			Voltage,
			Current
		}

		public SmuDescriptor SmuDscr
		{
			get { return pair.V.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				pair.I.SmuDscr = pair.V.SmuDscr = value;
			}
		}

		public SmuSweepRangeSetup Sweep
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a range of this setup."); }
		}

		public SmuISweepRangeSetup ISweep
		{
			get { return pair.I; }
		}

		public SmuVSweepRangeSetup VSweep
		{
			get { return pair.V; }
		}

		public virtual SmuISweepRangeSetup ISweepIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuVSweepRangeSetup VSweepIO
		{
			get { return pair.V; }
			set { pair.V = value; }
		}

		public SetupSwitch Effective
		{
			get { return pair.VoltageInEffect ? SetupSwitch.Voltage : SetupSwitch.Current; }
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
	public class PrimaryMultiChannelIvSweepSetup : PrimarySweepSetupBase
	{
		private SmuIvSweepRangeSetupSequence sequence;
		private IDescriptor locus;
		private IDescriptor scale;
		private IQualifiedDouble step;

		public PrimaryMultiChannelIvSweepSetup(ISetupContext context, SmuIvSweepRangeSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
			locus = SweepOptions.SingleLocus;
			scale = SweepScale.Linear;
			step = new IntegralQualifiedDouble(11);
		}

		protected PrimaryMultiChannelIvSweepSetup(PrimaryMultiChannelIvSweepSetup x)
			: base(x)
		{
			sequence = (SmuIvSweepRangeSetupSequence)x.sequence.Clone();
			locus = x.locus;
			scale = x.scale;
			step = x.step;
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

		public IDescriptorSet PostOutputs
		{
			get { return IntrinsicPostSweepOutput.Set; }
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
	public class MultiChannelIvSweepSourceSetup : SweepSourceSetup<PrimaryMultiChannelIvSweepSetup, SecondaryIvSweepSetup>
	{
		public MultiChannelIvSweepSourceSetup(ISetupContext context, PrimaryMultiChannelIvSweepSetup primary,
			SecondaryIvSweepSetup secondary)
			: base(context, primary, secondary)
		{
		}

		protected MultiChannelIvSweepSourceSetup(MultiChannelIvSweepSourceSetup x)
			: base(x)
		{
		}

		public virtual PrimaryMultiChannelIvSweepSetup PrimaryIO
		{
			get { return Primary; }
			set { SetPrimary(value); }
		}

		public virtual SecondaryIvSweepSetup SecondaryIO
		{
			get { return Secondary; }
			set { SetSecondary(value); }
		}

		internal override int PrimaryCount
		{
			get { return Primary.SampleCount; }
		}

		internal override int SecondaryCount
		{
			get { return Secondary.Sweep.Enabled ? Secondary.Sweep.Count : 1; }
		}

		public override object Clone()
		{
			return new MultiChannelIvSweepSourceSetup(this);
		}
	}

	// The monitors of a multi channel I/V sweep, and the name of its time stamp.
	public class MultiChannelIvSweepMonitorSetup : TimeStampedMonitorSetup
	{
		public MultiChannelIvSweepMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected MultiChannelIvSweepMonitorSetup(MultiChannelIvSweepMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new MultiChannelIvSweepMonitorSetup(this);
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
		private readonly SmuIvPair<SmuPulseChannelSetup, SmuIPulseChannelSetup, SmuVPulseChannelSetup> pair;

		public SmuIvPulseChannelSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIPulseChannelSetup iPulse,
			SmuVPulseChannelSetup vPulse)
			: base(context)
		{
			if (smuDscr == null || iPulse == null || vPulse == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuPulseChannelSetup, SmuIPulseChannelSetup, SmuVPulseChannelSetup>(iPulse, vPulse);
			SmuDscr = smuDscr;
		}

		protected SmuIvPulseChannelSetup(SmuIvPulseChannelSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuPulseChannelSetup, SmuIPulseChannelSetup, SmuVPulseChannelSetup>(x.pair);
		}

		public SmuDescriptor SmuDscr
		{
			get { return pair.V.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				pair.I.SmuDscr = pair.V.SmuDscr = value;
			}
		}

		public ResourceDescriptor ResDscr
		{
			get { return SmuDscr; }
		}

		public SmuPulseChannelSetup Pulse
		{
			get { return pair.Effective; }
			set
			{
				pair.Choose(value, "Not a pulse of this setup.");
				value.Enabled = true;
			}
		}

		public SmuIPulseChannelSetup IPulse
		{
			get { return pair.I; }
		}

		public SmuVPulseChannelSetup VPulse
		{
			get { return pair.V; }
		}

		public virtual SmuIPulseChannelSetup IPulseIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuVPulseChannelSetup VPulseIO
		{
			get { return pair.V; }
			set { pair.V = value; }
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
	public class MultiChannelIvPulseSetup : MultiChannelSetup<SmuIvPulseChannelSetupSequence, SmuIvPulseChannelSetup>,
		IMultiChannelIvPulseSetup
	{
		private IQualifiedDouble period;
		private IQualifiedDouble measurementDelayTime;
		private IQualifiedDouble pulseAveragingCount;

		public MultiChannelIvPulseSetup(ISetupContext context, SmuIvPulseChannelSetupSequence sequence)
			: base(context, sequence)
		{
			period = Num.Q(0.01);
			measurementDelayTime = Num.Q(0.0);
			pulseAveragingCount = new IntegralQualifiedDouble(1);
		}

		protected MultiChannelIvPulseSetup(MultiChannelIvPulseSetup x)
			: base(x)
		{
			period = x.period;
			measurementDelayTime = x.measurementDelayTime;
			pulseAveragingCount = x.pulseAveragingCount;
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
			Period = SetupIntrinsic.ParseWord(text, SetupIntrinsic.AutoPeriod);
		}

		// Sets the measurement delay to AUTO when the text is that word; ArgumentException for any other text.
		protected void ParseAsAutoMeasurementDelayTime(string text)
		{
			MeasurementDelayTime = SetupIntrinsic.ParseWord(text, SetupIntrinsic.AutoPeriod);
		}

		protected override SmuIvPulseChannelSetupSequence CreateSequence(SmuIvPulseChannelSetup[] setups)
		{
			return new SmuIvPulseChannelSetupSequence(setups);
		}
	}
}
