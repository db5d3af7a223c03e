// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SMU
// sweep setups (primary VAR1, synchronous VAR1', secondary VAR2) and the I/V sweep source that holds them, with the bases the
// other sweeps share (a primary sweep's end, a sweep source). Plain data holders with the staircase arithmetic (step count from
// start, stop and step). Written from how the primitive tests plug-in calls it.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// The sweep scales: linear, or logarithmic with 10, 25 or 50 points a decade.
	public static class SweepScale
	{
		public static readonly IDescriptor Linear = new Descriptor("LINEAR");
		public static readonly IDescriptor Log10 = new Descriptor("LOG10");
		public static readonly IDescriptor Log25 = new Descriptor("LOG25");
		public static readonly IDescriptor Log50 = new Descriptor("LOG50");
		public static readonly IDescriptorSet Set = Options.Set(Linear, Log10, Log25, Log50);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}

		// Points a decade of a log scale, 0 for the linear scale.
		internal static int PointsPerDecade(IDescriptor scale)
		{
			if (scale == Log10) return 10;
			if (scale == Log25) return 25;
			if (scale == Log50) return 50;
			return 0;
		}
	}

	// The sweep's stop conditions.
	public static class SweepCondition
	{
		public static readonly IDescriptor None = new Descriptor("NONE");
		public static readonly IDescriptor Compliance = new Descriptor("COMPLIANCE");
		public static readonly IDescriptorSet StopConditions = Options.Set(None, Compliance);

		public static IDescriptor FindStopCondition(string name)
		{
			return Options.Find(name, StopConditions);
		}
	}

	// What the primary sweep source outputs after the sweep: the instrument's options (Intrinsics.PostSweepOutput), here
	// for the setups of this namespace; internal, so that the plug-in's files that import both namespaces see one.
	internal static class PostSweepOutput
	{
		public static readonly IDescriptor Start = Intrinsics.PostSweepOutput.Start;
		public static readonly IDescriptor Stop = Intrinsics.PostSweepOutput.Stop;
		public static readonly IDescriptorSet Set = Intrinsics.PostSweepOutput.Set;

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// Options of the sweeps that stand for the instrument's intrinsic settings.
	internal static class SweepOptions
	{
		public static readonly IDescriptor SingleLocus = Intrinsics.SweepMode.Single;
		public static readonly IDescriptor DoubleLocus = Intrinsics.SweepMode.Double;
	}

	// A sweep of a channel unit.
	public interface IChannelUnitSweepSetup
	{
		SmuDescriptor SmuDscr { get; }
	}

	// Power compliance and the associations a sweep shares with the bias and pulse setups of its unit.
	public abstract class SmuSweepSetupBase : SmuSourceSetupBase
	{
		private IQualifiedDouble powerCompliance;
		private SmuBiasSetup bias;

		protected SmuSweepSetupBase(ISetupContext context, SmuDescriptor smuDscr, double compliance)
			: base(context, smuDscr, compliance)
		{
			powerCompliance = SetupIntrinsic.PowerComplianceOff;
		}

		protected SmuSweepSetupBase(SmuSweepSetupBase x)
			: base(x)
		{
			powerCompliance = x.powerCompliance;
			bias = x.bias;
		}

		// The power compliance; the word OFF when there is none.
		public virtual IQualifiedDouble PowerCompliance
		{
			get { return powerCompliance; }
			set { powerCompliance = value; }
		}

		public virtual bool PowerCompliant
		{
			get { return !SetupIntrinsic.IsWord(PowerCompliance, SetupIntrinsic.PowerComplianceOff); }
		}

		// The bias setup of the same unit that follows this sweep, or null.
		public SmuBiasSetup AssociatedBias
		{
			get { return bias; }
		}

		// The pulse setup that pulses this sweep, or null.
		public SmuPulseSetup AssociatedPulse
		{
			get { return Pulse; }
		}

		public void Associate(SmuBiasSetup bias)
		{
			if (bias == null) throw new ArgumentNullException("bias");
			this.bias = bias;
			bias.Compliance = Compliance;
		}

		// Sets the power compliance OFF when the text is that word; ArgumentException for any other text.
		protected void ParseAsPowerCompliance(string text)
		{
			PowerCompliance = SetupIntrinsic.ParseWord(text, SetupIntrinsic.PowerComplianceOff);
		}
	}

	// Primary sweep (VAR1).

	public abstract class SmuPrimarySweepSetup : SmuSweepSetupBase, IChannelUnitSweepSetup
	{
		// The step widths of a linear series a sweep typically takes while its scale is unknown.
		protected static readonly IQualifiedDouble[] typicalLinearStepWidths = new IQualifiedDouble[] {
			new FullScaleQualifiedDouble(1e-3), new FullScaleQualifiedDouble(1e-2), new FullScaleQualifiedDouble(1e-1),
			new FullScaleQualifiedDouble(1.0) };

		private IDescriptor locus;
		private IDescriptor scale;
		private IQualifiedDouble start;
		private IQualifiedDouble stop;
		private IQualifiedDouble stepWidth;
		private bool primaryPulsed;
		private bool synchronousPulsed;

		protected SmuPrimarySweepSetup(ISetupContext context, SmuDescriptor smuDscr, double stop, double compliance)
			: base(context, smuDscr, compliance)
		{
			locus = SweepOptions.SingleLocus;
			scale = SweepScale.Linear;
			start = Num.Q(0.0);
			this.stop = Num.Q(stop);
			stepWidth = Num.Q(stop / 10.0);
		}

		protected SmuPrimarySweepSetup(SmuPrimarySweepSetup x)
			: base(x)
		{
			locus = x.locus;
			scale = x.scale;
			start = x.start;
			stop = x.stop;
			stepWidth = x.stepWidth;
			primaryPulsed = x.primaryPulsed;
			synchronousPulsed = x.synchronousPulsed;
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

		// The step of a linear sweep.
		public virtual IQualifiedDouble StepWidth
		{
			get { return stepWidth; }
			set { stepWidth = value; }
		}

		// The step widths the sweep can take: the linear step.
		public virtual IQualifiedDouble[] StepWidths
		{
			get { return new IQualifiedDouble[] { StepWidth }; }
		}

		// The number of steps from start to stop (one way).
		public virtual IQualifiedDouble StepCount
		{
			get
			{
				return new IntegralQualifiedDouble(
					SweepMath.Count(Num.V(Start), Num.V(Stop), Num.V(StepWidth), SweepScale.PointsPerDecade(Scale)));
			}
		}

		// The number of points the sweep measures: the steps, both ways for a double sweep.
		public int SampleCount
		{
			get
			{
				double count = Num.V(StepCount);
				if (double.IsNaN(count)) return 0;
				return Locus == SweepOptions.DoubleLocus ? 2 * (int)count : (int)count;
			}
		}

		public bool PrimaryPulsed
		{
			get { return primaryPulsed; }
			set { primaryPulsed = value; }
		}

		public bool SynchronousPulsed
		{
			get { return synchronousPulsed; }
			set { synchronousPulsed = value; }
		}

		public SmuSynchronousSweepSetup Synchronous
		{
			get { return SynchronousSetup; }
		}

		internal abstract SmuSynchronousSweepSetup SynchronousSetup { get; }

		public void ClearSynchronous()
		{
			SynchronousSetup.Enabled = false;
			synchronousPulsed = false;
		}

		// The step of the linear series from start to stop.
		protected IQualifiedDouble CalcStepWidthForLinearSeries()
		{
			return stepWidth;
		}

		protected void SetStepWidthForLinearSeries(IQualifiedDouble value)
		{
			stepWidth = value;
		}

		// Keeps the step width and brings the stop onto the steps from the start.
		protected void FixStepWidth(IQualifiedDouble value)
		{
			stepWidth = value;
			double width = Num.V(value);
			double first = Num.V(start);
			double last = Num.V(stop);
			if (width == 0.0 || double.IsNaN(width) || double.IsNaN(first) || double.IsNaN(last)) return;
			int count = SweepMath.Count(first, last, width, 0);
			stop = Num.Q(first + Math.Sign(last - first) * Math.Abs(width) * (count - 1));
		}
	}

	public class SmuPrimaryVSweepSetup : SmuPrimarySweepSetup
	{
		private SmuSynchronousVSweepSetup synchronous;

		public SmuPrimaryVSweepSetup(ISetupContext configuration, SmuDescriptor locus, SmuSynchronousVSweepSetup synchronous)
			: base(configuration, locus, 1.0, 0.1)
		{
			if (synchronous == null) throw new ArgumentNullException("synchronous");
			this.synchronous = synchronous;
		}

		protected SmuPrimaryVSweepSetup(SmuPrimaryVSweepSetup x)
			: base(x)
		{
			synchronous = (SmuSynchronousVSweepSetup)x.synchronous.Clone();
		}

		public virtual SmuSynchronousVSweepSetup SynchronousIO
		{
			get { return synchronous; }
			set { if (value == null) throw new ArgumentNullException("value"); synchronous = value; }
		}

		internal override SmuSynchronousSweepSetup SynchronousSetup
		{
			get { return synchronous; }
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuPrimaryVSweepSetup(this);
		}
	}

	public class SmuPrimaryISweepSetup : SmuPrimarySweepSetup
	{
		private SmuSynchronousISweepSetup synchronous;

		public SmuPrimaryISweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuSynchronousISweepSetup synchronous)
			: base(context, smuDscr, 0.001, 2.0)
		{
			if (synchronous == null) throw new ArgumentNullException("synchronous");
			this.synchronous = synchronous;
		}

		protected SmuPrimaryISweepSetup(SmuPrimaryISweepSetup x)
			: base(x)
		{
			synchronous = (SmuSynchronousISweepSetup)x.synchronous.Clone();
		}

		public virtual SmuSynchronousISweepSetup SynchronousIO
		{
			get { return synchronous; }
			set { if (value == null) throw new ArgumentNullException("value"); synchronous = value; }
		}

		internal override SmuSynchronousSweepSetup SynchronousSetup
		{
			get { return synchronous; }
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuPrimaryISweepSetup(this);
		}
	}

	// Synchronous sweep (VAR1'): offset + ratio x the primary sweep's output.

	public abstract class SmuSynchronousSweepSetup : SmuSweepSetupBase
	{
		private IQualifiedDouble offset;
		private IQualifiedDouble ratio;
		private bool enabled;

		protected SmuSynchronousSweepSetup(double compliance)
			: base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), compliance)
		{
			offset = Num.Q(0.0);
			ratio = Num.Q(1.0);
		}

		protected SmuSynchronousSweepSetup(SmuSynchronousSweepSetup x)
			: base(x)
		{
			offset = x.offset;
			ratio = x.ratio;
			enabled = x.enabled;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual IQualifiedDouble Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public virtual IQualifiedDouble Ratio
		{
			get { return ratio; }
			set { ratio = value; }
		}
	}

	public class SmuSynchronousVSweepSetup : SmuSynchronousSweepSetup
	{
		public SmuSynchronousVSweepSetup()
			: base(0.1)
		{
		}

		protected SmuSynchronousVSweepSetup(SmuSynchronousVSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuSynchronousVSweepSetup(this);
		}
	}

	public class SmuSynchronousISweepSetup : SmuSynchronousSweepSetup
	{
		public SmuSynchronousISweepSetup()
			: base(2.0)
		{
		}

		protected SmuSynchronousISweepSetup(SmuSynchronousISweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuSynchronousISweepSetup(this);
		}
	}

	// Secondary sweep (VAR2): start, step and number of steps.

	public abstract class SmuSecondarySweepSetup : SmuSweepSetupBase
	{
		private IQualifiedDouble start;
		private IQualifiedDouble stepWidth;
		private IQualifiedDouble stepCount;
		private bool enabled;
		private bool pulsed;
		private bool multiChannelPulsed;

		protected SmuSecondarySweepSetup(double stepWidth, double compliance)
			: base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), compliance)
		{
			start = Num.Q(0.0);
			this.stepWidth = Num.Q(stepWidth);
			stepCount = new IntegralQualifiedDouble(1);
		}

		protected SmuSecondarySweepSetup(SmuSecondarySweepSetup x)
			: base(x)
		{
			start = x.start;
			stepWidth = x.stepWidth;
			stepCount = x.stepCount;
			enabled = x.enabled;
			pulsed = x.pulsed;
			multiChannelPulsed = x.multiChannelPulsed;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Pulsed
		{
			get { return pulsed; }
			set { pulsed = value; }
		}

		public bool MultiChannelPulsed
		{
			get { return multiChannelPulsed; }
			set { multiChannelPulsed = value; }
		}

		public virtual IQualifiedDouble Start
		{
			get { return start; }
			set { start = value; }
		}

		// The last step: start + step x (count - 1).
		public virtual IQualifiedDouble Stop
		{
			get { return Num.Q(Num.V(start) + Num.V(stepWidth) * (Num.V(stepCount) - 1.0)); }
		}

		public virtual IQualifiedDouble StepWidth
		{
			get { return stepWidth; }
			set { stepWidth = value; }
		}

		public virtual IQualifiedDouble StepCount
		{
			get { return stepCount; }
			set { stepCount = value; }
		}

		// The number of steps as a number.
		public int Count
		{
			get
			{
				double count = Num.V(StepCount);
				return double.IsNaN(count) ? 0 : (int)Math.Round(count);
			}
		}

		public void SetStep(IQualifiedDouble stepWidth, IQualifiedDouble stepCount)
		{
			StepWidth = stepWidth;
			StepCount = stepCount;
		}
	}

	public class SmuSecondaryVSweepSetup : SmuSecondarySweepSetup
	{
		public SmuSecondaryVSweepSetup()
			: base(0.5, 0.1)
		{
		}

		protected SmuSecondaryVSweepSetup(SmuSecondaryVSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuSecondaryVSweepSetup(this);
		}
	}

	public class SmuSecondaryISweepSetup : SmuSecondarySweepSetup
	{
		public SmuSecondaryISweepSetup()
			: base(0.0005, 2.0)
		{
		}

		protected SmuSecondaryISweepSetup(SmuSecondaryISweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuSecondaryISweepSetup(this);
		}
	}

	// What a primary sweep does at its end: the condition it stops on, what its source outputs after it, and whether the
	// biases keep their output.
	public abstract class PrimarySweepSetupBase : Setup
	{
		private IDescriptor stopCondition;
		private IDescriptor postOutput;
		private IDescriptor biasRetention;

		protected PrimarySweepSetupBase(ISetupContext context)
			: base(context)
		{
			stopCondition = SweepCondition.None;
			postOutput = PostSweepOutput.Start;
			biasRetention = SmuOptions.Off;
		}

		protected PrimarySweepSetupBase(PrimarySweepSetupBase x)
			: base(x)
		{
			stopCondition = x.stopCondition;
			postOutput = x.postOutput;
			biasRetention = x.biasRetention;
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

		// Whether the biases keep their output after the sweep.
		public virtual IDescriptor BiasRetention
		{
			get { return biasRetention; }
			set { biasRetention = value; }
		}
	}

	// The primary sweep of an I/V sweep: a voltage or a current sweep.
	public class PrimaryIvSweepSetup : PrimarySweepSetupBase
	{
		private readonly SmuIvPair<SmuPrimarySweepSetup, SmuPrimaryISweepSetup, SmuPrimaryVSweepSetup> pair;

		public PrimaryIvSweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuPrimaryISweepSetup iSweep,
			SmuPrimaryVSweepSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuPrimarySweepSetup, SmuPrimaryISweepSetup, SmuPrimaryVSweepSetup>(iSweep, vSweep);
			iSweep.SmuDscr = vSweep.SmuDscr = smuDscr;
		}

		protected PrimaryIvSweepSetup(PrimaryIvSweepSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuPrimarySweepSetup, SmuPrimaryISweepSetup, SmuPrimaryVSweepSetup>(x.pair);
		}

		// Normal: the primary sweep forces voltage; otherwise current.
		public enum SetupSwitch
		{
			Normal,
			Reverse
		}

		public SmuPrimarySweepSetup Sweep
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a sweep of this setup."); }
		}

		public SmuPrimaryISweepSetup ISweep
		{
			get { return pair.I; }
		}

		public SmuPrimaryVSweepSetup VSweep
		{
			get { return pair.V; }
		}

		public virtual SmuPrimaryISweepSetup ISweepIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuPrimaryVSweepSetup VSweepIO
		{
			get { return pair.V; }
			set { pair.V = value; }
		}

		public SetupSwitch Effective
		{
			get { return pair.VoltageInEffect ? SetupSwitch.Normal : SetupSwitch.Reverse; }
		}

		public IDescriptorSet PostOutputs
		{
			get { return PostSweepOutput.Set; }
		}

		public override object Clone()
		{
			return new PrimaryIvSweepSetup(this);
		}
	}

	// The secondary sweep of an I/V sweep: none, a voltage or a current sweep.
	public class SecondaryIvSweepSetup : Setup
	{
		private readonly SmuIvPair<SmuSecondarySweepSetup, SmuSecondaryISweepSetup, SmuSecondaryVSweepSetup> pair;

		public SecondaryIvSweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuSecondaryISweepSetup iSweep,
			SmuSecondaryVSweepSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuSecondarySweepSetup, SmuSecondaryISweepSetup, SmuSecondaryVSweepSetup>(iSweep, vSweep);
			iSweep.SmuDscr = vSweep.SmuDscr = smuDscr;
		}

		protected SecondaryIvSweepSetup(SecondaryIvSweepSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuSecondarySweepSetup, SmuSecondaryISweepSetup, SmuSecondaryVSweepSetup>(x.pair);
		}

		// Normal: the secondary sweep forces voltage; otherwise current.
		public enum SetupSwitch
		{
			Normal,
			Reverse,
			Voltage = Normal,
			Current = Reverse
		}

		public SmuSecondarySweepSetup Sweep
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a sweep of this setup."); }
		}

		public SmuSecondaryISweepSetup ISweep
		{
			get { return pair.I; }
		}

		public SmuSecondaryVSweepSetup VSweep
		{
			get { return pair.V; }
		}

		public virtual SmuSecondaryISweepSetup ISweepIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuSecondaryVSweepSetup VSweepIO
		{
			get { return pair.V; }
			set { pair.V = value; }
		}

		public SetupSwitch Effective
		{
			get { return pair.VoltageInEffect ? SetupSwitch.Normal : SetupSwitch.Reverse; }
		}

		public void Disable()
		{
			pair.I.Enabled = false;
			pair.V.Enabled = false;
		}

		public override object Clone()
		{
			return new SecondaryIvSweepSetup(this);
		}
	}

	// The sources of a sweep measurement: the primary and the secondary sweep, and the name of the index datum.
	public abstract class SweepSourceSetup<TPrimary, TSecondary> : Setup where TPrimary : Setup where TSecondary : Setup
	{
		// The most points the instrument measures in one sweep measurement.
		public const int MaxMonitoringTotalCount = 100001;

		private TPrimary primary;
		private TSecondary secondary;
		private string indexName;

		protected SweepSourceSetup(ISetupContext context, TPrimary primary, TSecondary secondary)
			: base(context)
		{
			if (primary == null || secondary == null) throw new ArgumentNullException();
			this.primary = primary;
			this.secondary = secondary;
			indexName = string.Empty;
		}

		protected SweepSourceSetup(SweepSourceSetup<TPrimary, TSecondary> x)
			: base(x)
		{
			primary = (TPrimary)x.primary.Clone();
			secondary = (TSecondary)x.secondary.Clone();
			indexName = x.indexName;
		}

		public TPrimary Primary
		{
			get { return primary; }
		}

		public TSecondary Secondary
		{
			get { return secondary; }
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
			get { return (int)Math.Min((long)PrimaryCount * SecondaryCount, int.MaxValue); }
		}

		// The points of the primary sweep (both ways for a double sweep).
		internal abstract int PrimaryCount { get; }

		// The steps of the secondary sweep, 1 when it is off.
		internal abstract int SecondaryCount { get; }

		protected void AssertMonitoringTotalCountInRange()
		{
			if (MonitoringTotalCount > MaxMonitoringTotalCount)
				throw new InvalidOperationException(string.Format(
					"The sweep measures {0} points, more than {1}.", MonitoringTotalCount, MaxMonitoringTotalCount));
		}

		// Replaces the primary sweep (the setup file's).
		internal void SetPrimary(TPrimary value)
		{
			if (value == null) throw new ArgumentNullException("value");
			primary = value;
		}

		internal void SetSecondary(TSecondary value)
		{
			if (value == null) throw new ArgumentNullException("value");
			secondary = value;
		}
	}

	// The sources of an I/V sweep: the primary and the secondary sweep.
	public class IvSweepSourceSetup : SweepSourceSetup<PrimaryIvSweepSetup, SecondaryIvSweepSetup>
	{
		public IvSweepSourceSetup(ISetupContext context, PrimaryIvSweepSetup primary, SecondaryIvSweepSetup secondary)
			: base(context, primary, secondary)
		{
		}

		protected IvSweepSourceSetup(IvSweepSourceSetup x)
			: base(x)
		{
		}

		public virtual PrimaryIvSweepSetup PrimaryIO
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
			get { return Primary.Sweep.SampleCount; }
		}

		internal override int SecondaryCount
		{
			get { return Secondary.Sweep.Enabled ? Secondary.Sweep.Count : 1; }
		}

		public override object Clone()
		{
			return new IvSweepSourceSetup(this);
		}
	}

	internal static class SweepMath
	{
		// The number of points from start to stop: by the step of a linear sweep, or pointsPerDecade a decade.
		public static int Count(double start, double stop, double step, int pointsPerDecade)
		{
			if (double.IsNaN(start) || double.IsNaN(stop)) return 1;
			if (pointsPerDecade > 0)
			{
				if (start == 0.0 || stop == 0.0 || Math.Sign(start) != Math.Sign(stop)) return 1;
				return (int)Math.Round(Math.Abs(Math.Log10(stop / start)) * pointsPerDecade) + 1;
			}
			if (double.IsNaN(step) || step == 0.0) return 1;
			return (int)Math.Floor(Math.Abs(stop - start) / Math.Abs(step) + 1e-9) + 1;
		}
	}
}
