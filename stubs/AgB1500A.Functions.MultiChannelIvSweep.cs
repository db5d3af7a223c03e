// Stand-in for the B1500A's multi channel I/V sweep measurement function (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions),
// run on the simulated device under test (every SMU output sees 1 kOhm to common; see AgB1500A.Functions.cs).
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The multi channel I/V sweep measurement function: port, sweep (several VAR1 channels swept together), bias, pulse
	// channel, monitor, timing, ADC, wait, SPGU and selector setups.
	public abstract class MultiChannelIvSweepSetupFunctionBase : MeasurementFunction
	{
		protected MultiChannelPortSetup port;
		protected MultiChannelIvSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected MultiChannelIvPulseSetup pulse;
		protected MultiChannelIvSweepMonitorSetup monitor;
		protected IvSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetup spgu;
		protected SelectorSemiconductorRelaySetup selectorRelay;
		protected SpguTrigger spguTrigger;

		protected MultiChannelIvSweepSetupFunctionBase(ISetupContext context,
			MultiChannelPortSetup port, MultiChannelIvSweepSourceSetup sweep, MultiChannelBiasSetup bias,
			MultiChannelIvPulseSetup pulse, MultiChannelIvSweepMonitorSetup monitor, IvSweepTimingSetup timing, AdcSetup adc,
			WaitTimeSetup wait, MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay)
			: base(context, port, sweep, bias, pulse, monitor, timing, adc, wait, spgu, selectorRelay)
		{
			this.port = port;
			this.sweep = sweep;
			this.bias = bias;
			this.pulse = pulse;
			this.monitor = monitor;
			this.timing = timing;
			this.adc = adc;
			this.wait = wait;
			this.spgu = spgu;
			this.selectorRelay = selectorRelay;
			spguTrigger = new SpguTrigger();
			spguTrigger.Associate(spgu);
		}

		protected MultiChannelIvSweepSetupFunctionBase(MultiChannelIvSweepSetupFunctionBase x)
			: base(x)
		{
			port = CloneOf(x.port);
			sweep = CloneOf(x.sweep);
			bias = CloneOf(x.bias);
			pulse = CloneOf(x.pulse);
			monitor = CloneOf(x.monitor);
			timing = CloneOf(x.timing);
			adc = CloneOf(x.adc);
			wait = CloneOf(x.wait);
			spgu = CloneOf(x.spgu);
			selectorRelay = CloneOf(x.selectorRelay);
			spguTrigger = new SpguTrigger();
			spguTrigger.Associate(spgu);
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		public MultiChannelIvSweepSourceSetup Sweep
		{
			get { return sweep; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		public MultiChannelIvPulseSetup Pulse
		{
			get { return pulse; }
		}

		public MultiChannelIvSweepMonitorSetup Monitor
		{
			get { return monitor; }
		}

		public IvSweepTimingSetup Timing
		{
			get { return timing; }
		}

		public AdcSetup Adc
		{
			get { return adc; }
		}

		public WaitTimeSetup Wait
		{
			get { return wait; }
		}

		public MultiChannelSpguSetup Spgu
		{
			get { return spgu; }
		}

		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		// The secondary sweep's number of steps, or 0 without a secondary sweep.
		public override int Var2Count
		{
			get
			{
				SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
				return secondary.Enabled ? Math.Max(0, secondary.Count) : 0;
			}
		}

		// Each primary range's source, each monitor's current or voltage, the secondary sweep source when enabled, the
		// index and the time stamp when named.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			foreach (SmuIvSweepRangeSetup range in sweep.Primary.Sequence)
			{
				data.Add(new DatumDescriptor(range.Sweep.DatumName));
			}
			AddMonitorData(data, monitor.Sequence);
			SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			if (secondary.Enabled) data.Add(new DatumDescriptor(secondary.DatumName));
			if (sweep.IndexName.Length > 0) data.Add(new DatumDescriptor(sweep.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// VAR2 outer, VAR1 inner (there and back for a double sweep): every primary range forces its value at the step, the
		// secondary source and the biases theirs (0 V in common mode); each SMU output sees 1 kOhm to common.
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			PrimaryMultiChannelIvSweepSetup primary = sweep.Primary;
			SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			int count = Math.Max(1, primary.StepCount);
			bool log = SweepScale.PointsPerDecade(primary.Scale) > 0;
			int[] steps = SweepSteps(count, primary.Locus);
			int var2Count = secondary.Enabled ? Math.Max(1, secondary.Count) : 1;
			double interval = Value(timing.DelayTime);
			if (double.IsNaN(interval)) interval = 0.0;

			for (int j = 0; j < var2Count; j++)
			{
				for (int n = 0; n < steps.Length; n++)
				{
					Dictionary<string, double> point = new Dictionary<string, double>();
					DeviceUnderTest dut = new DeviceUnderTest();
					dut.Force(bias, point);
					if (secondary.Enabled)
					{
						double v2 = Value(secondary.Start) + Value(secondary.StepWidth) * j;
						dut.Force(secondary.SmuDscr, secondary == sweep.Secondary.VSweep, v2, point, secondary.DatumName);
					}
					foreach (SmuIvSweepRangeSetup range in primary.Sequence)
					{
						double v1 = range.Sweep.ValueAt(steps[n], count, log);
						dut.Force(range.SmuDscr, range.Sweep == range.VSweep, v1, point, range.Sweep.DatumName);
					}

					dut.Measure(monitor.Sequence, point);
					if (sweep.IndexName.Length > 0) point[sweep.IndexName] = n + 1;
					if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = (n + 1) * interval;
					yield return point;
				}
			}
		}

		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.MultiChannelIvSweepSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			public Binding()
			{
			}

			public Binding(MultiChannelIvSweepSetupFunctionBase target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x)
			{
			}

			public new MultiChannelIvSweepSetupFunctionBase Bound
			{
				get { return (MultiChannelIvSweepSetupFunctionBase)base.Bound; }
			}

			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
