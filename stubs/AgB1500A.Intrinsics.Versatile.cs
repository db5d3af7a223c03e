// Stand-in for the B1500A instrument's command set as direct control uses it (Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics)
// and for the generic instrument instructions (Agilent.B1500.Instrumentation.Models.Generic.Intrinsics): the FLEX commands a
// direct control procedure may give (CN, CL, DV, DI) with the parameters each takes, and the units as the commands address
// them, by channel number (the unit's place in the instrument's configuration, from 1).
// Written from how the primitive tests plug-in calls them.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Generic.Intrinsics
{
	// The parameters of an instruction, of the types its command takes in order; sealed once complete.
	public class ParameterList
	{
		public enum ParameterType
		{
			Command,
			Descriptor,
			Integer,
			Real
		}

		private readonly string command;
		private readonly ParameterType[] types;
		private readonly int required;
		private readonly bool repeatsLast;
		private readonly List<object> values = new List<object>();
		private bool sealedList;

		// The command takes the types in order, the first required of them at least; with repeatsLast, the last type
		// any number of times more.
		public ParameterList(string command, ParameterType[] types, int required, bool repeatsLast)
		{
			if (command == null || types == null) throw new ArgumentNullException();
			this.command = command;
			this.types = (ParameterType[])types.Clone();
			this.required = required;
			this.repeatsLast = repeatsLast;
		}

		protected ParameterList(ParameterList x)
			: this(x.command, x.types, x.required, x.repeatsLast)
		{
			values.AddRange(x.values);
			sealedList = x.sealedList;
		}

		public int Count
		{
			get { return values.Count; }
		}

		public object this[int index]
		{
			get { return values[index]; }
		}

		public bool Sealed
		{
			get { return sealedList; }
		}

		// The type of the parameter to add next; CommandParameterException when the command takes no more.
		public ParameterType NextType
		{
			get
			{
				int i = values.Count;
				if (i < types.Length) return types[i];
				if (repeatsLast && types.Length > 0) return types[types.Length - 1];
				throw new CommandParameterException(command, "takes at most " + types.Length + " parameters");
			}
		}

		public void Add(string value)
		{
			Append(value, ParameterType.Command, ParameterType.Descriptor);
		}

		public void Add(int value)
		{
			Append(value, ParameterType.Integer, ParameterType.Integer);
		}

		public void Add(double value)
		{
			Append(value, ParameterType.Real, ParameterType.Real);
		}

		public void Clear()
		{
			values.Clear();
			sealedList = false;
		}

		// Completes the list; CommandParameterException when a required parameter is missing.
		public void Seal()
		{
			if (values.Count < required)
			{
				throw new CommandParameterException(command, "takes at least " + required + " parameters");
			}
			sealedList = true;
		}

		public ParameterList Clone()
		{
			return new ParameterList(this);
		}

		private void Append(object value, ParameterType type, ParameterType other)
		{
			if (value == null) throw new ArgumentNullException("value");
			if (sealedList) throw new InvalidOperationException("The parameters of " + command + " are sealed.");
			ParameterType next = NextType;
			if (next != type && next != other)
			{
				throw new CommandParameterException(command, "takes a parameter of type " + next + " at " + (values.Count + 1));
			}
			values.Add(value);
		}
	}

	// A command to the instrument: its mnemonic and its parameters.
	public class Instruction
	{
		private readonly string mnemonic;
		private readonly ParameterList parameters;

		public Instruction(string mnemonic, ParameterList parameters)
		{
			if (mnemonic == null || parameters == null) throw new ArgumentNullException();
			this.mnemonic = mnemonic;
			this.parameters = parameters;
		}

		public string Mnemonic
		{
			get { return mnemonic; }
		}

		public ParameterList Parameters
		{
			get { return parameters; }
		}

		public Instruction Clone()
		{
			return new Instruction(mnemonic, parameters.Clone());
		}
	}

	// Parameters a command does not take.
	public class CommandParameterException : Agilent.B1500.Nls.NlsException
	{
		public CommandParameterException(string command, string message)
			: base(command + " " + message + ".")
		{
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics
{
	// The FLEX commands of direct control. CN and CL take channel numbers (none: every channel); DV and DI take the
	// channel, the output range, the output value, then optionally the compliance, its polarity and its range.
	public sealed class VersatileCommandSet : IntrinsicDescriptor
	{
		private static readonly ParameterList.ParameterType[] channels = { ParameterList.ParameterType.Integer };
		private static readonly ParameterList.ParameterType[] force =
		{
			ParameterList.ParameterType.Integer, ParameterList.ParameterType.Integer, ParameterList.ParameterType.Real,
			ParameterList.ParameterType.Real, ParameterList.ParameterType.Integer, ParameterList.ParameterType.Integer
		};

		public static readonly VersatileCommandSet CN = new VersatileCommandSet("CN", channels, 0, true);
		public static readonly VersatileCommandSet CL = new VersatileCommandSet("CL", channels, 0, true);
		public static readonly VersatileCommandSet DV = new VersatileCommandSet("DV", force, 3, false);
		public static readonly VersatileCommandSet DI = new VersatileCommandSet("DI", force, 3, false);
		public static readonly IDescriptorSet Set = MakeSet(CN, CL, DV, DI);

		private readonly ParameterList.ParameterType[] types;
		private readonly int required;
		private readonly bool repeatsLast;

		private VersatileCommandSet(string name, ParameterList.ParameterType[] types, int required, bool repeatsLast)
			: base(name)
		{
			this.types = types;
			this.required = required;
			this.repeatsLast = repeatsLast;
		}

		public static VersatileCommandSet FindInSet(string name)
		{
			return Find<VersatileCommandSet>(name, Set);
		}

		// A new instruction of this command, with no parameters yet.
		public Instruction CreateInstruction()
		{
			return new Instruction(Name, new ParameterList(Name, types, required, repeatsLast));
		}
	}

	// A unit as the commands address it: by its channel.
	public abstract class ChannelUnit
	{
		private readonly Channel channel;

		protected ChannelUnit(ResourceDescriptor unit, int number)
		{
			channel = new Channel(unit, number);
		}

		public Channel Channel
		{
			get { return channel; }
		}

		// The unit of the context's instrument, numbered by its place in the configuration (from 1);
		// ArgumentOutOfRangeException when the instrument has no such unit.
		internal static ChannelUnit Map(ISetupContext context, ResourceDescriptor unit)
		{
			int number = context.Configuration.Map.GetResourceDescriptors().IndexOf(unit) + 1;
			if (number < 1) throw new ArgumentOutOfRangeException("unit", unit, "No such unit in the instrument.");
			return Create(context, number);
		}

		// The unit numbered so; ArgumentOutOfRangeException when the instrument has no such channel.
		internal static ChannelUnit Create(ISetupContext context, int number)
		{
			ResourceDescriptorList<ResourceDescriptor> units = context.Configuration.Map.GetResourceDescriptors();
			if (number < 1 || number > units.Count) throw new ArgumentOutOfRangeException("number", number, "No such channel.");
			ResourceDescriptor unit = units[number - 1];
			if (unit is CmuDescriptor) return new Cmu(unit, number);
			if (unit is SpguDescriptor) return new Spgu(unit, number);
			return new Smu(unit, number);
		}
	}

	public sealed class Smu : ChannelUnit
	{
		public Smu(ResourceDescriptor unit, int number)
			: base(unit, number)
		{
		}
	}

	public sealed class Cmu : ChannelUnit
	{
		public Cmu(ResourceDescriptor unit, int number)
			: base(unit, number)
		{
		}
	}

	public sealed class Spgu : ChannelUnit
	{
		public Spgu(ResourceDescriptor unit, int number)
			: base(unit, number)
		{
		}
	}
}
