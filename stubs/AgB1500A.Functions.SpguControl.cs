// Stand-in for the B1500A's measurement functions (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions): the SPGU control
// function. Running it programs the SPGUs of the instrument and reports the progress of their output.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The SPGU control function: port, bias, SPGU, monitor and selector setups. A run programs the SPGU channels of the bias
	// sequence (their mode, pulse and load, the period and the run mode; the ALWG waveform through the command I/O), starts
	// them, and hands the sinker the time stamps "Time" 0 to the run's duration in tenths.
	public abstract class SpguControlSetupFunctionBase : MeasurementFunction
	{
		public const string TimeName = "Time";
		private const int Steps = 10;

		private ISetupContext context;
		protected MultiChannelPortSetup port;
		protected MultiChannelBiasSetup bias;
		protected MultiChannelSpguSetup spgu;
		protected SpguControlMonitorSetup monitor;
		protected SelectorSemiconductorRelaySetup selectorRelay;

		protected SpguControlSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port, MultiChannelBiasSetup bias,
			MultiChannelSpguSetup spgu, SpguControlMonitorSetup monitor, SelectorSemiconductorRelaySetup selectorRelay)
			: base(context)
		{
			if (port == null || bias == null || spgu == null || monitor == null || selectorRelay == null)
			{
				throw new ArgumentNullException();
			}
			this.context = context;
			this.port = port;
			this.bias = bias;
			this.spgu = spgu;
			this.monitor = monitor;
			this.selectorRelay = selectorRelay;
		}

		protected SpguControlSetupFunctionBase(SpguControlSetupFunctionBase x)
			: base(x)
		{
			context = x.context;
			port = (MultiChannelPortSetup)x.port.Clone();
			bias = (MultiChannelBiasSetup)x.bias.Clone();
			spgu = (MultiChannelSpguSetup)x.spgu.Clone();
			monitor = (SpguControlMonitorSetup)x.monitor.Clone();
			selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		public MultiChannelSpguSetup Spgu
		{
			get { return spgu; }
		}

		public SpguControlMonitorSetup Monitor
		{
			get { return monitor; }
		}

		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			this.context = context;
		}

		// The time stamp of the progress.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			data.Add(new DatumDescriptor(TimeName));
			return data;
		}

		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			Program();
			double interval = spgu.GetDuration() / Steps;
			for (int k = 0; k <= Steps; k++)
			{
				Dictionary<string, double> point = new Dictionary<string, double>();
				point[TimeName] = k * interval;
				yield return point;
			}
		}

		// Programs the SPGUs of the instrument as the setups say and starts them. Setups made without an instrument take
		// the function's.
		private void Program()
		{
			SpguStatus status = context.Cuio.Spgus;
			MultiChannelSpguPulseSetup pulses = spgu.Pulse;
			SpguRunControlSetup run = spgu.RunControl;
			status.Period = Num.V(pulses.Period);
			status.RunMode = run.Type.ToString();
			status.Count = Num.V(run.Burst.Count);
			status.Duration = Num.V(run.Duration.Duration);

			bool alwg = false;
			foreach (ChannelUnitBiasSetup item in bias.Sequence)
			{
				SpguVBiasSetup setup = item as SpguVBiasSetup;
				if (setup == null) continue;
				SpguChannelStatus channel = status[setup.SpguDscr.Name];
				channel.Mode = setup.Bias == setup.AlwgBias ? "ALWG" : "VPULSE";
				alwg |= setup.Bias == setup.AlwgBias;

				int index = pulses.Sequence.IndexOf(setup.SpguDscr);
				if (index >= 0)
				{
					SpguPulseSetup pulse = pulses.Sequence[index];
					channel.PulseType = pulse.PulseType.ToString();
					channel.Base = Num.V(pulse.Primary.Base);
					channel.Peak = Num.V(pulse.Primary.Peak);
					channel.Delay = Num.V(pulse.Primary.Delay);
					channel.Width = Num.V(pulse.Primary.Width);
					channel.Leading = Num.V(pulse.Primary.Leading);
					channel.Trailing = Num.V(pulse.Primary.Trailing);
				}
				index = spgu.Load.Sequence.IndexOf(setup.SpguDscr);
				if (index >= 0)
				{
					channel.Load = Num.V(spgu.Load.Sequence[index].Load);
				}
			}

			if (alwg)
			{
				spgu.Rebind(context);
				spgu.Alwg.Rebind(context);
				spgu.SetUp();
			}
			status.Runs++;
		}
	}
}
