// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the channel
// unit setups' bases, their providers and provider sets, the setup sequences and the multi channel setups that hold them.
// A sequence creates its items through its provider set (or its Create hook), so the items are the plug-in's scripts.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// What every ordered list of setups does, whatever its setups (channel units or not): counting, cloning, moving
	// and removing them.
	public abstract class SetupSequence : ICloneable
	{
		public abstract int Count { get; }

		public abstract object Clone();

		// Moves the setup at index from to index to.
		public abstract void Move(int from, int to);

		public abstract void RemoveRange(int index, int count);
	}

	// An ordered list of setups, one a unit.
	public abstract class SetupSequence<T> : SetupSequence, ICloneable, IEnumerable<T> where T : Setup
	{
		private readonly List<T> items;
		private ISetupContext context;

		protected SetupSequence()
		{
			items = new List<T>();
			context = new NullSetupContext();
		}

		protected SetupSequence(T[] setups)
			: this()
		{
			if (setups == null) throw new ArgumentNullException("setups");
			items.AddRange(setups);
		}

		protected SetupSequence(SetupSequence<T> x)
		{
			if (x == null) throw new ArgumentNullException("x");
			items = new List<T>();
			foreach (T item in x.items) items.Add((T)item.Clone());
			context = x.context;
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		// The context the sequence creates its setups for: its owner's.
		internal ISetupContext Context
		{
			get { return context; }
			set { context = value ?? new NullSetupContext(); }
		}

		public int IndexOf(T setup)
		{
			return items.IndexOf(setup);
		}

		// The index of the setup for the unit, or -1.
		public int IndexOf(ResourceDescriptor unit)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (unit != null && unit.Equals(items[i].Unit)) return i;
			}
			return -1;
		}

		public bool Contains(ResourceDescriptor unit)
		{
			return IndexOf(unit) >= 0;
		}

		// Appends a new setup for the unit and returns it.
		public T Add(ResourceDescriptor unit)
		{
			return Insert(items.Count, unit);
		}

		public T Insert(int index, ResourceDescriptor unit)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			T setup = CreateItem(context, unit);
			items.Insert(index, setup);
			return setup;
		}

		public void Remove(T setup)
		{
			items.Remove(setup);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public override void RemoveRange(int index, int count)
		{
			items.RemoveRange(index, count);
		}

		public void Clear()
		{
			items.Clear();
		}

		// Moves the setup at index from to index to.
		public override void Move(int from, int to)
		{
			T setup = items[from];
			items.RemoveAt(from);
			items.Insert(to, setup);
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

		public abstract override object Clone();

		// Creates the setup of a unit.
		protected abstract T CreateItem(ISetupContext context, ResourceDescriptor unit);
	}

	// Port, bias and monitor setups of a channel unit.

	public abstract class ChannelUnitPortSetup : Setup
	{
		protected ChannelUnitPortSetup(ISetupContext context)
			: base(context)
		{
		}

		protected ChannelUnitPortSetup(ChannelUnitPortSetup x)
			: base(x)
		{
		}

		public abstract ResourceDescriptor ResDscr { get; set; }

		internal override ResourceDescriptor Unit
		{
			get { return ResDscr; }
		}
	}

	public abstract class ChannelUnitBiasSetup : Setup
	{
		protected ChannelUnitBiasSetup(ISetupContext context)
			: base(context)
		{
		}

		protected ChannelUnitBiasSetup(ChannelUnitBiasSetup x)
			: base(x)
		{
		}

		public abstract ResourceDescriptor ResDscr { get; set; }

		internal override ResourceDescriptor Unit
		{
			get { return ResDscr; }
		}
	}

	public abstract class ChannelUnitMonitorSetup : Setup
	{
		protected ChannelUnitMonitorSetup(ISetupContext context)
			: base(context)
		{
		}

		protected ChannelUnitMonitorSetup(ChannelUnitMonitorSetup x)
			: base(x)
		{
		}

		public abstract ResourceDescriptor ResDscr { get; set; }

		internal override ResourceDescriptor Unit
		{
			get { return ResDscr; }
		}
	}

	// Providers: each creates the setups of one kind of unit.

	public abstract class ChannelUnitPortSetupProvider
	{
		// The setup of the unit, or null when the unit is not of this provider's kind.
		public abstract ChannelUnitPortSetup CreateFor(ISetupContext context, ResourceDescriptor unit);
	}

	public abstract class SmuPortSetupProvider : ChannelUnitPortSetupProvider
	{
		public sealed override ChannelUnitPortSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			SmuDescriptor smu = unit as SmuDescriptor;
			return smu == null ? null : Create(context, smu);
		}

		protected abstract ChannelUnitPortSetup Create(ISetupContext context, SmuDescriptor smuDscr);
	}

	public abstract class CmuPortSetupProvider : ChannelUnitPortSetupProvider
	{
		public sealed override ChannelUnitPortSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			CmuDescriptor cmu = unit as CmuDescriptor;
			return cmu == null ? null : Create(context, cmu);
		}

		protected abstract ChannelUnitPortSetup Create(ISetupContext context, CmuDescriptor cmuDscr);
	}

	public abstract class SpguPortSetupProvider : ChannelUnitPortSetupProvider
	{
		public sealed override ChannelUnitPortSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			SpguDescriptor spgu = unit as SpguDescriptor;
			return spgu == null ? null : Create(context, spgu);
		}

		protected abstract ChannelUnitPortSetup Create(ISetupContext context, SpguDescriptor spguDscr);
	}

	public abstract class ChannelUnitBiasSetupProvider
	{
		public abstract ChannelUnitBiasSetup CreateFor(ISetupContext context, ResourceDescriptor unit);
	}

	public abstract class SmuIvBiasSetupProvider : ChannelUnitBiasSetupProvider
	{
		public sealed override ChannelUnitBiasSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			SmuDescriptor smu = unit as SmuDescriptor;
			return smu == null ? null : Create(context, smu);
		}

		protected abstract ChannelUnitBiasSetup Create(ISetupContext context, SmuDescriptor smuDscr);
	}

	public abstract class CmuVBiasSetupProvider : ChannelUnitBiasSetupProvider
	{
		public sealed override ChannelUnitBiasSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			CmuDescriptor cmu = unit as CmuDescriptor;
			return cmu == null ? null : Create(context, cmu);
		}

		protected abstract ChannelUnitBiasSetup Create(ISetupContext context, CmuDescriptor cmuDscr);
	}

	public abstract class SpguBiasSetupProvider : ChannelUnitBiasSetupProvider
	{
		public sealed override ChannelUnitBiasSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			SpguDescriptor spgu = unit as SpguDescriptor;
			return spgu == null ? null : Create(context, spgu);
		}

		protected abstract ChannelUnitBiasSetup Create(ISetupContext context, SpguDescriptor spguDscr);
	}

	public abstract class ChannelUnitMonitorSetupProvider
	{
		public abstract ChannelUnitMonitorSetup CreateFor(ISetupContext context, ResourceDescriptor unit);
	}

	public abstract class SmuIvMonitorSetupProvider : ChannelUnitMonitorSetupProvider
	{
		public sealed override ChannelUnitMonitorSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			SmuDescriptor smu = unit as SmuDescriptor;
			return smu == null ? null : Create(context, smu);
		}

		protected abstract ChannelUnitMonitorSetup Create(ISetupContext context, SmuDescriptor smuDscr);
	}

	public abstract class CmuCMonitorSetupProvider : ChannelUnitMonitorSetupProvider
	{
		public sealed override ChannelUnitMonitorSetup CreateFor(ISetupContext context, ResourceDescriptor unit)
		{
			CmuDescriptor cmu = unit as CmuDescriptor;
			return cmu == null ? null : Create(context, cmu);
		}

		protected abstract ChannelUnitMonitorSetup Create(ISetupContext context, CmuDescriptor cmuDscr);
	}

	// Provider sets: the providers a sequence asks, in order, for the setup of a unit.

	public abstract class ChannelUnitPortSetupProviderSet
	{
		protected abstract ChannelUnitPortSetupProvider[] GetProviders();

		public ChannelUnitPortSetup Create(ISetupContext context, ResourceDescriptor unit)
		{
			foreach (ChannelUnitPortSetupProvider provider in GetProviders())
			{
				ChannelUnitPortSetup setup = provider.CreateFor(context, unit);
				if (setup != null) return setup;
			}
			throw new ArgumentException("No port setup for " + unit, "unit");
		}
	}

	public abstract class ChannelUnitBiasSetupProviderSet
	{
		protected abstract ChannelUnitBiasSetupProvider[] GetProviders();

		public ChannelUnitBiasSetup Create(ISetupContext context, ResourceDescriptor unit)
		{
			foreach (ChannelUnitBiasSetupProvider provider in GetProviders())
			{
				ChannelUnitBiasSetup setup = provider.CreateFor(context, unit);
				if (setup != null) return setup;
			}
			throw new ArgumentException("No bias setup for " + unit, "unit");
		}
	}

	public abstract class ChannelUnitMonitorSetupProviderSet
	{
		protected abstract ChannelUnitMonitorSetupProvider[] GetProviders();

		public ChannelUnitMonitorSetup Create(ISetupContext context, ResourceDescriptor unit)
		{
			foreach (ChannelUnitMonitorSetupProvider provider in GetProviders())
			{
				ChannelUnitMonitorSetup setup = provider.CreateFor(context, unit);
				if (setup != null) return setup;
			}
			throw new ArgumentException("No monitor setup for " + unit, "unit");
		}
	}

	// Sequences.

	public class PortSetupSequence : SetupSequence<ChannelUnitPortSetup>
	{
		private readonly ChannelUnitPortSetupProviderSet providers;

		public PortSetupSequence(ChannelUnitPortSetupProviderSet providers)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		public PortSetupSequence(ChannelUnitPortSetup[] setups, ChannelUnitPortSetupProviderSet providers)
			: base(setups)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		protected PortSetupSequence(PortSetupSequence x)
			: base(x)
		{
			providers = x.providers;
		}

		internal ChannelUnitPortSetupProviderSet Providers
		{
			get { return providers; }
		}

		public override object Clone()
		{
			return new PortSetupSequence(this);
		}

		protected override ChannelUnitPortSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			return providers.Create(context, unit);
		}
	}

	public class BiasSetupSequence : SetupSequence<ChannelUnitBiasSetup>
	{
		private readonly ChannelUnitBiasSetupProviderSet providers;

		public BiasSetupSequence(ChannelUnitBiasSetupProviderSet providers)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		public BiasSetupSequence(ChannelUnitBiasSetup[] setups, ChannelUnitBiasSetupProviderSet providers)
			: base(setups)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		protected BiasSetupSequence(BiasSetupSequence x)
			: base(x)
		{
			providers = x.providers;
		}

		internal ChannelUnitBiasSetupProviderSet Providers
		{
			get { return providers; }
		}

		public override object Clone()
		{
			return new BiasSetupSequence(this);
		}

		protected override ChannelUnitBiasSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			return providers.Create(context, unit);
		}
	}

	public class MonitorSetupSequence : SetupSequence<ChannelUnitMonitorSetup>
	{
		private readonly ChannelUnitMonitorSetupProviderSet providers;

		public MonitorSetupSequence(ChannelUnitMonitorSetupProviderSet providers)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		public MonitorSetupSequence(ChannelUnitMonitorSetup[] setups, ChannelUnitMonitorSetupProviderSet providers)
			: base(setups)
		{
			if (providers == null) throw new ArgumentNullException("providers");
			this.providers = providers;
		}

		protected MonitorSetupSequence(MonitorSetupSequence x)
			: base(x)
		{
			providers = x.providers;
		}

		internal ChannelUnitMonitorSetupProviderSet Providers
		{
			get { return providers; }
		}

		public override object Clone()
		{
			return new MonitorSetupSequence(this);
		}

		protected override ChannelUnitMonitorSetup CreateItem(ISetupContext context, ResourceDescriptor unit)
		{
			return providers.Create(context, unit);
		}
	}

	// Multi channel setups: a sequence of setups, one a unit, that the setup hands its context.
	public abstract class MultiChannelSetup<TSequence, TSetup> : Setup
		where TSequence : SetupSequence<TSetup> where TSetup : Setup
	{
		private TSequence sequence;

		protected MultiChannelSetup(ISetupContext context, TSequence sequence)
			: base(context)
		{
			if (sequence == null) throw new ArgumentNullException("sequence");
			this.sequence = sequence;
			sequence.Context = context;
		}

		protected MultiChannelSetup(MultiChannelSetup<TSequence, TSetup> x)
			: base(x)
		{
			sequence = (TSequence)x.sequence.Clone();
		}

		public TSequence Sequence
		{
			get { return sequence; }
		}

		// The sequence's setups, for serialization.
		public virtual TSetup[] SetupSequenceIO
		{
			get { return sequence.ToArray(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				sequence = CreateSequence(value);
				sequence.Context = Context;
			}
		}

		// A sequence of the setups read from a setup file.
		protected abstract TSequence CreateSequence(TSetup[] setups);
	}

	public class MultiChannelPortSetup : MultiChannelSetup<PortSetupSequence, ChannelUnitPortSetup>
	{
		public MultiChannelPortSetup(ISetupContext context, PortSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected MultiChannelPortSetup(MultiChannelPortSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new MultiChannelPortSetup(this);
		}

		protected override PortSetupSequence CreateSequence(ChannelUnitPortSetup[] setups)
		{
			return new PortSetupSequence(setups, Sequence.Providers);
		}
	}

	public class MultiChannelBiasSetup : MultiChannelSetup<BiasSetupSequence, ChannelUnitBiasSetup>
	{
		public MultiChannelBiasSetup(ISetupContext context, BiasSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected MultiChannelBiasSetup(MultiChannelBiasSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new MultiChannelBiasSetup(this);
		}

		protected override BiasSetupSequence CreateSequence(ChannelUnitBiasSetup[] setups)
		{
			return new BiasSetupSequence(setups, Sequence.Providers);
		}
	}

	// The monitors of a measurement: a sequence of channel unit monitor setups.
	public class MultiChannelMonitorSetup : MultiChannelSetup<MonitorSetupSequence, ChannelUnitMonitorSetup>
	{
		public MultiChannelMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected MultiChannelMonitorSetup(MultiChannelMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new MultiChannelMonitorSetup(this);
		}

		protected override MonitorSetupSequence CreateSequence(ChannelUnitMonitorSetup[] setups)
		{
			return new MonitorSetupSequence(setups, Sequence.Providers);
		}
	}

	// The monitors of a sweep measurement and the name of its time stamp datum.
	public abstract class TimeStampedMonitorSetup : MultiChannelMonitorSetup
	{
		private string timeStampName;

		protected TimeStampedMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
			timeStampName = string.Empty;
		}

		protected TimeStampedMonitorSetup(TimeStampedMonitorSetup x)
			: base(x)
		{
			timeStampName = x.timeStampName;
		}

		// The name of the time stamp datum; empty for none.
		public string TimeStampName
		{
			get { return timeStampName; }
			set { timeStampName = value ?? string.Empty; }
		}
	}

	public class IvSweepMonitorSetup : TimeStampedMonitorSetup
	{
		public IvSweepMonitorSetup(ISetupContext context, MonitorSetupSequence sequence)
			: base(context, sequence)
		{
		}

		protected IvSweepMonitorSetup(IvSweepMonitorSetup x)
			: base(x)
		{
		}

		public override object Clone()
		{
			return new IvSweepMonitorSetup(this);
		}
	}
}
