// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SPGU's
// port, bias, load, pulse, run control and ALWG setups. Plain data holders: they keep the state they are programmed to.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// The pulse types of an SPGU channel.
	public static class SpguPulseType
	{
		public static readonly IDescriptor TwoLevel = new Descriptor("2LEVEL");
		public static readonly IDescriptor ThreeLevel = new Descriptor("3LEVEL");
		public static readonly IDescriptorSet Set = Options.Set(TwoLevel, ThreeLevel);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// The modes of an SPGU channel's pulse switch.
	public static class PulseSwitchMode
	{
		public static readonly IDescriptor Disabled = new Descriptor("DISABLE");
		public static readonly IDescriptor Enabled = new Descriptor("ENABLE");
		public static readonly IDescriptorSet Set = Options.Set(Disabled, Enabled);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// The state of the pulse switch outside its pulse.
	public static class PulseSwitchNormalState
	{
		public static readonly IDescriptor Open = new Descriptor("OPEN");
		public static readonly IDescriptor Close = new Descriptor("CLOSE");
		public static readonly IDescriptorSet Set = Options.Set(Open, Close);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// How the SPGUs run: continuously, a count of pulses, or for a time.
	public static class RunType
	{
		public static readonly IDescriptor Continuous = new Descriptor("FREE RUN");
		public static readonly IDescriptor Burst = new Descriptor("COUNT");
		public static readonly IDescriptor Duration = new Descriptor("DURATION");
		public static readonly IDescriptorSet Set = Options.Set(Continuous, Burst, Duration);

		public static IDescriptor FindInSet(string name)
		{
			return Options.Find(name, Set);
		}
	}

	// Port.

	public class SpguPortSetup : ChannelUnitPortSetup
	{
		private SpguDescriptor spguDscr;

		public SpguPortSetup(ISetupContext context, SpguDescriptor spguDscr)
			: base(context)
		{
			if (spguDscr == null) throw new ArgumentNullException("spguDscr");
			this.spguDscr = spguDscr;
		}

		protected SpguPortSetup(SpguPortSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
		}

		public virtual SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				spguDscr = value;
			}
		}

		public override ResourceDescriptor ResDscr
		{
			get { return SpguDscr; }
			set { SpguDscr = (SpguDescriptor)value; }
		}

		public override object Clone()
		{
			return new SpguPortSetup(this);
		}
	}

	// Bias: the SPGU channel outputs pulses or an ALWG waveform.

	public abstract class SpguBiasSetup : Setup
	{
		private SpguDescriptor spguDscr;
		private bool sampling;

		protected SpguBiasSetup()
		{
			spguDscr = SpguDescriptor.CreateVirtual();
		}

		protected SpguBiasSetup(SpguBiasSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			sampling = x.sampling;
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set { spguDscr = value; }
		}

		public bool Sampling
		{
			get { return sampling; }
			set { sampling = value; }
		}
	}

	public class SpguVPulseBiasSetup : SpguBiasSetup
	{
		public SpguVPulseBiasSetup()
		{
		}

		protected SpguVPulseBiasSetup(SpguVPulseBiasSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguVPulseBiasSetup(this);
		}
	}

	public class SpguVAlwgBiasSetup : SpguBiasSetup
	{
		public SpguVAlwgBiasSetup()
		{
		}

		protected SpguVAlwgBiasSetup(SpguVAlwgBiasSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguVAlwgBiasSetup(this);
		}
	}

	public class SpguVBiasSetup : ChannelUnitBiasSetup
	{
		private SpguDescriptor spguDscr;
		private SpguVPulseBiasSetup pulseBias;
		private SpguVAlwgBiasSetup alwgBias;
		private SpguBiasSetup bias;
		private bool dependent;

		public SpguVBiasSetup(ISetupContext context, SpguDescriptor spguDscr, SpguVPulseBiasSetup pulseBias,
			SpguVAlwgBiasSetup alwgBias)
			: base(context)
		{
			if (spguDscr == null || pulseBias == null || alwgBias == null) throw new ArgumentNullException();
			this.pulseBias = pulseBias;
			this.alwgBias = alwgBias;
			bias = pulseBias;
			SpguDscr = spguDscr;
		}

		protected SpguVBiasSetup(SpguVBiasSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			pulseBias = (SpguVPulseBiasSetup)x.pulseBias.Clone();
			alwgBias = (SpguVAlwgBiasSetup)x.alwgBias.Clone();
			bias = x.bias == x.alwgBias ? (SpguBiasSetup)alwgBias : pulseBias;
			dependent = x.dependent;
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				spguDscr = pulseBias.SpguDscr = alwgBias.SpguDscr = value;
			}
		}

		public override ResourceDescriptor ResDscr
		{
			get { return SpguDscr; }
			set { SpguDscr = (SpguDescriptor)value; }
		}

		// The output in effect: PulseBias or AlwgBias.
		public SpguBiasSetup Bias
		{
			get { return bias; }
			set
			{
				if (value != pulseBias && value != alwgBias) throw new ArgumentException("Not an output of this bias.", "value");
				bias = value;
			}
		}

		public SpguVPulseBiasSetup PulseBias
		{
			get { return pulseBias; }
		}

		public SpguVAlwgBiasSetup AlwgBias
		{
			get { return alwgBias; }
		}

		public virtual SpguVPulseBiasSetup PulseBiasIO
		{
			get { return pulseBias; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (bias == pulseBias) bias = value;
				pulseBias = value;
			}
		}

		public virtual SpguVAlwgBiasSetup AlwgBiasIO
		{
			get { return alwgBias; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (bias == alwgBias) bias = value;
				alwgBias = value;
			}
		}

		public bool Dependent
		{
			get { return dependent; }
			set { dependent = value; }
		}

		public override object Clone()
		{
			return new SpguVBiasSetup(this);
		}
	}

	// Load: the impedance the SPGU channel drives.

	public class SpguLoadSetup : Setup
	{
		private SpguDescriptor spguDscr;
		private IQualifiedDouble load;

		public SpguLoadSetup(ISetupContext context, SpguDescriptor spguDscr)
			: base(context)
		{
			if (spguDscr == null) throw new ArgumentNullException("spguDscr");
			this.spguDscr = spguDscr;
			load = Num.Q(50.0);
		}

		protected SpguLoadSetup(SpguLoadSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			load = x.load;
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set { spguDscr = value; }
		}

		internal override ResourceDescriptor Unit
		{
			get { return spguDscr; }
		}

		// The load impedance, ohms.
		public virtual IQualifiedDouble Load
		{
			get { return load; }
			set { load = value; }
		}

		// Sets the load; SetupException out of 0.1 ohm to 1 Mohm.
		public void SetLoad(IQualifiedDouble value)
		{
			Load = SpguMath.InRange(value, 0.1, 1e6, "Load");
		}

		public override object Clone()
		{
			return new SpguLoadSetup(this);
		}
	}

	public class SpguLoadSetupSequence : SetupSequence<SpguLoadSetup>
	{
		public SpguLoadSetupSequence()
		{
		}

		public SpguLoadSetupSequence(SpguLoadSetup[] setups)
			: base(setups)
		{
		}

		protected SpguLoadSetupSequence(SpguLoadSetupSequence x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguLoadSetupSequence(this);
		}

		protected virtual SpguLoadSetup Create(ISetupContext context, SpguDescriptor spguDscr)
		{
			return new SpguLoadSetup(context, spguDscr);
		}

		protected sealed override SpguLoadSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			SpguDescriptor spgu = unit as SpguDescriptor;
			if (spgu == null) throw new ArgumentException("Not an SPGU: " + unit, "unit");
			return Create(context, spgu);
		}
	}

	// Pulse: the pulse sources and the pulse switch of an SPGU channel.

	public abstract class SpguPulseSourceSetup : Setup
	{
		private SpguDescriptor spguDscr;
		private bool enabled;
		private IQualifiedDouble @base;
		private IQualifiedDouble peak;
		private IQualifiedDouble delay;
		private IQualifiedDouble width;
		private IQualifiedDouble leading;
		private IQualifiedDouble trailing;

		protected SpguPulseSourceSetup(ISetupContext context, SpguDescriptor spguDscr, bool enabled)
			: base(context)
		{
			if (spguDscr == null) throw new ArgumentNullException("spguDscr");
			this.spguDscr = spguDscr;
			this.enabled = enabled;
			@base = Num.Q(0.0);
			peak = Num.Q(0.1);
			delay = Num.Q(0.0);
			width = Num.Q(1e-7);
			leading = Num.Q(2e-8);
			trailing = Num.Q(2e-8);
		}

		protected SpguPulseSourceSetup(SpguPulseSourceSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			enabled = x.enabled;
			@base = x.@base;
			peak = x.peak;
			delay = x.delay;
			width = x.width;
			leading = x.leading;
			trailing = x.trailing;
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set { spguDscr = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual IQualifiedDouble Base
		{
			get { return @base; }
			set { @base = value; }
		}

		public virtual IQualifiedDouble Peak
		{
			get { return peak; }
			set { peak = value; }
		}

		public virtual IQualifiedDouble Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		public virtual IQualifiedDouble Width
		{
			get { return width; }
			set { width = value; }
		}

		public virtual IQualifiedDouble Leading
		{
			get { return leading; }
			set { leading = value; }
		}

		public virtual IQualifiedDouble Trailing
		{
			get { return trailing; }
			set { trailing = value; }
		}

		// The setters that check the value: SetupException out of the SPGU's range.
		public void SetBase(IQualifiedDouble value)
		{
			Base = SpguMath.InRange(value, -40.0, 40.0, "Base");
		}

		public void SetPeak(IQualifiedDouble value)
		{
			Peak = SpguMath.InRange(value, -40.0, 40.0, "Peak");
		}

		public void SetDelay(IQualifiedDouble value)
		{
			Delay = SpguMath.InRange(value, 0.0, 10.0, "Delay");
		}

		public void SetWidth(IQualifiedDouble value)
		{
			Width = SpguMath.InRange(value, 1e-8, 10.0, "Width");
		}

		public void SetLeading(IQualifiedDouble value)
		{
			Leading = SpguMath.InRange(value, 8e-9, 0.4, "Leading");
		}

		public void SetTrailing(IQualifiedDouble value)
		{
			Trailing = SpguMath.InRange(value, 8e-9, 0.4, "Trailing");
		}
	}

	public class SpguPrimaryPulseSourceSetup : SpguPulseSourceSetup
	{
		public SpguPrimaryPulseSourceSetup(ISetupContext context, SpguDescriptor spguDscr)
			: base(context, spguDscr, true)
		{
		}

		protected SpguPrimaryPulseSourceSetup(SpguPrimaryPulseSourceSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguPrimaryPulseSourceSetup(this);
		}
	}

	// The second source of a three level pulse.
	public class SpguSecondaryPulseSourceSetup : SpguPulseSourceSetup
	{
		public SpguSecondaryPulseSourceSetup(ISetupContext context, SpguDescriptor spguDscr)
			: base(context, spguDscr, false)
		{
		}

		protected SpguSecondaryPulseSourceSetup(SpguSecondaryPulseSourceSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguSecondaryPulseSourceSetup(this);
		}
	}

	public class SpguPulseSwitchSetup : Setup
	{
		private SpguDescriptor spguDscr;
		private IDescriptor mode;
		private IQualifiedDouble delay;
		private IQualifiedDouble width;
		private IDescriptor normal;

		public SpguPulseSwitchSetup(ISetupContext context, SpguDescriptor spguDscr)
			: base(context)
		{
			if (spguDscr == null) throw new ArgumentNullException("spguDscr");
			this.spguDscr = spguDscr;
			mode = PulseSwitchMode.Disabled;
			delay = Num.Q(0.0);
			width = Num.Q(1e-7);
			normal = PulseSwitchNormalState.Open;
		}

		protected SpguPulseSwitchSetup(SpguPulseSwitchSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			mode = x.mode;
			delay = x.delay;
			width = x.width;
			normal = x.normal;
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set { spguDscr = value; }
		}

		public virtual bool Enabled
		{
			get { return mode == PulseSwitchMode.Enabled; }
		}

		public virtual IDescriptor Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public virtual IQualifiedDouble Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		public virtual IQualifiedDouble Width
		{
			get { return width; }
			set { width = value; }
		}

		public virtual IDescriptor Normal
		{
			get { return normal; }
			set { normal = value; }
		}

		public void SetDelay(IQualifiedDouble value)
		{
			Delay = SpguMath.InRange(value, 0.0, 10.0, "Delay");
		}

		public void SetWidth(IQualifiedDouble value)
		{
			Width = SpguMath.InRange(value, 1e-8, 10.0, "Width");
		}

		public override object Clone()
		{
			return new SpguPulseSwitchSetup(this);
		}
	}

	public class SpguPulseSetup : Setup
	{
		private SpguDescriptor spguDscr;
		private IDescriptor pulseType;
		private SpguPrimaryPulseSourceSetup primary;
		private SpguSecondaryPulseSourceSetup secondary;
		private SpguPulseSwitchSetup pulseSwitch;

		public SpguPulseSetup(ISetupContext context, SpguDescriptor spguDscr, SpguPrimaryPulseSourceSetup primary,
			SpguSecondaryPulseSourceSetup secondary, SpguPulseSwitchSetup pulseSwitch)
			: base(context)
		{
			if (spguDscr == null || primary == null || secondary == null || pulseSwitch == null)
				throw new ArgumentNullException();
			this.primary = primary;
			this.secondary = secondary;
			this.pulseSwitch = pulseSwitch;
			pulseType = SpguPulseType.TwoLevel;
			SpguDscr = spguDscr;
		}

		protected SpguPulseSetup(SpguPulseSetup x)
			: base(x)
		{
			spguDscr = x.spguDscr;
			pulseType = x.pulseType;
			primary = (SpguPrimaryPulseSourceSetup)x.primary.Clone();
			secondary = (SpguSecondaryPulseSourceSetup)x.secondary.Clone();
			pulseSwitch = (SpguPulseSwitchSetup)x.pulseSwitch.Clone();
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				spguDscr = primary.SpguDscr = secondary.SpguDscr = pulseSwitch.SpguDscr = value;
			}
		}

		internal override ResourceDescriptor Unit
		{
			get { return spguDscr; }
		}

		// The name of the channel's output datum.
		public string VName
		{
			get { return spguDscr.VName; }
		}

		// Two level (primary source only) or three level (both sources) pulses.
		public virtual IDescriptor PulseType
		{
			get { return pulseType; }
			set
			{
				pulseType = value;
				secondary.Enabled = value == SpguPulseType.ThreeLevel;
			}
		}

		public SpguPrimaryPulseSourceSetup Primary
		{
			get { return primary; }
		}

		public SpguSecondaryPulseSourceSetup Secondary
		{
			get { return secondary; }
		}

		public SpguPulseSwitchSetup PulseSwitch
		{
			get { return pulseSwitch; }
		}

		public override object Clone()
		{
			return new SpguPulseSetup(this);
		}
	}

	public class SpguPulseSetupSequence : SetupSequence<SpguPulseSetup>
	{
		public SpguPulseSetupSequence()
		{
		}

		public SpguPulseSetupSequence(SpguPulseSetup[] setups)
			: base(setups)
		{
		}

		protected SpguPulseSetupSequence(SpguPulseSetupSequence x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguPulseSetupSequence(this);
		}

		protected virtual SpguPulseSetup Create(ISetupContext context, SpguDescriptor spguDscr)
		{
			return new SpguPulseSetup(context, spguDscr, new SpguPrimaryPulseSourceSetup(context, spguDscr),
				new SpguSecondaryPulseSourceSetup(context, spguDscr), new SpguPulseSwitchSetup(context, spguDscr));
		}

		protected sealed override SpguPulseSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			SpguDescriptor spgu = unit as SpguDescriptor;
			if (spgu == null) throw new ArgumentException("Not an SPGU: " + unit, "unit");
			return Create(context, spgu);
		}
	}

	// Run control.

	public class SpguContinuousRunModeSetup : Setup
	{
		public SpguContinuousRunModeSetup(ISetupContext context)
			: base(context)
		{
		}

		protected SpguContinuousRunModeSetup(SpguContinuousRunModeSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new SpguContinuousRunModeSetup(this);
		}
	}

	public class SpguBurstRunModeSetup : Setup
	{
		private IQualifiedDouble count;

		public SpguBurstRunModeSetup(ISetupContext context)
			: base(context)
		{
			count = new IntegralQualifiedDouble(1);
		}

		protected SpguBurstRunModeSetup(SpguBurstRunModeSetup x)
			: base(x)
		{
			count = x.count;
		}

		// The number of pulses.
		public virtual IQualifiedDouble Count
		{
			get { return count; }
			set { count = value; }
		}

		public void SetCount(IQualifiedDouble value)
		{
			Count = SpguMath.InRange(value, 1.0, 1e6, "Count");
		}

		public override object Clone()
		{
			return new SpguBurstRunModeSetup(this);
		}
	}

	public class SpguDurationRunModeSetup : Setup
	{
		private IQualifiedDouble duration;

		public SpguDurationRunModeSetup(ISetupContext context)
			: base(context)
		{
			duration = Num.Q(1.0);
		}

		protected SpguDurationRunModeSetup(SpguDurationRunModeSetup x)
			: base(x)
		{
			duration = x.duration;
		}

		// The output time, seconds.
		public virtual IQualifiedDouble Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public void SetDuration(IQualifiedDouble value)
		{
			Duration = SpguMath.InRange(value, 1e-8, 31556926.0, "Duration");
		}

		public override object Clone()
		{
			return new SpguDurationRunModeSetup(this);
		}
	}

	public class SpguRunControlSetup : Setup
	{
		private SpguContinuousRunModeSetup continuous;
		private SpguBurstRunModeSetup burst;
		private SpguDurationRunModeSetup duration;
		private Setup effective;

		public SpguRunControlSetup(ISetupContext context, SpguContinuousRunModeSetup continuous, SpguBurstRunModeSetup burst,
			SpguDurationRunModeSetup duration)
			: base(context)
		{
			if (continuous == null || burst == null || duration == null) throw new ArgumentNullException();
			this.continuous = continuous;
			this.burst = burst;
			this.duration = duration;
			effective = continuous;
		}

		protected SpguRunControlSetup(SpguRunControlSetup x)
			: base(x)
		{
			continuous = (SpguContinuousRunModeSetup)x.continuous.Clone();
			burst = (SpguBurstRunModeSetup)x.burst.Clone();
			duration = (SpguDurationRunModeSetup)x.duration.Clone();
			effective = x.effective == x.burst ? (Setup)burst : x.effective == x.duration ? (Setup)duration : continuous;
		}

		public SpguContinuousRunModeSetup Continuous
		{
			get { return continuous; }
		}

		public SpguBurstRunModeSetup Burst
		{
			get { return burst; }
		}

		public SpguDurationRunModeSetup Duration
		{
			get { return duration; }
		}

		// The run mode in effect: Continuous, Burst or Duration.
		public Setup Effective
		{
			get { return effective; }
			set
			{
				if (value != continuous && value != burst && value != duration)
					throw new ArgumentException("Not a run mode of this setup.", "value");
				effective = value;
			}
		}

		public IDescriptor Type
		{
			get { return effective == burst ? RunType.Burst : effective == duration ? RunType.Duration : RunType.Continuous; }
		}

		public override object Clone()
		{
			return new SpguRunControlSetup(this);
		}
	}

	// Multi channel SPGU setups.

	public class MultiChannelSpguLoadSetup : Setup
	{
		private SpguLoadSetupSequence sequence;

		public MultiChannelSpguLoadSetup(ISetupContext context, SpguLoadSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
		}

		protected MultiChannelSpguLoadSetup(MultiChannelSpguLoadSetup x)
			: base(x)
		{
			sequence = (SpguLoadSetupSequence)x.sequence.Clone();
		}

		public SpguLoadSetupSequence Sequence
		{
			get { return sequence; }
		}

		public override object Clone()
		{
			return new MultiChannelSpguLoadSetup(this);
		}
	}

	public class MultiChannelSpguPulseSetup : Setup
	{
		private SpguPulseSetupSequence sequence;
		private IQualifiedDouble period;

		public MultiChannelSpguPulseSetup(ISetupContext context, SpguPulseSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
			period = Num.Q(1e-6);
		}

		protected MultiChannelSpguPulseSetup(MultiChannelSpguPulseSetup x)
			: base(x)
		{
			sequence = (SpguPulseSetupSequence)x.sequence.Clone();
			period = x.period;
		}

		public SpguPulseSetupSequence Sequence
		{
			get { return sequence; }
		}

		// The pulse period of all the channels, seconds.
		public virtual IQualifiedDouble Period
		{
			get { return period; }
			set { period = value; }
		}

		public void SetPeriod(IQualifiedDouble value)
		{
			Period = SpguMath.InRange(value, 2e-8, 10.0, "Period");
		}

		public override object Clone()
		{
			return new MultiChannelSpguPulseSetup(this);
		}
	}

	public class MultiChannelSpguAlwgSetup : Setup
	{
		public MultiChannelSpguAlwgSetup(ISetupContext context)
			: base(context)
		{
		}

		protected MultiChannelSpguAlwgSetup(MultiChannelSpguAlwgSetup x)
			: base(x)
		{
		}

		// The number of channels with a waveform.
		public virtual int Count
		{
			get { return 0; }
		}

		// Brings the waveform's channels into the order of the ALWG biases.
		public virtual void Align(MultiChannelBiasSetup bias)
		{
		}

		// Checks the setup before it is run.
		public virtual void Inspect()
		{
		}

		// Programs the waveform.
		protected virtual void SetupWaveform()
		{
		}

		// The channel of an SPGU of the context's instrument; ArgumentException for a unit it does not have.
		protected Intrinsics.SecuredSpgu SecureSpgu(SpguDescriptor spgu)
		{
			if (spgu == null) throw new ArgumentNullException("spgu");
			if (!Context.Configuration.Map.GetSpguDescriptors().Contains(spgu))
				throw new ArgumentException("Not an SPGU of the instrument: " + spgu.Name, "spgu");
			return new Intrinsics.SecuredSpgu(spgu);
		}

		public override void SetUp()
		{
			SetupWaveform();
		}

		public override object Clone()
		{
			return new MultiChannelSpguAlwgSetup(this);
		}
	}

	public class MultiChannelSpguSetup : Setup
	{
		private SpguRunControlSetup runControl;
		private MultiChannelSpguLoadSetup load;
		private MultiChannelSpguPulseSetup pulse;
		private MultiChannelSpguAlwgSetup alwg;

		public MultiChannelSpguSetup(ISetupContext context, SpguRunControlSetup runControl, MultiChannelSpguLoadSetup load,
			MultiChannelSpguPulseSetup pulse, MultiChannelSpguAlwgSetup alwg)
			: base(context)
		{
			if (runControl == null || load == null || pulse == null || alwg == null) throw new ArgumentNullException();
			this.runControl = runControl;
			this.load = load;
			this.pulse = pulse;
			this.alwg = alwg;
		}

		protected MultiChannelSpguSetup(MultiChannelSpguSetup x)
			: base(x)
		{
			runControl = (SpguRunControlSetup)x.runControl.Clone();
			load = (MultiChannelSpguLoadSetup)x.load.Clone();
			pulse = (MultiChannelSpguPulseSetup)x.pulse.Clone();
			alwg = (MultiChannelSpguAlwgSetup)x.alwg.Clone();
		}

		public SpguRunControlSetup RunControl
		{
			get { return runControl; }
		}

		public MultiChannelSpguLoadSetup Load
		{
			get { return load; }
		}

		public MultiChannelSpguPulseSetup Pulse
		{
			get { return pulse; }
		}

		public MultiChannelSpguAlwgSetup Alwg
		{
			get { return alwg; }
		}

		// Gives each SPGU bias of the measurement a load and a pulse setup, and drops those of other units.
		public void UpdateUnit(MultiChannelBiasSetup bias)
		{
			if (bias == null) throw new ArgumentNullException("bias");
			List<SpguDescriptor> units = new List<SpguDescriptor>();
			foreach (ChannelUnitBiasSetup setup in bias.Sequence)
			{
				SpguVBiasSetup spgu = setup as SpguVBiasSetup;
				if (spgu != null) units.Add(spgu.SpguDscr);
			}
			for (int i = load.Sequence.Count - 1; i >= 0; i--)
			{
				if (!units.Contains(load.Sequence[i].SpguDscr)) load.Sequence.RemoveAt(i);
			}
			for (int i = pulse.Sequence.Count - 1; i >= 0; i--)
			{
				if (!units.Contains(pulse.Sequence[i].SpguDscr)) pulse.Sequence.RemoveAt(i);
			}
			foreach (SpguDescriptor unit in units)
			{
				if (!load.Sequence.Contains(unit)) load.Sequence.Add(unit);
				if (!pulse.Sequence.Contains(unit)) pulse.Sequence.Add(unit);
			}
		}

		// Orders the load, pulse and ALWG setups as the SPGU biases are.
		public void Align(MultiChannelBiasSetup bias)
		{
			if (bias == null) throw new ArgumentNullException("bias");
			UpdateUnit(bias);
			int next = 0;
			foreach (ChannelUnitBiasSetup setup in bias.Sequence)
			{
				SpguVBiasSetup spgu = setup as SpguVBiasSetup;
				if (spgu == null) continue;
				int index = load.Sequence.IndexOf(spgu.SpguDscr);
				if (index >= 0 && index != next) load.Sequence.Move(index, next);
				index = pulse.Sequence.IndexOf(spgu.SpguDscr);
				if (index >= 0 && index != next) pulse.Sequence.Move(index, next);
				next++;
			}
			alwg.Align(bias);
		}

		// The output time of a run, seconds: the pulse count x the period (COUNT), the duration (DURATION), one period
		// (FREE RUN).
		public double GetDuration()
		{
			double period = Num.V(pulse.Period);
			if (runControl.Effective == runControl.Burst) return Num.V(runControl.Burst.Count) * period;
			if (runControl.Effective == runControl.Duration) return Num.V(runControl.Duration.Duration);
			return period;
		}

		public override void SetUp()
		{
			alwg.SetUp();
		}

		public override object Clone()
		{
			return new MultiChannelSpguSetup(this);
		}
	}

	internal static class SpguMath
	{
		// The value when it is min to max; SetupException otherwise.
		public static IQualifiedDouble InRange(IQualifiedDouble value, double min, double max, string name)
		{
			if (value == null) throw new ArgumentNullException("value");
			double v = value.Value;
			if (double.IsNaN(v) || v < min || v > max)
				throw new Spa.Primitives.ServiceInterface.SetupException(string.Format(
					System.Globalization.CultureInfo.InvariantCulture, "{0}: {1} is out of {2} to {3}.", name, v, min, max));
			return value;
		}
	}
}
