// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SMU's
// port, bias (constant source), monitor and pulse setups, the base a bias shares with the sweeps, and the current/voltage pair
// every I/V setup holds. Plain data holders: they keep what is set, and the measurement functions read them. Written from how
// the primitive tests plug-in calls it.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// Options of the SMU setups that stand for the instrument's intrinsic settings.
	internal static class SmuOptions
	{
		public static readonly IDescriptor Off = Switch.Off;
		public static readonly IDescriptor On = Switch.On;
		public static readonly IDescriptor AutoRanging = SmuRanging.Mode.Auto;
		public static readonly IDescriptorSet RangingModes = SmuRanging.Mode.Set;
		public static readonly IDescriptorSet VBoundaries = SmuRanging.VBoundary.Set;
		public static readonly IDescriptorSet IBoundaries = SmuRanging.IBoundary.Set;
		public static readonly IDescriptor NetRating = SmuRanging.IRating.Net;
		public static readonly IDescriptorSet IRatings = SmuRanging.IRating.Set;
		public static readonly IDescriptor HighSpeedAdc = AdcType.HighSpeed;
	}

	// Qualified doubles that stand for a word ("AUTO", "OFF") rather than a number.
	internal sealed class WordQualifiedDouble : QualifiedDouble
	{
		private readonly string word;

		public WordQualifiedDouble(string word)
			: base(double.NaN, new InvalidValidityQualifier())
		{
			this.word = word;
		}

		public override string ToString()
		{
			return word;
		}
	}

	public static class SetupIntrinsic
	{
		private static readonly IQualifiedDouble outputVoltageComparisonOff = new WordQualifiedDouble("OFF");
		internal static readonly IQualifiedDouble PowerComplianceOff = new WordQualifiedDouble("OFF");
		internal static readonly IQualifiedDouble AutoPeriod = new WordQualifiedDouble("AUTO");

		public static IQualifiedDouble CreateOutputVoltageComparisonOff()
		{
			return outputVoltageComparisonOff;
		}

		internal static bool IsWord(IQualifiedDouble value, IQualifiedDouble word)
		{
			return value != null && value.ToString() == word.ToString() && value is WordQualifiedDouble;
		}

		// The word when the text is that word; ArgumentException for any other text.
		internal static IQualifiedDouble ParseWord(string text, IQualifiedDouble word)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (text.Trim() != word.ToString()) throw new ArgumentException("Not " + word + ": " + text, "text");
			return word;
		}
	}

	// The current and the voltage setup of an SMU's source (bias, pulse, sweep or sweep range) and the one in effect: what
	// the I/V setups of this namespace hold. Setting I or V replaces that setup, and keeps it in effect if it was.
	internal sealed class SmuIvPair<T, TI, TV> where T : Setup where TI : T where TV : T
	{
		private TI i;
		private TV v;
		private T effective;

		public SmuIvPair(TI i, TV v)
		{
			this.i = i;
			this.v = v;
			effective = v;
		}

		// Clones of x's setups, the same one in effect.
		public SmuIvPair(SmuIvPair<T, TI, TV> x)
		{
			i = (TI)x.i.Clone();
			v = (TV)x.v.Clone();
			effective = x.effective == x.i ? (T)i : v;
		}

		public TI I
		{
			get { return i; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (effective == i) effective = value;
				i = value;
			}
		}

		public TV V
		{
			get { return v; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (effective == v) effective = value;
				v = value;
			}
		}

		public T Effective
		{
			get { return effective; }
		}

		public bool VoltageInEffect
		{
			get { return effective == v; }
		}

		// Puts value, one of the two setups, in effect; ArgumentException with the message for any other.
		public void Choose(T value, string message)
		{
			if (value != i && value != v) throw new ArgumentException(message, "value");
			effective = value;
		}
	}

	// Port.

	public class SmuPortSetup : ChannelUnitPortSetup
	{
		private SmuDescriptor smuDscr;
		private IDescriptor seriesResistor;
		private IDescriptor filter;
		private IQualifiedDouble outputVoltageComparison;
		private bool pulsed;

		public SmuPortSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context)
		{
			if (smuDscr == null) throw new ArgumentNullException("smuDscr");
			this.smuDscr = smuDscr;
			seriesResistor = Resistor.None;
			filter = SmuOptions.Off;
			outputVoltageComparison = SetupIntrinsic.CreateOutputVoltageComparisonOff();
		}

		protected SmuPortSetup(SmuPortSetup x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			seriesResistor = x.seriesResistor;
			filter = x.filter;
			outputVoltageComparison = x.outputVoltageComparison;
			pulsed = x.pulsed;
		}

		// Whether the SMU outputs pulses.
		public bool Pulsed
		{
			get { return pulsed; }
			set { pulsed = value; }
		}

		public virtual SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				smuDscr = value;
			}
		}

		public override ResourceDescriptor ResDscr
		{
			get { return SmuDscr; }
			set { SmuDscr = (SmuDescriptor)value; }
		}

		public IDescriptor SeriesResistor
		{
			get { return seriesResistor; }
			set { seriesResistor = value; }
		}

		public IDescriptor Filter
		{
			get { return filter; }
			set { filter = value; }
		}

		public virtual IQualifiedDouble OutputVoltageComparison
		{
			get { return outputVoltageComparison; }
			set { outputVoltageComparison = value; }
		}

		public override object Clone()
		{
			return new SmuPortSetup(this);
		}

		// The series resistor options.
		public static class Resistor
		{
			public static readonly IDescriptor None = new Descriptor("NONE");
			public static readonly IDescriptor R1M = new Descriptor("1MOHM");
			public static readonly IDescriptorSet Set = Options.Set(None, R1M);

			public static IDescriptor FindInSet(string name)
			{
				return Options.Find(name, Set);
			}
		}
	}

	// Source: what a bias and a sweep of an SMU share, the unit, the compliance and the pulse setup that pulses them.

	public abstract class SmuSourceSetupBase : Setup
	{
		private SmuDescriptor smuDscr;
		private IQualifiedDouble compliance;
		private SmuPulseSetup pulse;

		protected SmuSourceSetupBase(ISetupContext context, SmuDescriptor smuDscr, double compliance)
			: base(context)
		{
			if (smuDscr == null) throw new ArgumentNullException("smuDscr");
			this.smuDscr = smuDscr;
			this.compliance = Num.Q(compliance);
		}

		protected SmuSourceSetupBase(SmuSourceSetupBase x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			compliance = x.compliance;
			pulse = x.pulse;
		}

		public SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set { smuDscr = value; }
		}

		public virtual IQualifiedDouble Compliance
		{
			get { return compliance; }
			set { compliance = value; }
		}

		// The name of the forced datum.
		public abstract string DatumName { get; }

		// The pulse setup that pulses this source, or null.
		internal SmuPulseSetup Pulse
		{
			get { return pulse; }
		}

		public void Associate(SmuPulseSetup pulse)
		{
			if (pulse == null) throw new ArgumentNullException("pulse");
			this.pulse = pulse;
			pulse.SmuDscr = smuDscr;
			pulse.Enabled = true;
		}
	}

	// Bias: a constant source.

	public abstract class SmuBiasSetup : SmuSourceSetupBase
	{
		private IQualifiedDouble @base;
		private IQualifiedDouble source;
		private bool sampling;
		private bool inCommonMode;
		private bool pulsed;
		private bool multiChannelPulsed;

		protected SmuBiasSetup(double compliance)
			: base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), compliance)
		{
			@base = Num.Q(0.0);
			source = Num.Q(0.0);
		}

		protected SmuBiasSetup(SmuBiasSetup x)
			: base(x)
		{
			@base = x.@base;
			source = x.source;
			sampling = x.sampling;
			inCommonMode = x.inCommonMode;
			pulsed = x.pulsed;
			multiChannelPulsed = x.multiChannelPulsed;
		}

		// The base value the source returns to between samples (sampling measurements).
		public virtual IQualifiedDouble Base
		{
			get { return @base; }
			set { @base = value; }
		}

		public virtual IQualifiedDouble Source
		{
			get { return source; }
			set { source = value; }
		}

		public bool Sampling
		{
			get { return sampling; }
			set { sampling = value; }
		}

		public bool InCommonMode
		{
			get { return inCommonMode; }
			internal set { inCommonMode = value; }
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

		// The pulse setup the pulsed bias takes its pulse from.
		public SmuPulseSetup PulseSetup
		{
			get { return Pulse; }
		}

		// V or I, pulsed or not.
		public abstract IDescriptor SourceMode { get; }
	}

	public class SmuVBiasSetup : SmuBiasSetup
	{
		public SmuVBiasSetup()
			: base(0.1)
		{
		}

		protected SmuVBiasSetup(SmuVBiasSetup x)
			: base(x)
		{
		}

		public override IDescriptor SourceMode
		{
			get { return Pulsed || MultiChannelPulsed ? SmuOutputModeDescriptor.VPulse : SmuOutputModeDescriptor.V; }
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuVBiasSetup(this);
		}
	}

	public class SmuIBiasSetup : SmuBiasSetup
	{
		public SmuIBiasSetup()
			: base(2.0)
		{
		}

		protected SmuIBiasSetup(SmuIBiasSetup x)
			: base(x)
		{
		}

		public override IDescriptor SourceMode
		{
			get { return Pulsed || MultiChannelPulsed ? SmuOutputModeDescriptor.IPulse : SmuOutputModeDescriptor.I; }
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuIBiasSetup(this);
		}
	}

	// The bias of an SMU: a voltage or a current source, or the common.
	public class SmuIvBiasSetup : ChannelUnitBiasSetup
	{
		private readonly SmuIvPair<SmuBiasSetup, SmuIBiasSetup, SmuVBiasSetup> pair;
		private bool dependent;

		public SmuIvBiasSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIBiasSetup iBias, SmuVBiasSetup vBias)
			: base(context)
		{
			if (smuDscr == null) throw new ArgumentNullException("smuDscr");
			if (iBias == null) throw new ArgumentNullException("iBias");
			if (vBias == null) throw new ArgumentNullException("vBias");
			pair = new SmuIvPair<SmuBiasSetup, SmuIBiasSetup, SmuVBiasSetup>(iBias, vBias);
			SmuDscr = smuDscr;
		}

		protected SmuIvBiasSetup(SmuIvBiasSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuBiasSetup, SmuIBiasSetup, SmuVBiasSetup>(x.pair);
			dependent = x.dependent;
		}

		// Normal: the SMU forces voltage; otherwise current.
		public enum SetupSwitch
		{
			Normal,
			Reverse,
			Voltage = Normal,
			Current = Reverse
		}

		public SmuDescriptor SmuDscr
		{
			get { return pair.V.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				pair.I.SmuDscr = value;
				pair.V.SmuDscr = value;
			}
		}

		public override ResourceDescriptor ResDscr
		{
			get { return SmuDscr; }
			set { SmuDscr = (SmuDescriptor)value; }
		}

		// The effective source: IBias or VBias.
		public SmuBiasSetup Bias
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a source of this bias."); }
		}

		public SmuIBiasSetup IBias
		{
			get { return pair.I; }
		}

		public SmuVBiasSetup VBias
		{
			get { return pair.V; }
		}

		public virtual SmuIBiasSetup IBiasIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuVBiasSetup VBiasIO
		{
			get { return pair.V; }
			set { pair.V = value; }
		}

		public bool InCommonMode
		{
			get { return pair.V.InCommonMode; }
			set
			{
				pair.I.InCommonMode = value;
				pair.V.InCommonMode = value;
			}
		}

		// Whether the bias follows a sweep of the same unit rather than being a source of its own.
		public bool Dependent
		{
			get { return dependent; }
			set { dependent = value; }
		}

		public SetupSwitch Effective
		{
			get { return pair.VoltageInEffect ? SetupSwitch.Normal : SetupSwitch.Reverse; }
		}

		public void ClearPulsed()
		{
			pair.I.Pulsed = pair.I.MultiChannelPulsed = false;
			pair.V.Pulsed = pair.V.MultiChannelPulsed = false;
		}

		public override object Clone()
		{
			return new SmuIvBiasSetup(this);
		}
	}

	// Monitor: what an SMU measures.

	public abstract class SmuMonitorSetup : Setup
	{
		private SmuDescriptor smuDscr;
		private IDescriptor measurement;
		private IDescriptor rangingMode;
		private IDescriptor rangeBoundary;
		private IDescriptor adcType;

		protected SmuMonitorSetup(IDescriptor rangeBoundary)
		{
			smuDscr = SmuDescriptor.CreateVirtual();
			measurement = MeasurementTypes.On;
			rangingMode = SmuOptions.AutoRanging;
			this.rangeBoundary = rangeBoundary;
			adcType = SmuOptions.HighSpeedAdc;
		}

		protected SmuMonitorSetup(SmuMonitorSetup x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			measurement = x.measurement;
			rangingMode = x.rangingMode;
			rangeBoundary = x.rangeBoundary;
			adcType = x.adcType;
		}

		public SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set { smuDscr = value; }
		}

		// Whether the monitored datum is measured.
		public IDescriptor Measurement
		{
			get { return measurement; }
			set { measurement = value; }
		}

		public virtual IDescriptor RangingMode
		{
			get { return rangingMode; }
			set { rangingMode = value; }
		}

		public virtual IDescriptor RangeBoundary
		{
			get { return rangeBoundary; }
			set { rangeBoundary = value; }
		}

		public IDescriptorSet RangingModes
		{
			get { return SmuOptions.RangingModes; }
		}

		public abstract IDescriptorSet RangeBoundaries { get; }

		public IDescriptor AdcType
		{
			get { return adcType; }
			set { adcType = value; }
		}

		// The name of the measured datum.
		public abstract string DatumName { get; }

		public static class MeasurementTypes
		{
			public static readonly IDescriptor On = new Descriptor("ON");
			public static readonly IDescriptor Off = new Descriptor("OFF");
			public static readonly IDescriptorSet Set = Options.Set(On, Off);

			// The measurement type named name; ArgumentException for any other text.
			public static IDescriptor Decode(string name)
			{
				IDescriptor type = Options.Find(name, Set);
				if (type == null) throw new ArgumentException("Not a measurement type: " + name, "name");
				return type;
			}
		}
	}

	public class SmuVMonitorSetup : SmuMonitorSetup
	{
		public SmuVMonitorSetup()
			: base(SmuOptions.VBoundaries[0])
		{
		}

		protected SmuVMonitorSetup(SmuVMonitorSetup x)
			: base(x)
		{
		}

		public override IDescriptorSet RangeBoundaries
		{
			get { return SmuOptions.VBoundaries; }
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuVMonitorSetup(this);
		}
	}

	public class SmuVPulseMonitorSetup : SmuVMonitorSetup
	{
		public SmuVPulseMonitorSetup()
		{
		}

		protected SmuVPulseMonitorSetup(SmuVPulseMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuVPulseMonitorSetup(this);
		}
	}

	public class SmuIMonitorSetup : SmuMonitorSetup
	{
		private IDescriptor rangeRating;
		private IQualifiedDouble rangeRatingCoeff;

		public SmuIMonitorSetup()
			: base(SmuOptions.IBoundaries[0])
		{
			rangeRating = SmuOptions.NetRating;
			rangeRatingCoeff = new IntegralQualifiedDouble(50);
		}

		protected SmuIMonitorSetup(SmuIMonitorSetup x)
			: base(x)
		{
			rangeRating = x.rangeRating;
			rangeRatingCoeff = x.rangeRatingCoeff;
		}

		public override IDescriptorSet RangeBoundaries
		{
			get { return SmuOptions.IBoundaries; }
		}

		public virtual IDescriptor RangeRating
		{
			get { return rangeRating; }
			set { rangeRating = value; }
		}

		public IDescriptorSet RangeRatings
		{
			get { return SmuOptions.IRatings; }
		}

		public virtual IQualifiedDouble RangeRatingCoeff
		{
			get { return rangeRatingCoeff; }
			set { rangeRatingCoeff = value; }
		}

		public int RangeRatingCoeffValue
		{
			get { return (int)Math.Round(Num.V(RangeRatingCoeff)); }
			set { RangeRatingCoeff = new IntegralQualifiedDouble(value); }
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuIMonitorSetup(this);
		}
	}

	public class SmuIPulseMonitorSetup : SmuIMonitorSetup
	{
		public SmuIPulseMonitorSetup()
		{
		}

		protected SmuIPulseMonitorSetup(SmuIPulseMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuIPulseMonitorSetup(this);
		}
	}

	// The monitor of an SMU: current or voltage, staircase or pulsed.
	public class SmuIvMonitorSetup : ChannelUnitMonitorSetup
	{
		private SmuIMonitorSetup iMonitor;
		private SmuVMonitorSetup vMonitor;
		private SmuIPulseMonitorSetup iPulseMonitor;
		private SmuVPulseMonitorSetup vPulseMonitor;
		private bool measuresCurrent;
		private bool pulsed;

		public SmuIvMonitorSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIMonitorSetup iMonitor,
			SmuVMonitorSetup vMonitor, SmuIPulseMonitorSetup iPulseMonitor, SmuVPulseMonitorSetup vPulseMonitor)
			: base(context)
		{
			if (smuDscr == null || iMonitor == null || vMonitor == null || iPulseMonitor == null || vPulseMonitor == null)
				throw new ArgumentNullException();
			this.iMonitor = iMonitor;
			this.vMonitor = vMonitor;
			this.iPulseMonitor = iPulseMonitor;
			this.vPulseMonitor = vPulseMonitor;
			measuresCurrent = true;
			SmuDscr = smuDscr;
		}

		protected SmuIvMonitorSetup(SmuIvMonitorSetup x)
			: base(x)
		{
			iMonitor = (SmuIMonitorSetup)x.iMonitor.Clone();
			vMonitor = (SmuVMonitorSetup)x.vMonitor.Clone();
			iPulseMonitor = (SmuIPulseMonitorSetup)x.iPulseMonitor.Clone();
			vPulseMonitor = (SmuVPulseMonitorSetup)x.vPulseMonitor.Clone();
			measuresCurrent = x.measuresCurrent;
			pulsed = x.pulsed;
		}

		public SmuDescriptor SmuDscr
		{
			get { return iMonitor.SmuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				iMonitor.SmuDscr = vMonitor.SmuDscr = iPulseMonitor.SmuDscr = vPulseMonitor.SmuDscr = value;
			}
		}

		public override ResourceDescriptor ResDscr
		{
			get { return SmuDscr; }
			set { SmuDscr = (SmuDescriptor)value; }
		}

		// The effective monitor: current or voltage, pulsed when the measurement is.
		public SmuMonitorSetup Monitor
		{
			get
			{
				if (measuresCurrent) return pulsed ? (SmuMonitorSetup)iPulseMonitor : iMonitor;
				return pulsed ? (SmuMonitorSetup)vPulseMonitor : vMonitor;
			}
			set
			{
				if (value == iMonitor || value == iPulseMonitor) measuresCurrent = true;
				else if (value == vMonitor || value == vPulseMonitor) measuresCurrent = false;
				else throw new ArgumentException("Not a monitor of this setup.", "value");
			}
		}

		public bool Pulsed
		{
			get { return pulsed; }
			set { pulsed = value; }
		}

		public SmuIMonitorSetup IMonitor
		{
			get { return iMonitor; }
		}

		public SmuVMonitorSetup VMonitor
		{
			get { return vMonitor; }
		}

		public SmuIPulseMonitorSetup IPulseMonitor
		{
			get { return iPulseMonitor; }
		}

		public SmuVPulseMonitorSetup VPulseMonitor
		{
			get { return vPulseMonitor; }
		}

		public virtual SmuIMonitorSetup IMonitorIO
		{
			get { return iMonitor; }
			set { if (value == null) throw new ArgumentNullException("value"); iMonitor = value; }
		}

		public virtual SmuVMonitorSetup VMonitorIO
		{
			get { return vMonitor; }
			set { if (value == null) throw new ArgumentNullException("value"); vMonitor = value; }
		}

		public virtual SmuIPulseMonitorSetup IPulseMonitorIO
		{
			get { return iPulseMonitor; }
			set { if (value == null) throw new ArgumentNullException("value"); iPulseMonitor = value; }
		}

		public virtual SmuVPulseMonitorSetup VPulseMonitorIO
		{
			get { return vPulseMonitor; }
			set { if (value == null) throw new ArgumentNullException("value"); vPulseMonitor = value; }
		}

		// The current monitor of the pair in effect (pulsed or not).
		protected SmuIMonitorSetup GetIMonitorOfEffectivePair()
		{
			return pulsed ? iPulseMonitor : iMonitor;
		}

		protected SmuVMonitorSetup GetVMonitorOfEffectivePair()
		{
			return pulsed ? vPulseMonitor : vMonitor;
		}

		public override object Clone()
		{
			return new SmuIvMonitorSetup(this);
		}
	}

	// Pulse: the pulsed source of an SMU.

	public abstract class SmuPulseSetup : Setup
	{
		private SmuDescriptor smuDscr;
		private IQualifiedDouble period;
		private IQualifiedDouble duration;
		private IQualifiedDouble pulseBase;
		private bool enabled;

		protected SmuPulseSetup()
		{
			smuDscr = SmuDescriptor.CreateVirtual();
			period = Num.Q(0.01);
			duration = Num.Q(0.001);
			pulseBase = Num.Q(0.0);
		}

		protected SmuPulseSetup(SmuPulseSetup x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			period = x.period;
			duration = x.duration;
			pulseBase = x.pulseBase;
			enabled = x.enabled;
		}

		public SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set { smuDscr = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		// The pulse period; the word AUTO lets the instrument choose it.
		public virtual IQualifiedDouble Period
		{
			get { return period; }
			set { period = value; }
		}

		public virtual IQualifiedDouble Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public virtual IQualifiedDouble PulseBase
		{
			get { return pulseBase; }
			set { pulseBase = value; }
		}

		public bool AutoPeriod
		{
			get { return SetupIntrinsic.IsWord(period, SetupIntrinsic.AutoPeriod); }
		}

		// Sets the period to AUTO when the text is that word; ArgumentException for any other text.
		protected void ParseAsAutoPeriod(string text)
		{
			Period = SetupIntrinsic.ParseWord(text, SetupIntrinsic.AutoPeriod);
		}
	}

	public class SmuVPulseSetup : SmuPulseSetup
	{
		public SmuVPulseSetup()
		{
		}

		protected SmuVPulseSetup(SmuVPulseSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuVPulseSetup(this);
		}
	}

	public class SmuIPulseSetup : SmuPulseSetup
	{
		public SmuIPulseSetup()
		{
		}

		protected SmuIPulseSetup(SmuIPulseSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SmuIPulseSetup(this);
		}
	}

	// The pulse of the measurement: a current or a voltage pulse, or none.
	public class SmuIvPulseSetup : Setup
	{
		private readonly SmuIvPair<SmuPulseSetup, SmuIPulseSetup, SmuVPulseSetup> pair;

		public SmuIvPulseSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIPulseSetup iPulse, SmuVPulseSetup vPulse)
			: base(context)
		{
			if (smuDscr == null || iPulse == null || vPulse == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuPulseSetup, SmuIPulseSetup, SmuVPulseSetup>(iPulse, vPulse);
			iPulse.SmuDscr = vPulse.SmuDscr = smuDscr;
		}

		protected SmuIvPulseSetup(SmuIvPulseSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuPulseSetup, SmuIPulseSetup, SmuVPulseSetup>(x.pair);
		}

		public SmuPulseSetup Pulse
		{
			get { return pair.Effective; }
			set
			{
				pair.Choose(value, "Not a pulse of this setup.");
				value.Enabled = true;
			}
		}

		public SmuIPulseSetup IPulse
		{
			get { return pair.I; }
		}

		public SmuVPulseSetup VPulse
		{
			get { return pair.V; }
		}

		public virtual SmuIPulseSetup IPulseIO
		{
			get { return pair.I; }
			set { pair.I = value; }
		}

		public virtual SmuVPulseSetup VPulseIO
		{
			get { return pair.V; }
			set { pair.V = value; }
		}

		public void Disable()
		{
			pair.I.Enabled = false;
			pair.V.Enabled = false;
		}

		public override object Clone()
		{
			return new SmuIvPulseSetup(this);
		}
	}
}
