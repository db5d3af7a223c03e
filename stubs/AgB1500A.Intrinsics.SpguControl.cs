// Stand-in for the B1500A instrument's SPGU modules (Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics): what the
// SPGU channels are programmed to, kept as the instrument keeps it and readable back. The SPGU control function programs
// the pulse settings and the run; the ALWG commands written to the command I/O (ALW, ODSW, ALS) reach it there.
// Written from how the primitive tests plug-in calls the SPGU.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics
{
	// One SPGU channel: its output mode, its pulse (primary source), its load and its ALWG pattern.
	public sealed class SpguChannelStatus
	{
		private readonly string unit;

		public SpguChannelStatus(string unit)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			this.unit = unit;
			Mode = "VPULSE";
			PulseType = "2LEVEL";
			PulseSwitch = Switch.Off;
		}

		public string Unit
		{
			get { return unit; }
		}

		// "VPULSE" or "ALWG".
		public string Mode { get; set; }

		public string PulseType { get; set; }

		public double Base { get; set; }

		public double Peak { get; set; }

		public double Delay { get; set; }

		public double Width { get; set; }

		public double Leading { get; set; }

		public double Trailing { get; set; }

		public double Load { get; set; }

		// The ALWG pattern data (ALW); null before any.
		public byte[] Patterns { get; set; }

		// Whether the pulse switch is used with the ALWG waveform (ODSW).
		public Switch PulseSwitch { get; set; }
	}

	// The SPGU modules of the instrument: the channels, the pulse period, the run and the ALWG sequence.
	public sealed class SpguStatus
	{
		private readonly List<SpguChannelStatus> channels = new List<SpguChannelStatus>();

		public SpguStatus()
		{
			RunMode = "FREE RUN";
		}

		public ReadOnlyCollection<SpguChannelStatus> Channels
		{
			get { return channels.AsReadOnly(); }
		}

		// The channel of the unit ("SPGU1"), kept from its first use on.
		public SpguChannelStatus this[string unit]
		{
			get
			{
				foreach (SpguChannelStatus channel in channels)
				{
					if (channel.Unit == unit) return channel;
				}
				SpguChannelStatus added = new SpguChannelStatus(unit);
				channels.Add(added);
				return added;
			}
		}

		// The pulse period of all the channels, seconds.
		public double Period { get; set; }

		// "FREE RUN", "COUNT" or "DURATION".
		public string RunMode { get; set; }

		public double Count { get; set; }

		public double Duration { get; set; }

		// The ALWG sequence data (ALS); null before any.
		public byte[] Sequence { get; set; }

		// How many times the SPGUs were started.
		public int Runs { get; set; }

		// Takes an ALWG command written to the instrument; other commands are not the SPGU's.
		internal void Receive(object command)
		{
			Alw alw = command as Alw;
			if (alw != null)
			{
				this[alw.Channel.ToString()].Patterns = alw.Patterns;
				return;
			}
			Odsw odsw = command as Odsw;
			if (odsw != null)
			{
				this[odsw.Channel.ToString()].PulseSwitch = odsw.Enabled;
				return;
			}
			Als als = command as Als;
			if (als != null)
			{
				Sequence = als.Sequence;
			}
		}
	}
}
