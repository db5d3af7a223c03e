// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SPGU's
// arbitrary linear waveform (ALWG) data: one pattern sequence a channel, packed as the channel names.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// The parameter names ALWG data packs under: "<prefix>.Channel".
	public class AlwgDataTransportTraits
	{
		private readonly string prefix;

		public AlwgDataTransportTraits(string prefix)
		{
			if (prefix == null) throw new ArgumentNullException("prefix");
			this.prefix = prefix;
		}

		public string Channel
		{
			get { return prefix + ".Channel"; }
		}
	}

	public class AlwgPatternSequence : IAlwgPatternSequence, ICloneable
	{
		private IResourceDescriptor channel;
		private bool pulseSwitchTransition;
		private bool pulseSwitchNormalState;

		public AlwgPatternSequence(IResourceDescriptor channel)
		{
			if (channel == null) throw new ArgumentNullException("channel");
			this.channel = channel;
		}

		public IResourceDescriptor Channel
		{
			get { return channel; }
			internal set { channel = value; }
		}

		// Whether the pulse switch changes state in the pattern.
		public bool PulseSwitchTransition
		{
			get { return pulseSwitchTransition; }
			set { pulseSwitchTransition = value; }
		}

		public bool PulseSwitchNormalState
		{
			get { return pulseSwitchNormalState; }
			set { pulseSwitchNormalState = value; }
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class AlwgPatternSequenceList : IAlwgPatternSequenceList
	{
		private readonly List<AlwgPatternSequence> items = new List<AlwgPatternSequence>();

		public int Count
		{
			get { return items.Count; }
		}

		public IAlwgPatternSequence this[int index]
		{
			get { return items[index]; }
		}

		public IAlwgPatternSequence this[IResourceDescriptor channel]
		{
			get
			{
				int index = IndexOf(channel);
				if (index < 0) throw new ArgumentOutOfRangeException("channel", channel == null ? null : channel.Name);
				return items[index];
			}
		}

		public int IndexOf(IResourceDescriptor channel)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Channel.Equals(channel)) return i;
			}
			return -1;
		}

		public void Add(IResourceDescriptor channel)
		{
			items.Add(new AlwgPatternSequence(channel));
		}

		public void MoveTo(int from, int to)
		{
			AlwgPatternSequence item = items[from];
			items.RemoveAt(from);
			items.Insert(to, item);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void Rename(IResourceDescriptor channel, IResourceDescriptor newChannel)
		{
			if (newChannel == null) throw new ArgumentNullException("newChannel");
			int index = IndexOf(channel);
			if (index < 0) throw new ArgumentOutOfRangeException("channel", channel == null ? null : channel.Name);
			items[index].Channel = newChannel;
		}

		internal AlwgPatternSequenceList CloneList()
		{
			AlwgPatternSequenceList copy = new AlwgPatternSequenceList();
			foreach (AlwgPatternSequence item in items) copy.items.Add((AlwgPatternSequence)item.Clone());
			return copy;
		}
	}

	public class AlwgData : IAlwgData, ICloneable
	{
		private AlwgPatternSequenceList patternSequenceList;
		private AlwgDataTransportTraits transportTraits;

		public AlwgData()
		{
			patternSequenceList = new AlwgPatternSequenceList();
			transportTraits = new AlwgDataTransportTraits("Alwg");
		}

		protected AlwgData(AlwgData x)
		{
			patternSequenceList = x.patternSequenceList.CloneList();
			transportTraits = x.transportTraits;
		}

		public IAlwgPatternSequenceList PatternSequenceList
		{
			get { return patternSequenceList; }
		}

		public AlwgDataTransportTraits TransportTraits
		{
			get { return transportTraits; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				transportTraits = value;
			}
		}

		public virtual object Clone()
		{
			return new AlwgData(this);
		}

		public void Pack(IParameterPack package)
		{
			if (package == null) throw new ArgumentNullException("package");
			for (int i = 0; i < patternSequenceList.Count; i++)
			{
				package.AddParameter(transportTraits.Channel, i, patternSequenceList[i].Channel.ToString());
			}
		}

		// Reads the channels back as virtual SPGUs named by the packed text.
		public void Unpack(IParameterPack package)
		{
			if (package == null) throw new ArgumentNullException("package");
			patternSequenceList = new AlwgPatternSequenceList();
			foreach (int position in package.Parameters.IndicesOf(transportTraits.Channel))
			{
				string channel = null;
				package.Parameters[position].GetValue(ref channel);
				if (channel != null) patternSequenceList.Add(SpguDescriptor.CreateVirtual(channel));
			}
		}
	}
}
