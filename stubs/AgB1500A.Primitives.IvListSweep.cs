// Stand-in for the B1500A instrument's list sweep setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SMU
// list sweeps (primary VAR1, one or more units, and secondary VAR2), each forcing the values of its list in turn, the I/V list
// sweep source that holds them, its monitor and its timing. Plain data holders. Written from how the primitive tests plug-in
// calls them.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// Primary list sweep (VAR1): the values a unit forces, one a point.

	public abstract class SmuListSweepSetup : SmuSweepSetupBase
	{
		private QualifiedDoubleTable sources;
		private bool pulseSourced;
		private bool pulseBiased;

		protected SmuListSweepSetup(ISetupContext context, SmuDescriptor smuDscr, double compliance)
			: base(context, smuDscr, compliance)
		{
			sources = new QualifiedDoubleTable(new double[] { 0.0 }, new QualifiedDouble());
		}

		protected SmuListSweepSetup(SmuListSweepSetup x)
			: base(x)
		{
			sources = x.sources;
			pulseSourced = x.pulseSourced;
			pulseBiased = x.pulseBiased;
		}

		// The list: its first row holds the values forced, in order.
		public virtual QualifiedDoubleTable Sources
		{
			get { return sources; }
			set { if (value == null) throw new ArgumentNullException("value"); sources = value; }
		}

		// The number of values of the list.
		public int Count
		{
			get { return sources.Count > 0 ? sources[0].Length : 0; }
		}

		// The unit forces pulses of the list values.
		public bool PulseSourced
		{
			get { return pulseSourced; }
			set { pulseSourced = value; }
		}

		// The unit forces the list values while another unit pulses.
		public bool PulseBiased
		{
			get { return pulseBiased; }
			set { pulseBiased = value; }
		}
	}

	public class SmuVListSweepSetup : SmuListSweepSetup
	{
		public SmuVListSweepSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context, smuDscr, 0.1)
		{
		}

		protected SmuVListSweepSetup(SmuVListSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuVListSweepSetup(this);
		}
	}

	public class SmuIListSweepSetup : SmuListSweepSetup
	{
		public SmuIListSweepSetup(ISetupContext context, SmuDescriptor smuDscr)
			: base(context, smuDscr, 2.0)
		{
		}

		protected SmuIListSweepSetup(SmuIListSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuIListSweepSetup(this);
		}
	}

	// The list sweep of a unit: a voltage or a current list.
	public class SmuIvListSweepSetup : Setup
	{
		private SmuDescriptor smuDscr;
		private readonly SmuIvPair<SmuListSweepSetup, SmuIListSweepSetup, SmuVListSweepSetup> pair;

		public SmuIvListSweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuIListSweepSetup iSweep, SmuVListSweepSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuListSweepSetup, SmuIListSweepSetup, SmuVListSweepSetup>(iSweep, vSweep);
			SmuDscr = smuDscr;
		}

		protected SmuIvListSweepSetup(SmuIvListSweepSetup x)
			: base(x)
		{
			smuDscr = x.smuDscr;
			pair = new SmuIvPair<SmuListSweepSetup, SmuIListSweepSetup, SmuVListSweepSetup>(x.pair);
		}

		// The unit of both lists.
		public SmuDescriptor SmuDscr
		{
			get { return smuDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				smuDscr = pair.I.SmuDscr = pair.V.SmuDscr = value;
			}
		}

		public SmuListSweepSetup Sweep
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a sweep of this setup."); }
		}

		public SmuIListSweepSetup ISweep
		{
			get { return pair.I; }
		}

		public SmuVListSweepSetup VSweep
		{
			get { return pair.V; }
		}

		internal override ResourceDescriptor Unit
		{
			get { return smuDscr; }
		}

		public override object Clone()
		{
			return new SmuIvListSweepSetup(this);
		}
	}

	public abstract class SmuIvListSweepSetupSequence : SetupSequence<SmuIvListSweepSetup>
	{
		protected SmuIvListSweepSetupSequence()
		{
		}

		protected SmuIvListSweepSetupSequence(SmuIvListSweepSetup[] setups)
			: base(setups)
		{
		}

		protected SmuIvListSweepSetupSequence(SmuIvListSweepSetupSequence x)
			: base(x)
		{
		}

		protected override SmuIvListSweepSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			SmuIvListSweepSetup setup = Create(context, unit);
			if (setup == null) throw new ArgumentException("Not an SMU: " + unit, "unit");
			return setup;
		}

		// Creates the list sweep of a unit; null for a unit that is not an SMU.
		protected abstract SmuIvListSweepSetup Create(ISetupContext context, IResourceDescriptor resDscr);
	}

	// The primary sweep of an I/V list sweep: the list sweeps of the VAR1 units, stepped together.
	public class PrimaryIvListSweepSetup : PrimarySweepSetupBase
	{
		private SmuIvListSweepSetupSequence sequence;

		public PrimaryIvListSweepSetup(ISetupContext context, SmuIvListSweepSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
		}

		protected PrimaryIvListSweepSetup(PrimaryIvListSweepSetup x)
			: base(x)
		{
			sequence = (SmuIvListSweepSetupSequence)x.sequence.Clone();
		}

		// The stop conditions of a list sweep.
		public static class StopCriterion
		{
			public static IDescriptor FindInSet(string name)
			{
				return SweepCondition.FindStopCondition(name);
			}
		}

		public SmuIvListSweepSetupSequence Sequence
		{
			get { return sequence; }
		}

		// The number of points: the values of the shortest list, 0 without a list.
		public int Count
		{
			get
			{
				int count = sequence.Count > 0 ? int.MaxValue : 0;
				foreach (SmuIvListSweepSetup setup in sequence) count = Math.Min(count, setup.Sweep.Count);
				return count;
			}
		}

		public override object Clone()
		{
			return new PrimaryIvListSweepSetup(this);
		}
	}

	// Secondary list sweep (VAR2): the values a unit steps through, one a primary sweep.

	public abstract class SmuSecondaryListSweepSetup : SmuSweepSetupBase
	{
		private QualifiedDoubleTable sources;
		private bool enabled;
		private bool pulsed;

		protected SmuSecondaryListSweepSetup(double compliance)
			: base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), compliance)
		{
			sources = new QualifiedDoubleTable(new double[] { 0.0 }, new QualifiedDouble());
		}

		protected SmuSecondaryListSweepSetup(SmuSecondaryListSweepSetup x)
			: base(x)
		{
			sources = x.sources;
			enabled = x.enabled;
			pulsed = x.pulsed;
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

		// The list: its first row holds the values forced, in order.
		public virtual QualifiedDoubleTable Sources
		{
			get { return sources; }
			set { if (value == null) throw new ArgumentNullException("value"); sources = value; }
		}

		// The number of values of the list.
		public int Count
		{
			get { return sources.Count > 0 ? sources[0].Length : 0; }
		}
	}

	public class SmuSecondaryVListSweepSetup : SmuSecondaryListSweepSetup
	{
		public SmuSecondaryVListSweepSetup()
			: base(0.1)
		{
		}

		protected SmuSecondaryVListSweepSetup(SmuSecondaryVListSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.VName; }
		}

		public override object Clone()
		{
			return new SmuSecondaryVListSweepSetup(this);
		}
	}

	public class SmuSecondaryIListSweepSetup : SmuSecondaryListSweepSetup
	{
		public SmuSecondaryIListSweepSetup()
			: base(2.0)
		{
		}

		protected SmuSecondaryIListSweepSetup(SmuSecondaryIListSweepSetup x)
			: base(x)
		{
		}

		public override string DatumName
		{
			get { return SmuDscr.IName; }
		}

		public override object Clone()
		{
			return new SmuSecondaryIListSweepSetup(this);
		}
	}

	// The secondary sweep of an I/V list sweep: none, a voltage or a current list.
	public class SecondaryIvListSweepSetup : Setup
	{
		private readonly SmuIvPair<SmuSecondaryListSweepSetup, SmuSecondaryIListSweepSetup, SmuSecondaryVListSweepSetup> pair;

		public SecondaryIvListSweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuSecondaryIListSweepSetup iSweep,
			SmuSecondaryVListSweepSetup vSweep)
			: base(context)
		{
			if (smuDscr == null || iSweep == null || vSweep == null) throw new ArgumentNullException();
			pair = new SmuIvPair<SmuSecondaryListSweepSetup, SmuSecondaryIListSweepSetup, SmuSecondaryVListSweepSetup>(
				iSweep, vSweep);
			iSweep.SmuDscr = vSweep.SmuDscr = smuDscr;
		}

		protected SecondaryIvListSweepSetup(SecondaryIvListSweepSetup x)
			: base(x)
		{
			pair = new SmuIvPair<SmuSecondaryListSweepSetup, SmuSecondaryIListSweepSetup, SmuSecondaryVListSweepSetup>(x.pair);
		}

		public SmuSecondaryListSweepSetup Sweep
		{
			get { return pair.Effective; }
			set { pair.Choose(value, "Not a sweep of this setup."); }
		}

		public SmuSecondaryIListSweepSetup ISweep
		{
			get { return pair.I; }
		}

		public SmuSecondaryVListSweepSetup VSweep
		{
			get { return pair.V; }
		}

		public void Disable()
		{
			pair.I.Enabled = false;
			pair.V.Enabled = false;
		}

		public override object Clone()
		{
			return new SecondaryIvListSweepSetup(this);
		}
	}

	// The sources of an I/V list sweep: the primary and the secondary list sweeps.
	public class IvListSweepSourceSetup : SweepSourceSetup<PrimaryIvListSweepSetup, SecondaryIvListSweepSetup>
	{
		public IvListSweepSourceSetup(ISetupContext context, PrimaryIvListSweepSetup primary, SecondaryIvListSweepSetup secondary)
			: base(context, primary, secondary)
		{
		}

		protected IvListSweepSourceSetup(IvListSweepSourceSetup x)
			: base(x)
		{
		}

		internal override int PrimaryCount
		{
			get { return Primary.Count; }
		}

		// The values of the secondary list, 1 when it is off.
		internal override int SecondaryCount
		{
			get { return Secondary.Sweep.Enabled ? Secondary.Sweep.Count : 1; }
		}

		public override object Clone()
		{
			return new IvListSweepSourceSetup(this);
		}
	}

	// The monitors of an I/V list sweep and the name of its time stamp datum.
	public class IvListSweepMonitorSetup : TimeStampedMonitorSetup
	{
		public IvListSweepMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected IvListSweepMonitorSetup(IvListSweepMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new IvListSweepMonitorSetup(this);
		}
	}

	// The timing of an I/V list sweep: the hold time before the first point, and the delay of each point.
	public class IvListSweepTimingSetup : Setup
	{
		private IQualifiedDouble holdTime;
		private QualifiedDoubleTable delayTime;
		private IQualifiedDouble delayTimeSclr;

		public IvListSweepTimingSetup(ISetupContext context)
			: base(context)
		{
			holdTime = Num.Q(0.0);
			delayTime = new QualifiedDoubleTable(new double[] { 0.0 }, new QualifiedDouble());
			delayTimeSclr = Num.Q(0.0);
		}

		protected IvListSweepTimingSetup(IvListSweepTimingSetup x)
			: base(x)
		{
			holdTime = x.holdTime;
			delayTime = x.delayTime;
			delayTimeSclr = x.delayTimeSclr;
		}

		public virtual IQualifiedDouble HoldTime
		{
			get { return holdTime; }
			set { holdTime = value; }
		}

		// The delays: its first row holds the delay of each point in turn.
		public virtual QualifiedDoubleTable DelayTime
		{
			get { return delayTime; }
			set { if (value == null) throw new ArgumentNullException("value"); delayTime = value; }
		}

		// One delay for every point.
		public virtual IQualifiedDouble DelayTimeSclr
		{
			get { return delayTimeSclr; }
			set { delayTimeSclr = value; }
		}

		public override object Clone()
		{
			return new IvListSweepTimingSetup(this);
		}
	}
}
