// Stand-in for the B1500A instrument's direct control setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the
// procedure (a sequence of FLEX commands, each enabled or not, with its instruction's parameters) and the monitor (a sequence
// of observables, each a named reading of a unit: an SMU's V or I, a CMU's Cp or G). A sequence creates its items through
// its CreateSetup hook, so the items are the plug-in's scripts. Written from how the primitive tests plug-in calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// One command of a direct control procedure. The instruction holds the parameters evaluated for the command.
	public class CommandSetup : Setup
	{
		private VersatileCommandSet mnemonic;
		private Instruction instruction;
		private bool enabled;

		public CommandSetup(ISetupContext context)
			: base(context)
		{
			enabled = true;
		}

		protected CommandSetup(CommandSetup x)
			: base(x)
		{
			mnemonic = x.mnemonic;
			instruction = x.instruction == null ? null : x.instruction.Clone();
			enabled = x.enabled;
		}

		// The command; setting it starts a new instruction with no parameters.
		public VersatileCommandSet Mnemonic
		{
			get { return mnemonic; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				mnemonic = value;
				instruction = value.CreateInstruction();
			}
		}

		// The instruction of the command; null while the command is not given.
		public Instruction Instruction
		{
			get { return instruction; }
		}

		// Whether the procedure gives this command.
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public override object Clone()
		{
			return new CommandSetup(this);
		}

		// NoCommandException when the command is not given.
		public void Verify()
		{
			if (mnemonic == null) throw new NoCommandException();
		}

		// The unit of the context's instrument as the commands address it; ArgumentOutOfRangeException when the
		// instrument has no such unit.
		public ChannelUnit MapInCtxt(ResourceDescriptor unit)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			return ChannelUnit.Map(Context, unit);
		}
	}

	// The commands of a procedure, in order.
	public class CommandSetupSequence : ICloneable, IEnumerable<CommandSetup>
	{
		private readonly List<CommandSetup> items;
		private ISetupContext context;

		public CommandSetupSequence()
		{
			items = new List<CommandSetup>();
			context = new NullSetupContext();
		}

		public CommandSetupSequence(CommandSetup[] setups)
			: this()
		{
			if (setups == null) throw new ArgumentNullException("setups");
			items.AddRange(setups);
		}

		protected CommandSetupSequence(CommandSetupSequence x)
		{
			if (x == null) throw new ArgumentNullException("x");
			items = new List<CommandSetup>();
			foreach (CommandSetup item in x.items) items.Add((CommandSetup)item.Clone());
			context = x.context;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public CommandSetup this[int index]
		{
			get { return items[index]; }
		}

		// The context the sequence creates its commands for: its procedure's function's.
		public ISetupContext Context
		{
			get { return context; }
			internal set { context = value ?? new NullSetupContext(); }
		}

		// Appends a new command and returns it.
		public CommandSetup Add()
		{
			CommandSetup setup = CreateSetup();
			items.Add(setup);
			return setup;
		}

		public void Clear()
		{
			items.Clear();
		}

		public CommandSetup[] ToArray()
		{
			return items.ToArray();
		}

		public IEnumerator<CommandSetup> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public virtual object Clone()
		{
			return new CommandSetupSequence(this);
		}

		protected virtual CommandSetup CreateSetup()
		{
			return new CommandSetup(context);
		}
	}

	// The procedure of direct control: its commands, whether the outputs are kept after the measurement (bias
	// retention) and whether the setup may be a primary setup.
	public class VersatileProcedureSetup : Setup
	{
		private CommandSetupSequence sequence;
		private IDescriptor biasRetention;
		private Switch primarySetup;

		public VersatileProcedureSetup(ISetupContext context, CommandSetupSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			biasRetention = Switch.Off;
			primarySetup = Switch.Off;
		}

		protected VersatileProcedureSetup(VersatileProcedureSetup x)
			: base(x)
		{
			sequence = (CommandSetupSequence)x.sequence.Clone();
			biasRetention = x.biasRetention;
			primarySetup = x.primarySetup;
		}

		public CommandSetupSequence Sequence
		{
			get { return sequence; }
		}

		// The sequence's commands, for serialization.
		public virtual CommandSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				ISetupContext commands = sequence.Context;
				sequence = CreateSequence(value);
				sequence.Context = commands;
			}
		}

		// ON or OFF.
		public virtual IDescriptor BiasRetention
		{
			get { return biasRetention; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				biasRetention = value;
			}
		}

		public Switch PrimarySetup
		{
			get { return primarySetup; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				primarySetup = value;
			}
		}

		public override object Clone()
		{
			return new VersatileProcedureSetup(this);
		}

		// BiasRetentionOutOfOptionsException when the bias retention is not ON or OFF.
		public void Verify()
		{
			if (!Switch.Set.Contains(biasRetention))
			{
				throw new BiasRetentionOutOfOptionsException(biasRetention.ToString(), Switch.Set);
			}
		}

		protected virtual CommandSetupSequence CreateSequence(CommandSetup[] setups)
		{
			return new CommandSetupSequence(setups);
		}
	}

	// What an observable of direct control reads: an SMU's voltage or current, a CMU's parallel capacitance or conductance.
	public sealed class VersatileObservableType : IntrinsicDescriptor
	{
		public static readonly VersatileObservableType V = new VersatileObservableType("V", 0, false);
		public static readonly VersatileObservableType I = new VersatileObservableType("I", 1, false);
		public static readonly VersatileObservableType Cp = new VersatileObservableType("Cp", 2, true);
		public static readonly VersatileObservableType G = new VersatileObservableType("G", 3, true);
		public static readonly IDescriptorSet Set = MakeSet(V, I, Cp, G);

		private readonly int code;
		private readonly bool cmu;

		private VersatileObservableType(string name, int code, bool cmu)
			: base(name)
		{
			this.code = code;
			this.cmu = cmu;
		}

		public int Code
		{
			get { return code; }
		}

		public static VersatileObservableType FindInSet(string name)
		{
			return Find<VersatileObservableType>(name, Set);
		}

		public static VersatileObservableType FindInSet(int code)
		{
			for (int i = 0; i < Set.Count; i++)
			{
				VersatileObservableType type = (VersatileObservableType)Set[i];
				if (type.code == code) return type;
			}
			return null;
		}

		// Whether a unit has this observable: V and I an SMU, Cp and G a CMU.
		public bool Fits(ResourceDescriptor unit)
		{
			return cmu ? unit is CmuDescriptor : unit is SmuDescriptor;
		}
	}

	// One observable: what is read of a unit, under a name (empty: not read).
	public class VersatileObservableSetup : Setup
	{
		private ResourceDescriptor unit;
		private VersatileObservableType type;
		private string name;

		public VersatileObservableSetup(ISetupContext context, ResourceDescriptor unit)
			: base(context)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			this.unit = unit;
			type = unit is CmuDescriptor ? VersatileObservableType.Cp : VersatileObservableType.I;
			name = string.Empty;
		}

		protected VersatileObservableSetup(VersatileObservableSetup x)
			: base(x)
		{
			unit = x.unit;
			type = x.type;
			name = x.name;
		}

		public new ResourceDescriptor Unit
		{
			get { return unit; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				unit = value;
			}
		}

		public VersatileObservableType Type
		{
			get { return type; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				type = value;
			}
		}

		// The name of the datum read.
		public virtual string Name
		{
			get { return name; }
			set { name = value ?? string.Empty; }
		}

		public override object Clone()
		{
			return new VersatileObservableSetup(this);
		}
	}

	// The observables of a monitor, in order.
	public class VersatileObservableSetupSequnece : ICloneable, IEnumerable<VersatileObservableSetup>
	{
		private readonly List<VersatileObservableSetup> items;

		public VersatileObservableSetupSequnece()
		{
			items = new List<VersatileObservableSetup>();
		}

		public VersatileObservableSetupSequnece(VersatileObservableSetup[] setups)
			: this()
		{
			if (setups == null) throw new ArgumentNullException("setups");
			items.AddRange(setups);
		}

		protected VersatileObservableSetupSequnece(VersatileObservableSetupSequnece x)
		{
			if (x == null) throw new ArgumentNullException("x");
			items = new List<VersatileObservableSetup>();
			foreach (VersatileObservableSetup item in x.items) items.Add((VersatileObservableSetup)item.Clone());
		}

		public int Count
		{
			get { return items.Count; }
		}

		public VersatileObservableSetup this[int index]
		{
			get { return items[index]; }
		}

		// Appends a new observable (of a virtual SMU until its unit is set) and returns it.
		public VersatileObservableSetup Add()
		{
			VersatileObservableSetup setup = CreateSetup(SmuDescriptor.CreateVirtual());
			items.Add(setup);
			return setup;
		}

		public void Clear()
		{
			items.Clear();
		}

		public VersatileObservableSetup[] ToArray()
		{
			return items.ToArray();
		}

		public IEnumerator<VersatileObservableSetup> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public virtual object Clone()
		{
			return new VersatileObservableSetupSequnece(this);
		}

		protected virtual VersatileObservableSetup CreateSetup(ResourceDescriptor unit)
		{
			return new VersatileObservableSetup(new NullSetupContext(), unit);
		}
	}

	// The monitor of direct control: the observables read after the procedure, and the names of the index and the
	// time stamp data (empty: none). The units observed are the candidates the owner tells, by default the port's.
	public class VersatileMonitorSetup : Setup
	{
		public delegate ResourceDescriptorSet CandidatesQuery();

		private VersatileObservableSetupSequnece sequence;
		private string indexName;
		private string timeStampName;
		private CandidatesQuery queryCandidates;
		private MultiChannelPortSetup port;

		public VersatileMonitorSetup(ISetupContext context, VersatileObservableSetupSequnece sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			indexName = string.Empty;
			timeStampName = string.Empty;
		}

		protected VersatileMonitorSetup(VersatileMonitorSetup x)
			: base(x)
		{
			sequence = (VersatileObservableSetupSequnece)x.sequence.Clone();
			indexName = x.indexName;
			timeStampName = x.timeStampName;
		}

		public VersatileObservableSetupSequnece Sequence
		{
			get { return sequence; }
		}

		// The sequence's observables, for serialization.
		public virtual VersatileObservableSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				sequence = CreateSequence(value);
			}
		}

		public string IndexName
		{
			get { return indexName; }
			set { indexName = value ?? string.Empty; }
		}

		public string TimeStampName
		{
			get { return timeStampName; }
			set { timeStampName = value ?? string.Empty; }
		}

		public void SetCandidatesQuery(CandidatesQuery query)
		{
			if (query == null) throw new ArgumentNullException("query");
			queryCandidates = query;
		}

		// The port whose units are observed when no candidates query is set.
		public void Associate(MultiChannelPortSetup port)
		{
			this.port = port;
		}

		public override object Clone()
		{
			return new VersatileMonitorSetup(this);
		}

		// InvalidObservableException when an observable reads a unit that is not a candidate, or reads what its
		// unit does not have.
		public void AssertObservablesValidity()
		{
			ResourceDescriptorSet candidates = GetCandidates();
			foreach (VersatileObservableSetup observable in sequence)
			{
				if (candidates.IndexOf(observable.Unit) < 0)
				{
					throw new InvalidObservableException(observable.Name, observable.Unit.Name + " is not a channel of the setup");
				}
				if (!observable.Type.Fits(observable.Unit))
				{
					throw new InvalidObservableException(observable.Name, observable.Unit.Name + " has no " + observable.Type.Name);
				}
			}
		}

		protected virtual VersatileObservableSetupSequnece CreateSequence(VersatileObservableSetup[] setups)
		{
			return new VersatileObservableSetupSequnece(setups);
		}

		private ResourceDescriptorSet GetCandidates()
		{
			if (queryCandidates != null) return queryCandidates();
			ResourceDescriptorSet units = new ResourceDescriptorSet();
			if (port != null)
			{
				foreach (ChannelUnitPortSetup item in port.Sequence) units.Add(item.ResDscr);
			}
			return units;
		}
	}

	// A command of a procedure that names no command of the instrument.
	public class NoCommandException : Agilent.B1500.Nls.NlsException
	{
		public NoCommandException()
			: base("The procedure has a command that names none of " + string.Join(", ", Names()) + ".")
		{
		}

		private static string[] Names()
		{
			string[] names = new string[VersatileCommandSet.Set.Count];
			for (int i = 0; i < names.Length; i++) names[i] = VersatileCommandSet.Set[i].Name;
			return names;
		}
	}

	// An observable the setup cannot read.
	public class InvalidObservableException : Agilent.B1500.Nls.NlsException
	{
		public InvalidObservableException(string name, string reason)
			: base(string.Format("The observable {0}: {1}.", name, reason))
		{
		}
	}
}
