// Stand-in for the B1500A instrument's primitive setups of the C-V sweep (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives):
// the DC bias sweep of the CMU or of an SMU (VAR1), the CMU's frequencies (the secondary sweep), the impedance models the CMU
// measures, the CMU's A/D converter, the monitors and the timing, and the source that holds the sweeps. Plain data holders with
// the staircase arithmetic of the I/V sweeps; a setup whose fields are all plain values clones by Setup.Clone (a copy of its
// fields), its copy constructor serves the plug-in's scripts. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface
{
	// A measurement frequency of the CMU, hertz.
	public interface ICmuFrequencySetup
	{
		IQualifiedDouble Frequency { get; set; }
	}

	// The monitors of a C-V sweep.
	public interface ICvSweepMonitorSetup
	{
	}

	public class CmuSweepLocusOutOfOptionsException : SetupOptionException
	{
		public CmuSweepLocusOutOfOptionsException(string value, IDescriptorSet options)
			: base("Sweep locus", value, options)
		{
		}
	}

	public class CvSweepScaleOutOfOptionsException : SetupOptionException
	{
		public CvSweepScaleOutOfOptionsException(string value, IDescriptorSet options)
			: base("C-V sweep scale", value, options)
		{
		}
	}

	public class CmuSweepStopConditionOutOfOptionsException : SetupOptionException
	{
		public CmuSweepStopConditionOutOfOptionsException(string value, IDescriptorSet options)
			: base("C-V sweep stop condition", value, options)
		{
		}
	}

	public class CmuAdcIntegModeOutOfOptionsException : SetupOptionException
	{
		public CmuAdcIntegModeOutOfOptionsException(string value, IDescriptorSet options)
			: base("CMU ADC integration mode", value, options)
		{
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	// The contracts of a channel unit's port and monitor setups, and of the monitors of several CMUs and SMUs.
	public interface IChannelUnitPortSetup
	{
	}

	public interface IChannelUnitMonitorSetup
	{
	}

	public interface IMultiChannelCmuMonitorSetup
	{
	}

	public interface IMultiChannelSmuMonitorSetup
	{
	}
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// Primary sweep (VAR1) of a C-V sweep: the DC bias, swept by the CMU itself or by an SMU.

	public abstract class ChannelUnitPrimaryCvSweepSetup : Setup, IChannelUnitSweepSetup
	{
		private IDescriptor locus;
		private IDescriptor scale;
		private IQualifiedDouble start;
		private IQualifiedDouble stop;
		private IQualifiedDouble stepWidth;

		protected ChannelUnitPrimaryCvSweepSetup(ISetupContext context)
			: base(context)
		{
			locus = SweepOptions.SingleLocus;
			scale = SweepScale.Linear;
			start = Num.Q(0.0);
			stop = Num.Q(1.0);
			stepWidth = Num.Q(0.1);
		}

		protected ChannelUnitPrimaryCvSweepSetup(ChannelUnitPrimaryCvSweepSetup x)
			: base(x)
		{
			locus = x.locus;
			scale = x.scale;
			start = x.start;
			stop = x.stop;
			stepWidth = x.stepWidth;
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

		// The name of the swept DC bias datum.
		public abstract string SrcDatumName { get; }

		// The unit that sweeps.
		public abstract ResourceDescriptor ResDscr { get; }

		// The SMU that sweeps; null when the CMU sweeps its own bias.
		SmuDescriptor IChannelUnitSweepSetup.SmuDscr
		{
			get { return ResDscr as SmuDescriptor; }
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

	// The CMU sweeps its own DC bias; its bias setup follows the sweep.
	public class CmuPrimarySweepSetup : ChannelUnitPrimaryCvSweepSetup
	{
		private CmuDescriptor cmuDscr;
		private CmuVBiasSetup bias;

		public CmuPrimarySweepSetup(ISetupContext context, CmuDescriptor cmuDscr)
			: base(context)
		{
			this.cmuDscr = Required.NotNull(cmuDscr, "cmuDscr");
		}

		protected CmuPrimarySweepSetup(CmuPrimarySweepSetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
			bias = x.bias;
		}

		public CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		public override ResourceDescriptor ResDscr
		{
			get { return cmuDscr; }
		}

		public override string SrcDatumName
		{
			get { return cmuDscr.VName; }
		}

		// The bias setup of the CMU that follows this sweep, or null.
		public CmuVBiasSetup AssociatedBias
		{
			get { return bias; }
		}

		public void Associate(CmuVBiasSetup bias)
		{
			this.bias = Required.NotNull(bias, "bias");
			bias.CmuDscr = cmuDscr;
		}
	}

	// An SMU sweeps the DC bias (voltage) of the device while the CMU measures.
	public class SmuPrimaryCvSweepSetup : ChannelUnitPrimaryCvSweepSetup
	{
		private SmuDescriptor smuDscr;
		private IQualifiedDouble compliance;
		private SmuVBiasSetup bias;

		public SmuPrimaryCvSweepSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context)
		{
			this.smuDscr = Required.NotNull(smuDscr, "smuDscr");
			compliance = Num.Q(0.1);
		}

		protected SmuPrimaryCvSweepSetup(SmuPrimaryCvSweepSetup x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			compliance = x.compliance;
			bias = x.bias;
		}

		public SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set { smuDscr = Required.NotNull(value, "value"); }
		}

		public override ResourceDescriptor ResDscr
		{
			get { return smuDscr; }
		}

		// The current compliance, amperes.
		public virtual IQualifiedDouble Compliance
		{
			get { return compliance; }
			set { compliance = value; }
		}

		public override string SrcDatumName
		{
			get { return smuDscr.VName; }
		}

		// The voltage bias setup of the SMU that follows this sweep, or null.
		public SmuVBiasSetup AssociatedBias
		{
			get { return bias; }
		}

		public void Associate(SmuVBiasSetup bias)
		{
			this.bias = Required.NotNull(bias, "bias");
			bias.Compliance = Compliance;
		}
	}

	// The primary sweep of a C-V sweep: the CMU's or an SMU's.
	public class PrimaryCvSweepSetup : PrimarySweepSetupBase
	{
		private CmuPrimarySweepSetup cmuSweep;
		private SmuPrimaryCvSweepSetup smuSweep;
		private ChannelUnitPrimaryCvSweepSetup sweep;

		public PrimaryCvSweepSetup(ISetupContext context, CmuDescriptor cmuDscr, CmuPrimarySweepSetup cmuSweep,
			SmuDescriptor smuDscr, SmuPrimaryCvSweepSetup smuSweep)
			: base(context)
		{
			if (cmuDscr == null || cmuSweep == null || smuDscr == null || smuSweep == null) throw new ArgumentNullException();
			this.cmuSweep = cmuSweep;
			this.smuSweep = smuSweep;
			cmuSweep.CmuDscr = cmuDscr;
			smuSweep.SmuDscr = smuDscr;
			sweep = cmuSweep;
		}

		protected PrimaryCvSweepSetup(PrimaryCvSweepSetup x)
			: base(x)
		{
			cmuSweep = (CmuPrimarySweepSetup)x.cmuSweep.Clone();
			smuSweep = (SmuPrimaryCvSweepSetup)x.smuSweep.Clone();
			sweep = x.sweep == x.smuSweep ? (ChannelUnitPrimaryCvSweepSetup)smuSweep : cmuSweep;
		}

		// The stop conditions of a C-V sweep.
		public static class StopCriterion
		{
			public static readonly IDescriptorSet Set = SweepCondition.StopConditions;

			public static IDescriptor FindInSet(string name)
			{
				return Options.Find(name, Set);
			}
		}

		// The sweep in effect: the CMU's or the SMU's.
		public ChannelUnitPrimaryCvSweepSetup Sweep
		{
			get { return sweep; }
			set
			{
				if (value != cmuSweep && value != smuSweep) throw new ArgumentException("Not a sweep of this setup.", "value");
				sweep = value;
			}
		}

		public CmuPrimarySweepSetup CmuSweep
		{
			get { return cmuSweep; }
		}

		public SmuPrimaryCvSweepSetup SmuSweep
		{
			get { return smuSweep; }
		}

		// The CMU's sweep, for serialization.
		public virtual CmuPrimarySweepSetup SweepIO
		{
			get { return cmuSweep; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (sweep == cmuSweep) sweep = value;
				cmuSweep = value;
			}
		}

		public virtual SmuPrimaryCvSweepSetup SmuSweepIO
		{
			get { return smuSweep; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (sweep == smuSweep) sweep = value;
				smuSweep = value;
			}
		}

		public IDescriptorSet PostOutputs
		{
			get { return PostSweepOutput.Set; }
		}

		public override object Clone()
		{
			return new PrimaryCvSweepSetup(this);
		}
	}

	// Secondary sweep of a C-V sweep: the CMU's measurement frequencies at one AC level.

	// A measurement frequency of the CMU.
	public class CmuFrequencySetup : Setup, ICmuFrequencySetup
	{
		private CmuDescriptor cmuDscr;
		private IQualifiedDouble frequency;

		public CmuFrequencySetup(ISetupContext context, CmuDescriptor cmuDscr)
			: base(context)
		{
			this.cmuDscr = Required.NotNull(cmuDscr, "cmuDscr");
			frequency = Num.Q(1e6);
		}

		protected CmuFrequencySetup(CmuFrequencySetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
			frequency = x.frequency;
		}

		public CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		// Hertz.
		public virtual IQualifiedDouble Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}
	}

	// The measurement frequencies in the order the CMU measures at them.
	public class FrequencySetupSequence : SetupSequence, IEnumerable<CmuFrequencySetup>
	{
		private readonly List<CmuFrequencySetup> items;

		public FrequencySetupSequence()
		{
			items = new List<CmuFrequencySetup>();
		}

		public FrequencySetupSequence(CmuFrequencySetup[] setups)
			: this()
		{
			items.AddRange(Required.NotNull(setups, "setups"));
		}

		protected FrequencySetupSequence(FrequencySetupSequence x)
		{
			if (x == null) throw new ArgumentNullException("x");
			items = new List<CmuFrequencySetup>();
			foreach (CmuFrequencySetup item in x.items) items.Add((CmuFrequencySetup)item.Clone());
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public CmuFrequencySetup this[int index]
		{
			get { return items[index]; }
		}

		// The setups, for serialization.
		public CmuFrequencySetup[] SequenceIO
		{
			get { return items.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				items.Clear();
				items.AddRange(value);
			}
		}

		// Appends a new frequency and returns it.
		public virtual ICmuFrequencySetup Add()
		{
			CmuFrequencySetup setup = new CmuFrequencySetup(new NullSetupContext(), CmuDescriptor.CreateVirtual());
			Add(setup);
			return setup;
		}

		public void Add(CmuFrequencySetup setup)
		{
			Insert(items.Count, setup);
		}

		public void Insert(int index, CmuFrequencySetup setup)
		{
			items.Insert(index, Required.NotNull(setup, "setup"));
		}

		public override void Move(int from, int to)
		{
			CmuFrequencySetup setup = items[from];
			items.RemoveAt(from);
			items.Insert(to, setup);
		}

		public override void RemoveRange(int index, int count)
		{
			items.RemoveRange(index, count);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public IEnumerator<CmuFrequencySetup> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public override object Clone()
		{
			return new FrequencySetupSequence(this);
		}
	}

	// The CMU's frequencies, the AC level it measures with and the name of the frequency datum.
	// A secondary sweep has at least one frequency: one is added to an empty sequence.
	public class CmuSecondarySweepSetup : Setup
	{
		private CmuDescriptor cmuDscr;
		private FrequencySetupSequence sequence;
		private string datumName;
		private IQualifiedDouble acLevel;

		public CmuSecondarySweepSetup(ISetupContext context, CmuDescriptor cmuDscr, FrequencySetupSequence sequence)
			: base(context)
		{
			if (cmuDscr == null || sequence == null) throw new ArgumentNullException();
			this.cmuDscr = cmuDscr;
			this.sequence = sequence;
			datumName = "F";
			acLevel = Num.Q(0.03);
			SecureFrequency();
		}

		protected CmuSecondarySweepSetup(CmuSecondarySweepSetup x)
			: base(x)
		{
			cmuDscr = x.cmuDscr;
			sequence = (FrequencySetupSequence)x.sequence.Clone();
			datumName = x.datumName;
			acLevel = x.acLevel;
		}

		public CmuDescriptor CmuDscr
		{
			get { return cmuDscr; }
			set { cmuDscr = Required.NotNull(value, "value"); }
		}

		public FrequencySetupSequence Sequence
		{
			get { return sequence; }
		}

		// The sequence's setups, for serialization.
		public virtual CmuFrequencySetup[] SetupSequenceIO
		{
			get { return sequence.SequenceIO; }
			set { sequence.SequenceIO = value; }
		}

		// The name of the frequency datum.
		public virtual string DatumName
		{
			get { return datumName; }
			set { datumName = Required.NotNull(value, "value"); }
		}

		// The AC level, volts.
		public virtual IQualifiedDouble ACLevel
		{
			get { return acLevel; }
			set { acLevel = value; }
		}

		public override object Clone()
		{
			return new CmuSecondarySweepSetup(this);
		}

		// Adds a frequency to an empty sequence.
		internal void SecureFrequency()
		{
			if (sequence.Count == 0) sequence.Add();
		}
	}

	public class SecondaryCvSweepSetup : Setup
	{
		private CmuSecondarySweepSetup sweep;

		public SecondaryCvSweepSetup(ISetupContext context, CmuDescriptor cmuDscr, CmuSecondarySweepSetup sweep)
			: base(context)
		{
			if (cmuDscr == null || sweep == null) throw new ArgumentNullException();
			this.sweep = sweep;
			sweep.CmuDscr = cmuDscr;
		}

		protected SecondaryCvSweepSetup(SecondaryCvSweepSetup x)
			: base(x)
		{
			sweep = (CmuSecondarySweepSetup)x.sweep.Clone();
		}

		public CmuSecondarySweepSetup Sweep
		{
			get { return sweep; }
		}

		public virtual CmuSecondarySweepSetup SweepIO
		{
			get { return sweep; }
			set { sweep = Required.NotNull(value, "value"); }
		}

		public override object Clone()
		{
			return new SecondaryCvSweepSetup(this);
		}
	}

	// The sources of a C-V sweep: the DC bias sweep and the frequencies.
	public class CvSweepSourceSetup : Setup
	{
		private PrimaryCvSweepSetup primary;
		private SecondaryCvSweepSetup secondary;
		private string indexName;

		public CvSweepSourceSetup(ISetupContext context, PrimaryCvSweepSetup primary, SecondaryCvSweepSetup secondary)
			: base(context)
		{
			if (primary == null || secondary == null) throw new ArgumentNullException();
			this.primary = primary;
			this.secondary = secondary;
			indexName = string.Empty;
		}

		protected CvSweepSourceSetup(CvSweepSourceSetup x)
			: base(x)
		{
			primary = (PrimaryCvSweepSetup)x.primary.Clone();
			secondary = (SecondaryCvSweepSetup)x.secondary.Clone();
			indexName = x.indexName;
		}

		public PrimaryCvSweepSetup Primary
		{
			get { return primary; }
		}

		public SecondaryCvSweepSetup Secondary
		{
			get { return secondary; }
		}

		public virtual PrimaryCvSweepSetup PrimaryIO
		{
			get { return primary; }
			set { primary = Required.NotNull(value, "value"); }
		}

		public virtual SecondaryCvSweepSetup SecondaryIO
		{
			get { return secondary; }
			set { secondary = Required.NotNull(value, "value"); }
		}

		// The name of the index datum; empty for none.
		public string IndexName
		{
			get { return indexName; }
			set { indexName = value ?? string.Empty; }
		}

		public override object Clone()
		{
			return new CvSweepSourceSetup(this);
		}
	}

	// Impedance models.

	// A quantity the CMU derives from the admittance Y = G + jB it measures at the angular frequency w: its kind names the
	// datum ("C" takes the setting's CName), its value is computed from G, B and w. Angles are degrees.
	internal sealed class ImpedanceQuantity
	{
		public static readonly ImpedanceQuantity Cp = new ImpedanceQuantity("C", (g, b, w) => b / w);
		public static readonly ImpedanceQuantity Cs = new ImpedanceQuantity("C", (g, b, w) => (g * g + b * b) / (w * b));
		public static readonly ImpedanceQuantity Lp = new ImpedanceQuantity("L", (g, b, w) => -1.0 / (w * b));
		public static readonly ImpedanceQuantity Ls = new ImpedanceQuantity("L", (g, b, w) => -b / ((g * g + b * b) * w));
		public static readonly ImpedanceQuantity G = new ImpedanceQuantity("G", (g, b, w) => g);
		public static readonly ImpedanceQuantity Rp = new ImpedanceQuantity("R", (g, b, w) => 1.0 / g);
		public static readonly ImpedanceQuantity Rs = new ImpedanceQuantity("R", (g, b, w) => g / (g * g + b * b));
		public static readonly ImpedanceQuantity D = new ImpedanceQuantity("D", (g, b, w) => g / Math.Abs(b));
		public static readonly ImpedanceQuantity Q = new ImpedanceQuantity("Q", (g, b, w) => Math.Abs(b) / g);
		public static readonly ImpedanceQuantity X = new ImpedanceQuantity("X", (g, b, w) => -b / (g * g + b * b));
		public static readonly ImpedanceQuantity B = new ImpedanceQuantity("B", (g, b, w) => b);
		public static readonly ImpedanceQuantity Z = new ImpedanceQuantity("Z", (g, b, w) => 1.0 / Math.Sqrt(g * g + b * b));
		public static readonly ImpedanceQuantity Y = new ImpedanceQuantity("Y", (g, b, w) => Math.Sqrt(g * g + b * b));
		public static readonly ImpedanceQuantity ThZ = new ImpedanceQuantity("Th", (g, b, w) => Math.Atan2(-b, g) * 180.0 / Math.PI);
		public static readonly ImpedanceQuantity ThY = new ImpedanceQuantity("Th", (g, b, w) => Math.Atan2(b, g) * 180.0 / Math.PI);

		private readonly string kind;
		private readonly Func<double, double, double, double> value;

		private ImpedanceQuantity(string kind, Func<double, double, double, double> value)
		{
			this.kind = kind;
			this.value = value;
		}

		public string Kind
		{
			get { return kind; }
		}

		public double ValueOf(double g, double b, double w)
		{
			return value(g, b, w);
		}
	}

	// A model the CMU measures the device by: the descriptor naming it and its primary (A) and secondary (B) quantities.
	public sealed class ImpedanceMode
	{
		private static readonly List<ImpedanceMode> all = new List<ImpedanceMode>();

		public static readonly ImpedanceMode CpG = new ImpedanceMode(CmuImpedanceModeSetting.CpG, ImpedanceQuantity.Cp, ImpedanceQuantity.G);
		public static readonly ImpedanceMode CpD = new ImpedanceMode("CP-D", ImpedanceQuantity.Cp, ImpedanceQuantity.D);
		public static readonly ImpedanceMode CpQ = new ImpedanceMode("CP-Q", ImpedanceQuantity.Cp, ImpedanceQuantity.Q);
		public static readonly ImpedanceMode CpRp = new ImpedanceMode("CP-RP", ImpedanceQuantity.Cp, ImpedanceQuantity.Rp);
		public static readonly ImpedanceMode CsRs = new ImpedanceMode("CS-RS", ImpedanceQuantity.Cs, ImpedanceQuantity.Rs);
		public static readonly ImpedanceMode CsD = new ImpedanceMode("CS-D", ImpedanceQuantity.Cs, ImpedanceQuantity.D);
		public static readonly ImpedanceMode CsQ = new ImpedanceMode("CS-Q", ImpedanceQuantity.Cs, ImpedanceQuantity.Q);
		public static readonly ImpedanceMode LpG = new ImpedanceMode("LP-G", ImpedanceQuantity.Lp, ImpedanceQuantity.G);
		public static readonly ImpedanceMode LpD = new ImpedanceMode("LP-D", ImpedanceQuantity.Lp, ImpedanceQuantity.D);
		public static readonly ImpedanceMode LpQ = new ImpedanceMode("LP-Q", ImpedanceQuantity.Lp, ImpedanceQuantity.Q);
		public static readonly ImpedanceMode LpRp = new ImpedanceMode("LP-RP", ImpedanceQuantity.Lp, ImpedanceQuantity.Rp);
		public static readonly ImpedanceMode LsRs = new ImpedanceMode("LS-RS", ImpedanceQuantity.Ls, ImpedanceQuantity.Rs);
		public static readonly ImpedanceMode LsD = new ImpedanceMode("LS-D", ImpedanceQuantity.Ls, ImpedanceQuantity.D);
		public static readonly ImpedanceMode LsQ = new ImpedanceMode("LS-Q", ImpedanceQuantity.Ls, ImpedanceQuantity.Q);
		public static readonly ImpedanceMode RX = new ImpedanceMode("R-X", ImpedanceQuantity.Rs, ImpedanceQuantity.X);
		public static readonly ImpedanceMode GB = new ImpedanceMode("G-B", ImpedanceQuantity.G, ImpedanceQuantity.B);
		public static readonly ImpedanceMode ZTh = new ImpedanceMode("Z-TH", ImpedanceQuantity.Z, ImpedanceQuantity.ThZ);
		public static readonly ImpedanceMode YTh = new ImpedanceMode("Y-TH", ImpedanceQuantity.Y, ImpedanceQuantity.ThY);

		private readonly IDescriptor descriptor;
		private readonly ImpedanceQuantity a;
		private readonly ImpedanceQuantity b;

		private ImpedanceMode(string name, ImpedanceQuantity a, ImpedanceQuantity b)
			: this(new Descriptor(name), a, b)
		{
		}

		private ImpedanceMode(IDescriptor descriptor, ImpedanceQuantity a, ImpedanceQuantity b)
		{
			this.descriptor = descriptor;
			this.a = a;
			this.b = b;
			all.Add(this);
		}

		public IDescriptor Descriptor
		{
			get { return descriptor; }
		}

		internal ImpedanceQuantity A
		{
			get { return a; }
		}

		internal ImpedanceQuantity B
		{
			get { return b; }
		}

		// The mode named name ("CP-G"), or null.
		public static ImpedanceMode FindImpedanceMode(string name)
		{
			foreach (ImpedanceMode mode in all)
			{
				if (mode.descriptor.ToString() == name) return mode;
			}
			return null;
		}

		// The mode of the descriptor, or null.
		public static ImpedanceMode FindImpedanceMode(IDescriptor descriptor)
		{
			return descriptor == null ? null : FindImpedanceMode(descriptor.ToString());
		}
	}

	// The model the CMU measures by, and the names of the measured data: the setting's name of each quantity's kind.
	public class CmuImpedanceModeSetup : Setup
	{
		private CmuImpedanceModeSetting setting;

		public CmuImpedanceModeSetup(ISetupContext context)
			: base(context)
		{
			setting = new CmuImpedanceModeSetting();
		}

		protected CmuImpedanceModeSetup(CmuImpedanceModeSetup x)
			: base(x)
		{
			setting = x.setting.Clone();
		}

		public CmuImpedanceModeSetting Setting
		{
			get { return setting; }
		}

		// The model: ArgumentException for a descriptor that names none.
		public IDescriptor Model
		{
			get { return setting.Mode; }
			set
			{
				ImpedanceMode mode = ImpedanceMode.FindImpedanceMode(value);
				if (mode == null) throw new ArgumentException("Not an impedance mode: " + value, "value");
				setting.Mode = mode.Descriptor;
			}
		}

		// The name of the primary measured datum (Cp for CP-G).
		public virtual string MeasDatumNameA
		{
			get { return setting.NameOf(Mode.A.Kind); }
			set { setting.SetName(Mode.A.Kind, value); }
		}

		// The name of the secondary measured datum (G for CP-G).
		public virtual string MeasDatumNameB
		{
			get { return setting.NameOf(Mode.B.Kind); }
			set { setting.SetName(Mode.B.Kind, value); }
		}

		internal ImpedanceMode Mode
		{
			get { return ImpedanceMode.FindImpedanceMode(setting.Mode) ?? ImpedanceMode.CpG; }
		}

		public override object Clone()
		{
			return new CmuImpedanceModeSetup(this);
		}
	}

	// The CMU's A/D converter: the integration time, automatic or in power line cycles.

	public interface ICmuAdcIntegTimeSetup
	{
		IQualifiedDouble Coeff { get; set; }
	}

	public abstract class CmuAdcIntegTimeSetup : AdcCoefficientSetup, ICmuAdcIntegTimeSetup
	{
		protected CmuAdcIntegTimeSetup(double coeff, double min, double max)
			: base(coeff, min, max)
		{
		}

		protected CmuAdcIntegTimeSetup(CmuAdcIntegTimeSetup x)
			: base(x)
		{
		}

		public static class IntegrationMode
		{
			public static readonly IDescriptor Auto = new Descriptor("AUTO");
			public static readonly IDescriptor Plc = new Descriptor("PLC");
			public static readonly IDescriptorSet Set = Options.Set(Auto, Plc);

			public static IDescriptor FindInSet(string name)
			{
				return Options.Find(name, Set);
			}
		}
	}

	// Coefficient: a multiple of the instrument's initial integration time.
	public class CmuAdcAutoIntegTimeSetup : CmuAdcIntegTimeSetup
	{
		public CmuAdcAutoIntegTimeSetup()
			: base(1.0, 1.0, 1023.0)
		{
		}

		protected CmuAdcAutoIntegTimeSetup(CmuAdcAutoIntegTimeSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: power line cycles.
	public class CmuAdcPlcIntegTimeSetup : CmuAdcIntegTimeSetup
	{
		public CmuAdcPlcIntegTimeSetup()
			: base(1.0, 1.0, 100.0)
		{
		}

		protected CmuAdcPlcIntegTimeSetup(CmuAdcPlcIntegTimeSetup x)
			: base(x)
		{
		}
	}

	public class CmuAdcSetup : Setup
	{
		private CmuAdcAutoIntegTimeSetup auto;
		private CmuAdcPlcIntegTimeSetup plc;
		private IDescriptor mode;

		public CmuAdcSetup(ISetupContext context, CmuAdcAutoIntegTimeSetup auto, CmuAdcPlcIntegTimeSetup plc)
			: base(context)
		{
			if (auto == null || plc == null) throw new ArgumentNullException();
			this.auto = auto;
			this.plc = plc;
			mode = CmuAdcIntegTimeSetup.IntegrationMode.Auto;
		}

		protected CmuAdcSetup(CmuAdcSetup x)
			: base(x)
		{
			auto = (CmuAdcAutoIntegTimeSetup)x.auto.Clone();
			plc = (CmuAdcPlcIntegTimeSetup)x.plc.Clone();
			mode = x.mode;
		}

		// The integration time mode; it selects IntegTime.
		public virtual IDescriptor Mode
		{
			get { return mode; }
			set
			{
				if (!Modes.Contains(value)) throw new ArgumentException("Not an integration mode.", "value");
				mode = value;
			}
		}

		public IDescriptorSet Modes
		{
			get { return CmuAdcIntegTimeSetup.IntegrationMode.Set; }
		}

		// The integration time setup of the mode in effect; setting one of the two selects its mode.
		public ICmuAdcIntegTimeSetup IntegTime
		{
			get { return mode == CmuAdcIntegTimeSetup.IntegrationMode.Plc ? (ICmuAdcIntegTimeSetup)plc : auto; }
			set
			{
				if ((object)value == auto) mode = CmuAdcIntegTimeSetup.IntegrationMode.Auto;
				else if ((object)value == plc) mode = CmuAdcIntegTimeSetup.IntegrationMode.Plc;
				else throw new ArgumentException("Not an integration time of this ADC.", "value");
			}
		}

		public CmuAdcAutoIntegTimeSetup Auto
		{
			get { return auto; }
		}

		public CmuAdcPlcIntegTimeSetup Plc
		{
			get { return plc; }
		}

		public virtual CmuAdcAutoIntegTimeSetup AutoIO
		{
			get { return auto; }
			set { auto = Required.NotNull(value, "value"); }
		}

		public virtual CmuAdcPlcIntegTimeSetup PlcIO
		{
			get { return plc; }
			set { plc = Required.NotNull(value, "value"); }
		}

		public override object Clone()
		{
			return new CmuAdcSetup(this);
		}
	}

	// Monitors and timing.

	// The CMUs' monitors (Sequence) and the SMUs' (SmuSequence), and the time stamp.
	public class CvSweepMonitorSetup : MultiChannelMonitorSetup, ICvSweepMonitorSetup, IMultiChannelCmuMonitorSetup,
		IMultiChannelSmuMonitorSetup
	{
		private MonitorSetupSequence smuSequence;
		private string timeStampName;

		public CvSweepMonitorSetup(ISetupContext context, MonitorSetupSequence sequence, MonitorSetupSequence smuSequence)
			: base(context, sequence)
		{
			this.smuSequence = Required.NotNull(smuSequence, "smuSequence");
			smuSequence.Context = context;
			timeStampName = string.Empty;
		}

		protected CvSweepMonitorSetup(CvSweepMonitorSetup x)
			: base(x)
		{
			smuSequence = (MonitorSetupSequence)x.smuSequence.Clone();
			timeStampName = x.timeStampName;
		}

		public MonitorSetupSequence SmuSequence
		{
			get { return smuSequence; }
		}

		public virtual ChannelUnitMonitorSetup[] SmuSetupSequenceIO
		{
			get { return smuSequence.ToArray(); }
			set
			{
				smuSequence = CreateSmuSequence(Required.NotNull(value, "value"));
				smuSequence.Context = Context;
			}
		}

		// The name of the time stamp datum; empty for none.
		public string TimeStampName
		{
			get { return timeStampName; }
			set { timeStampName = value ?? string.Empty; }
		}

		public override object Clone()
		{
			return new CvSweepMonitorSetup(this);
		}

		protected virtual MonitorSetupSequence CreateSmuSequence(ChannelUnitMonitorSetup[] setups)
		{
			return new MonitorSetupSequence(setups, smuSequence.Providers);
		}
	}

	// The hold and delay times of a C-V sweep.
	public class CvSweepTimingSetup : SweepTimingSetup
	{
		public CvSweepTimingSetup(ISetupContext context)
			: base(context)
		{
		}

		protected CvSweepTimingSetup(CvSweepTimingSetup x)
			: base(x)
		{
		}
	}
}
