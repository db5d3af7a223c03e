// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the CMU's
// port, bias and capacitance monitor setups, and the measurement-wide setups (timing, wait time, selector relays).
// Plain data holders; a setup whose fields are all plain values clones by Setup.Clone (a copy of its fields), its copy
// constructor serves the plug-in's scripts. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// CMU.

	public class CmuPortSetup : ChannelUnitPortSetup
	{
		private CmuDescriptor cmuDscr;

		public CmuPortSetup(ISetupContext context, CmuDescriptor cmuDscr)
			: base(context)
		{
			this.cmuDscr = Required.NotNull(cmuDscr, "cmuDscr");
		}

		protected CmuPortSetup(CmuPortSetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
		}

		public virtual CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		public override ResourceDescriptor ResDscr
		{
			get { return CmuDscr; }
			set { CmuDscr = (CmuDescriptor)value; }
		}
	}

	public class CmuVBiasSetup : ChannelUnitBiasSetup
	{
		private CmuDescriptor cmuDscr;
		private IQualifiedDouble source;
		private bool dependent;

		public CmuVBiasSetup(ISetupContext context, CmuDescriptor cmuDscr)
			: base(context)
		{
			this.cmuDscr = Required.NotNull(cmuDscr, "cmuDscr");
			source = Num.Q(0.0);
		}

		protected CmuVBiasSetup(CmuVBiasSetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
			source = x.source;
			dependent = x.dependent;
		}

		public CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		public override ResourceDescriptor ResDscr
		{
			get { return CmuDscr; }
			set { CmuDscr = (CmuDescriptor)value; }
		}

		// The DC bias, volts.
		public virtual IQualifiedDouble Source
		{
			get { return source; }
			set { source = value; }
		}

		// Whether the bias follows a sweep rather than being a source of its own.
		public bool Dependent
		{
			get { return dependent; }
			set { dependent = value; }
		}
	}

	// The impedance parameters the CMU measures, and the datum name of each kind of quantity (C, L, G, R, Q, D, Y, Z, Th, B, X).
	public class CmuImpedanceModeSetting
	{
		public static readonly IDescriptor CpG = new Descriptor("CP-G");

		private IDescriptor mode;
		private readonly Dictionary<string, string> names;

		public CmuImpedanceModeSetting()
		{
			mode = CpG;
			names = new Dictionary<string, string>();
			names["C"] = "Cp";
			names["L"] = "Lp";
			names["G"] = "G";
			names["R"] = "Rp";
			names["Q"] = "Q";
			names["D"] = "D";
			names["Y"] = "Y";
			names["Z"] = "Z";
			names["Th"] = "Th";
			names["B"] = "B";
			names["X"] = "X";
		}

		public IDescriptor Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public string CName
		{
			get { return NameOf("C"); }
			set { SetName("C", value); }
		}

		public string LName
		{
			get { return NameOf("L"); }
			set { SetName("L", value); }
		}

		public string GName
		{
			get { return NameOf("G"); }
			set { SetName("G", value); }
		}

		public string RName
		{
			get { return NameOf("R"); }
			set { SetName("R", value); }
		}

		public string QName
		{
			get { return NameOf("Q"); }
			set { SetName("Q", value); }
		}

		public string DName
		{
			get { return NameOf("D"); }
			set { SetName("D", value); }
		}

		public string YName
		{
			get { return NameOf("Y"); }
			set { SetName("Y", value); }
		}

		public string ZName
		{
			get { return NameOf("Z"); }
			set { SetName("Z", value); }
		}

		public string ThName
		{
			get { return NameOf("Th"); }
			set { SetName("Th", value); }
		}

		public string BName
		{
			get { return NameOf("B"); }
			set { SetName("B", value); }
		}

		public string XName
		{
			get { return NameOf("X"); }
			set { SetName("X", value); }
		}

		public CmuImpedanceModeSetting Clone()
		{
			CmuImpedanceModeSetting clone = new CmuImpedanceModeSetting();
			clone.mode = mode;
			foreach (KeyValuePair<string, string> name in names) clone.names[name.Key] = name.Value;
			return clone;
		}

		internal string NameOf(string kind)
		{
			return names[kind];
		}

		internal void SetName(string kind, string name)
		{
			names[kind] = Required.NotNull(name, "name");
		}
	}

	// Conversions of the CMU's measured data.
	public static class CmuCmDataConverter
	{
		// The measurement frequency, hertz.
		public delegate double GetFrequency();
	}

	public class CmuCMonitorSetup : ChannelUnitMonitorSetup
	{
		private static readonly IDescriptor autoRanging = Intrinsics.CmuRanging.Mode.Auto;
		private static readonly IDescriptorSet rangingModes = Intrinsics.CmuRanging.Mode.Set;

		private CmuDescriptor cmuDscr;
		private CmuImpedanceModeSetting setting;
		private CmuCmDataConverter.GetFrequency getFrequency;
		private IDescriptor rangingMode;
		private IQualifiedDouble rangeBoundary;
		private string acMonitorName;
		private string dcMonitorName;

		public CmuCMonitorSetup(ISetupContext context, CmuDescriptor cmuDscr, CmuImpedanceModeSetting setting,
			CmuCmDataConverter.GetFrequency getFrequency)
			: base(context)
		{
			if (cmuDscr == null || setting == null || getFrequency == null) throw new ArgumentNullException();
			this.cmuDscr = cmuDscr;
			this.setting = setting;
			this.getFrequency = getFrequency;
			rangingMode = autoRanging;
			rangeBoundary = new IntegralQualifiedDouble(50);
			acMonitorName = string.Empty;
			dcMonitorName = string.Empty;
		}

		protected CmuCMonitorSetup(CmuCMonitorSetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
			setting = x.setting;
			getFrequency = x.getFrequency;
			rangingMode = x.rangingMode;
			rangeBoundary = x.rangeBoundary;
			acMonitorName = x.acMonitorName;
			dcMonitorName = x.dcMonitorName;
		}

		public CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		public override ResourceDescriptor ResDscr
		{
			get { return CmuDscr; }
			set { CmuDscr = (CmuDescriptor)value; }
		}

		public CmuImpedanceModeSetting Setting
		{
			get { return setting; }
		}

		// The measurement frequency in effect.
		public double Frequency
		{
			get { return getFrequency(); }
		}

		public virtual IDescriptor RangingMode
		{
			get { return rangingMode; }
			set { rangingMode = value; }
		}

		public IDescriptorSet RangingModes
		{
			get { return rangingModes; }
		}

		// The impedance range, ohms.
		public virtual IQualifiedDouble RangeBoundary
		{
			get { return rangeBoundary; }
			set { rangeBoundary = value; }
		}

		public int RangeBoundaryValue
		{
			get { return (int)Math.Round(Num.V(RangeBoundary)); }
			set { RangeBoundary = new IntegralQualifiedDouble(value); }
		}

		// The names of the AC level and the DC bias the CMU measures beside the impedance; empty for none.
		public string AcMonitorName
		{
			get { return acMonitorName; }
			set { acMonitorName = value; }
		}

		public string DcMonitorName
		{
			get { return dcMonitorName; }
			set { dcMonitorName = value; }
		}
	}

	// Measurement-wide setups.

	// Hold time before the first step and delay time before each measurement, seconds: the timing of the I/V and C-V sweeps.
	public abstract class SweepTimingSetup : Setup
	{
		private IQualifiedDouble holdTime;
		private IQualifiedDouble delayTime;

		protected SweepTimingSetup(ISetupContext context)
			: base(context)
		{
			holdTime = Num.Q(0.0);
			delayTime = Num.Q(0.0);
		}

		protected SweepTimingSetup(SweepTimingSetup x)
			: base(x)
		{
			holdTime = x.holdTime;
			delayTime = x.delayTime;
		}

		public virtual IQualifiedDouble HoldTime
		{
			get { return holdTime; }
			set { holdTime = value; }
		}

		public virtual IQualifiedDouble DelayTime
		{
			get { return delayTime; }
			set { delayTime = value; }
		}
	}

	// The hold and delay times of an I/V sweep.
	public class IvSweepTimingSetup : SweepTimingSetup
	{
		public IvSweepTimingSetup(ISetupContext context)
			: base(context)
		{
		}

		protected IvSweepTimingSetup(IvSweepTimingSetup x)
			: base(x)
		{
		}
	}

	// The wait times the instrument inserts: coefficient x its initial wait + offset, for sources and monitors.
	public class WaitTimeSetup : Setup
	{
		private IQualifiedDouble sourceCoeff;
		private IQualifiedDouble sourceOffset;
		private IDescriptor sourceStat;
		private IQualifiedDouble monitorCoeff;
		private IQualifiedDouble monitorOffset;
		private IDescriptor monitorStat;

		public WaitTimeSetup(ISetupContext context)
			: base(context)
		{
			sourceCoeff = Num.Q(1.0);
			sourceOffset = Num.Q(0.0);
			sourceStat = SmuOptions.On;
			monitorCoeff = Num.Q(1.0);
			monitorOffset = Num.Q(0.0);
			monitorStat = SmuOptions.On;
		}

		protected WaitTimeSetup(WaitTimeSetup x)
			: base(x)
		{
			sourceCoeff = x.sourceCoeff;
			sourceOffset = x.sourceOffset;
			sourceStat = x.sourceStat;
			monitorCoeff = x.monitorCoeff;
			monitorOffset = x.monitorOffset;
			monitorStat = x.monitorStat;
		}

		public virtual IQualifiedDouble SourceCoeff
		{
			get { return sourceCoeff; }
			set { sourceCoeff = value; }
		}

		public virtual IQualifiedDouble SourceOffset
		{
			get { return sourceOffset; }
			set { sourceOffset = value; }
		}

		public virtual IDescriptor SourceStat
		{
			get { return sourceStat; }
			set { sourceStat = value; }
		}

		public virtual IQualifiedDouble MonitorCoeff
		{
			get { return monitorCoeff; }
			set { monitorCoeff = value; }
		}

		public virtual IQualifiedDouble MonitorOffset
		{
			get { return monitorOffset; }
			set { monitorOffset = value; }
		}

		public virtual IDescriptor MonitorStat
		{
			get { return monitorStat; }
			set { monitorStat = value; }
		}
	}

	// The states of the selector's semiconductor relays.
	public static class SemiconductorRelayState
	{
		public static readonly IDescriptor Open = new Descriptor("OPEN");
		public static readonly IDescriptor Close = new Descriptor("CLOSE");
		public static readonly IDescriptor Default = Open;
		public static readonly IDescriptorSet Set = Options.Set(Open, Close);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// The semiconductor relays of the 16440A selector on channels 1 and 3.
	public class SelectorSemiconductorRelaySetup : Setup
	{
		private IDescriptor channel1;
		private IDescriptor channel3;
		private bool enabled;

		public SelectorSemiconductorRelaySetup(ISetupContext context)
			: base(context)
		{
			channel1 = SemiconductorRelayState.Default;
			channel3 = SemiconductorRelayState.Default;
		}

		protected SelectorSemiconductorRelaySetup(SelectorSemiconductorRelaySetup x)
			: base(x)
		{
			channel1 = x.channel1;
			channel3 = x.channel3;
			enabled = x.enabled;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual IDescriptor Channel1
		{
			get { return channel1; }
			set { channel1 = value; }
		}

		public virtual IDescriptor Channel3
		{
			get { return channel3; }
			set { channel3 = value; }
		}
	}

	// The checks of what the setups must be given.
	internal static class Required
	{
		// The value; ArgumentNullException for the parameter by the name when it is null.
		public static T NotNull<T>(T value, string name) where T : class
		{
			if (value == null) throw new ArgumentNullException(name);
			return value;
		}
	}
}
