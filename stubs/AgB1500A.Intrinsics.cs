// Stand-in for the B1500A instrument's intrinsic settings and commands (Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics):
// the fixed options of its settings (switch, SMU and CMU ranging, sweep mode, ADC type) as descriptors, and the SPGU's ALWG
// commands that setups write to the command I/O. Each option is one object: the setups' defaults and option sets are these
// same objects, so that a setting compares equal to them. Written from how the primitive tests plug-in calls it.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics
{
	// An option of an intrinsic setting; FindInSet-style look-ups return null for a text that names no option.
	public abstract class IntrinsicDescriptor : Descriptor
	{
		protected IntrinsicDescriptor(string name)
			: base(name)
		{
		}

		protected static IDescriptorSet MakeSet(params IDescriptor[] items)
		{
			DescriptorSet set = new DescriptorSet();
			foreach (IDescriptor item in items) set.Add(item);
			return set;
		}

		protected static T Find<T>(string name, IDescriptorSet set)
			where T : class, IDescriptor
		{
			return DescriptorFinder.Find(name, set) as T;
		}
	}

	// On or off: filters, auto zero, bias retention, the SPGU's pulse switch.
	public sealed class Switch : IntrinsicDescriptor
	{
		public static readonly Switch On = new Switch("ON");
		public static readonly Switch Off = new Switch("OFF");
		public static readonly IDescriptorSet Set = MakeSet(On, Off);

		private Switch(string name)
			: base(name)
		{
		}

		public static Switch FindInSet(string name)
		{
			return Find<Switch>(name, Set);
		}
	}

	// The SMU's measurement ranging: the mode, the range boundaries of voltage and current, the current range rating.
	public static class SmuRanging
	{
		public sealed class Mode : IntrinsicDescriptor
		{
			public static readonly Mode Auto = new Mode("AUTO");
			public static readonly Mode Limited = new Mode("LIMITED");
			public static readonly Mode Fixed = new Mode("FIXED");
			public static readonly IDescriptorSet Set = MakeSet(Auto, Limited, Fixed);

			private Mode(string name)
				: base(name)
			{
			}

			public static Mode FindInSet(string name)
			{
				return Find<Mode>(name, Set);
			}
		}

		public sealed class VBoundary : IntrinsicDescriptor
		{
			public static readonly IDescriptorSet Set = MakeSet(
				new VBoundary("0.5V"), new VBoundary("2V"), new VBoundary("5V"), new VBoundary("20V"),
				new VBoundary("40V"), new VBoundary("100V"));

			private VBoundary(string name)
				: base(name)
			{
			}

			public static VBoundary FindInSet(string name)
			{
				return Find<VBoundary>(name, Set);
			}
		}

		public sealed class IBoundary : IntrinsicDescriptor
		{
			public static readonly IDescriptorSet Set = MakeSet(
				new IBoundary("1nA"), new IBoundary("10nA"), new IBoundary("100nA"), new IBoundary("1uA"),
				new IBoundary("10uA"), new IBoundary("100uA"), new IBoundary("1mA"), new IBoundary("10mA"),
				new IBoundary("100mA"));

			private IBoundary(string name)
				: base(name)
			{
			}

			public static IBoundary FindInSet(string name)
			{
				return Find<IBoundary>(name, Set);
			}
		}

		// How the current range is chosen from the measured value: as is (net), or scaled by the rating coefficient.
		public sealed class IRating : IntrinsicDescriptor
		{
			public static readonly IRating Net = new IRating("NET");
			public static readonly IRating GreaterThan = new IRating("GT");
			public static readonly IRating LessThan = new IRating("LT");
			public static readonly IDescriptorSet Set = MakeSet(Net, GreaterThan, LessThan);

			private IRating(string name)
				: base(name)
			{
			}

			public static IRating FindInSet(string name)
			{
				return Find<IRating>(name, Set);
			}
		}
	}

	// The CMU's measurement ranging mode.
	public static class CmuRanging
	{
		public sealed class Mode : IntrinsicDescriptor
		{
			public static readonly Mode Auto = new Mode("AUTO");
			public static readonly Mode Fixed = new Mode("FIXED");
			public static readonly IDescriptorSet Set = MakeSet(Auto, Fixed);

			private Mode(string name)
				: base(name)
			{
			}

			public static Mode FindInSet(string name)
			{
				return Find<Mode>(name, Set);
			}
		}
	}

	// The sweep's locus: single (start to stop) or double (start to stop and back).
	public sealed class SweepMode : IntrinsicDescriptor
	{
		public static readonly SweepMode Single = new SweepMode("SINGLE");
		public static readonly SweepMode Double = new SweepMode("DOUBLE");
		public static readonly IDescriptorSet Loci = MakeSet(Single, Double);
		// The scales of a sweep: the primitive setups' SweepScale options.
		public static readonly IDescriptorSet Scales = Primitives.SweepScale.Set;

		private SweepMode(string name)
			: base(name)
		{
		}

		public static SweepMode FindInLoci(string name)
		{
			return Find<SweepMode>(name, Loci);
		}
	}

	// What the sweep sources output after the sweep: their start or their stop value.
	public sealed class PostSweepOutput : IntrinsicDescriptor
	{
		public static readonly PostSweepOutput Start = new PostSweepOutput("START");
		public static readonly PostSweepOutput Stop = new PostSweepOutput("STOP");
		public static readonly IDescriptorSet Set = MakeSet(Start, Stop);

		private PostSweepOutput(string name)
			: base(name)
		{
		}

		public static PostSweepOutput FindInSet(string name)
		{
			return Find<PostSweepOutput>(name, Set);
		}
	}

	// The ADC an SMU measures with: high speed or high resolution.
	public sealed class AdcType : IntrinsicDescriptor
	{
		public static readonly AdcType HighSpeed = new AdcType("HSADC");
		public static readonly AdcType HighResolution = new AdcType("HRADC");
		public static readonly IDescriptorSet Set = MakeSet(HighSpeed, HighResolution);

		private AdcType(string name)
			: base(name)
		{
		}

		public static AdcType FindInSet(string name)
		{
			return Find<AdcType>(name, Set);
		}
	}

	// The instrument channel a command addresses: the channel of a configured unit, and its number in the commands
	// (0 when the channel is not numbered).
	public sealed class Channel
	{
		private readonly ResourceDescriptor unit;
		private readonly int number;

		public Channel(ResourceDescriptor unit)
			: this(unit, 0)
		{
		}

		public Channel(ResourceDescriptor unit, int number)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			this.unit = unit;
			this.number = number;
		}

		public ResourceDescriptor Unit
		{
			get { return unit; }
		}

		public int Number
		{
			get { return number; }
		}

		public override string ToString()
		{
			return unit.Name;
		}
	}

	// An SPGU that a setup has secured for its commands: the unit and its channel.
	public sealed class SecuredSpgu
	{
		private readonly SpguDescriptor spguDscr;
		private readonly Channel channel;

		public SecuredSpgu(SpguDescriptor spguDscr)
		{
			if (spguDscr == null) throw new ArgumentNullException("spguDscr");
			this.spguDscr = spguDscr;
			channel = new Channel(spguDscr);
		}

		public SpguDescriptor SpguDscr
		{
			get { return spguDscr; }
		}

		public Channel Channel
		{
			get { return channel; }
		}
	}

	// ALW: the ALWG pattern data of a channel.
	public sealed class Alw
	{
		private Channel channel;
		private byte[] patterns;

		public Channel Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		public byte[] Patterns
		{
			get { return patterns; }
			set { patterns = value; }
		}
	}

	// ODSW: whether a channel's pulse switch is used with the ALWG waveform.
	public sealed class Odsw
	{
		private Channel channel;
		private Switch enabled = Switch.Off;

		public Channel Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		public Switch Enabled
		{
			get { return enabled; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				enabled = value;
			}
		}
	}

	// ALS: the ALWG sequence data that all the channels play.
	public sealed class Als
	{
		private byte[] sequence;

		public byte[] Sequence
		{
			get { return sequence; }
			set { sequence = value; }
		}
	}
}
