// Stand-in for the B1500A instrument's direct control setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the
// procedure (a sequence of FLEX commands, each enabled or not, with its instruction's parameters) and the monitor (a sequence
// of observables, each a named reading of a unit: an SMU's V or I, a CMU's Cp or G). A sequence creates its items through
// its CreateSetup hook, so the items are the plug-in's scripts; an observable clones by Setup.Clone (a copy of its fields), its
// copy constructor serves the plug-in's scripts. Written from how the primitive tests plug-in calls them.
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
				mnemonic = Required.NotNull(value, "value");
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
			return ChannelUnit.Map(Context, Required.NotNull(unit, "unit"));
		}
	}

	// The setups of direct control, in order: a procedure's commands or a monitor's observables.
	public abstract class VersatileSetupSequence<T> : ICloneable, IEnumerable<T> where T : Setup
	{
		private readonly List<T> items;

		protected VersatileSetupSequence()
		{
			items = new List<T>();
		}

		protected VersatileSetupSequence(T[] setups)
			: this()
		{
			items.AddRange(Required.NotNull(setups, "setups"));
		}

		protected VersatileSetupSequence(VersatileSetupSequence<T> x)
		{
			if (x == null) throw new ArgumentNullException("x");
			items = new List<T>();
			foreach (T item in x.items) items.Add((T)item.Clone());
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public void Clear()
		{
			items.Clear();
		}

		public T[] ToArray()
		{
			return items.ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public abstract object Clone();

		// Appends the setup and returns it.
		protected T Append(T setup)
		{
			items.Add(setup);
			return setup;
		}
	}

	// The commands of a procedure, in order.
	public class CommandSetupSequence : VersatileSetupSequence<CommandSetup>
	{
		private ISetupContext context;

		public CommandSetupSequence()
		{
			context = new NullSetupContext();
		}

		public CommandSetupSequence(CommandSetup[] setups)
			: base(setups)
		{
			context = new NullSetupContext();
		}

		protected CommandSetupSequence(CommandSetupSequence x)
			: base(x)
		{
			context = x.context;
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
			return Append(CreateSetup());
		}

		public override object Clone()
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
			this.sequence = Required.NotNull(sequence, "sequence");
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
			set { biasRetention = Required.NotNull(value, "value"); }
		}

		public Switch PrimarySetup
		{
			get { return primarySetup; }
			set { primarySetup = Required.NotNull(value, "value"); }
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
			this.unit = Required.NotNull(unit, "unit");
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
			set { unit = Required.NotNull(value, "value"); }
		}

		public VersatileObservableType Type
		{
			get { return type; }
			set { type = Required.NotNull(value, "value"); }
		}

		// The name of the datum read.
		public virtual string Name
		{
			get { return name; }
			set { name = value ?? string.Empty; }
		}
	}

	// The observables of a monitor, in order.
	public class VersatileObservableSetupSequnece : VersatileSetupSequence<VersatileObservableSetup>
	{
		public VersatileObservableSetupSequnece()
		{
		}

		public VersatileObservableSetupSequnece(VersatileObservableSetup[] setups)
			: base(setups)
		{
		}

		protected VersatileObservableSetupSequnece(VersatileObservableSetupSequnece x)
			: base(x)
		{
		}

		// Appends a new observable (of a virtual SMU until its unit is set) and returns it.
		public VersatileObservableSetup Add()
		{
			return Append(CreateSetup(SmuDescriptor.CreateVirtual()));
		}

		public override object Clone()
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
			this.sequence = Required.NotNull(sequence, "sequence");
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
			set { sequence = CreateSequence(Required.NotNull(value, "value")); }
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
			queryCandidates = Required.NotNull(query, "query");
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
