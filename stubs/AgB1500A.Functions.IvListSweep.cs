// Stand-in for the B1500A's I/V list sweep measurement function (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions),
// run on the simulated device under test of AgB1500A.Functions.cs. Written from how the primitive tests plug-in calls it.
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The I/V list sweep measurement function: port, list sweep, bias, pulse, monitor, timing, ADC, wait, SPGU and selector
	// setups.
	public abstract class IvListSweepSetupFunctionBase : MeasurementFunction
	{
		protected MultiChannelPortSetup port;
		protected IvListSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected MultiChannelIvPulseSetup pulse;
		protected IvListSweepMonitorSetup monitor;
		protected IvListSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetup spgu;
		protected SelectorSemiconductorRelaySetup selectorRelay;
		protected SpguTrigger spguTrigger;

		protected IvListSweepSetupFunctionBase(ISetupContext context,
			MultiChannelPortSetup port, IvListSweepSourceSetup sweep, MultiChannelBiasSetup bias, MultiChannelIvPulseSetup pulse,
			IvListSweepMonitorSetup monitor, IvListSweepTimingSetup timing, AdcSetup adc, WaitTimeSetup wait,
			MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay)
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

		protected IvListSweepSetupFunctionBase(IvListSweepSetupFunctionBase x)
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

		public IvListSweepSourceSetup Sweep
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

		public IvListSweepMonitorSetup Monitor
		{
			get { return monitor; }
		}

		public IvListSweepTimingSetup Timing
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

		// The number of values of the secondary list, or 0 without a secondary sweep.
		public override int Var2Count
		{
			get
			{
				SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
				return secondary.Enabled ? secondary.Count : 0;
			}
		}

		// Each primary list's source, each monitor's current or voltage, the secondary list's source when enabled, the index
		// and the time stamp when named.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			foreach (SmuIvListSweepSetup primary in sweep.Primary.Sequence)
			{
				data.Add(new DatumDescriptor(primary.Sweep.DatumName));
			}
			AddMonitorData(data, monitor.Sequence);
			SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
			if (secondary.Enabled) data.Add(new DatumDescriptor(secondary.DatumName));
			if (sweep.IndexName.Length > 0) data.Add(new DatumDescriptor(sweep.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// VAR2 outer, VAR1 inner: at point k every primary unit forces the k-th value of its list, the secondary unit the
		// value of its list for the step, the biases theirs (0 V in common mode); each SMU output sees 1 kOhm to common.
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
			double[] var2 = secondary.Enabled && secondary.Count > 0 ? secondary.Sources[0] : new double[] { double.NaN };
			int count = sweep.Primary.Count;
			double[] delays = timing.DelayTime.Count > 0 ? timing.DelayTime[0] : new double[0];
			double interval = delays.Length > 0 && !double.IsNaN(delays[0]) ? delays[0] : 0.0;

			for (int j = 0; j < var2.Length; j++)
			{
				for (int k = 0; k < count; k++)
				{
					Dictionary<string, double> point = new Dictionary<string, double>();
					DeviceUnderTest dut = new DeviceUnderTest();
					dut.Force(bias, point);
					if (secondary.Enabled)
					{
						dut.Force(secondary.SmuDscr, secondary == sweep.Secondary.VSweep, var2[j], point, secondary.DatumName);
					}
					foreach (SmuIvListSweepSetup primary in sweep.Primary.Sequence)
					{
						double value = primary.Sweep.Sources[0][k];
						dut.Force(primary.SmuDscr, primary.Sweep == primary.VSweep, value, point, primary.Sweep.DatumName);
					}

					dut.Measure(monitor.Sequence, point);
					if (sweep.IndexName.Length > 0) point[sweep.IndexName] = k + 1;
					if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = (k + 1) * interval;
					yield return point;
				}
			}
		}
	}
}
