// Stand-in for the B1500A's I/V-t sampling measurement function (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions),
// run on the simulated device under test (AgB1500A.Functions.cs). Written from how the primitive tests plug-in calls it.
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The I/V-t sampling measurement function: port, sampling, bias, monitor, ADC, wait, SPGU and selector setups.
	public abstract class IvtSamplingSetupFunctionBase : MeasurementFunction
	{
		protected MultiChannelPortSetup port;
		protected SmuSamplingSetup sampling;
		protected MultiChannelBiasSetup bias;
		protected IvtSamplingMonitorSetup monitor;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetup spgu;
		protected SelectorSemiconductorRelaySetup selectorRelay;
		protected SpguTrigger spguTrigger;

		protected IvtSamplingSetupFunctionBase(ISetupContext context,
			MultiChannelPortSetup port, SmuSamplingSetup sampling, MultiChannelBiasSetup bias, IvtSamplingMonitorSetup monitor,
			AdcSetup adc, WaitTimeSetup wait, MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay)
			: base(context, port, sampling, bias, monitor, adc, wait, spgu, selectorRelay)
		{
			this.port = port;
			this.sampling = sampling;
			this.bias = bias;
			this.monitor = monitor;
			this.adc = adc;
			this.wait = wait;
			this.spgu = spgu;
			this.selectorRelay = selectorRelay;
			spguTrigger = new SpguTrigger();
			Associate();
		}

		protected IvtSamplingSetupFunctionBase(IvtSamplingSetupFunctionBase x)
			: base(x)
		{
			port = CloneOf(x.port);
			sampling = CloneOf(x.sampling);
			bias = CloneOf(x.bias);
			monitor = CloneOf(x.monitor);
			adc = CloneOf(x.adc);
			wait = CloneOf(x.wait);
			spgu = CloneOf(x.spgu);
			selectorRelay = CloneOf(x.selectorRelay);
			spguTrigger = new SpguTrigger();
			Associate();
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		public SmuSamplingSetup Sampling
		{
			get { return sampling; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		public IvtSamplingMonitorSetup Monitor
		{
			get { return monitor; }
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

		// Each monitor's current or voltage, the index and the time stamp when named. A name given twice raises
		// DuplicateDataNameException.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			AddMonitorData(data, monitor.Sequence);
			if (sampling.IndexName.Length > 0) data.Add(new DatumDescriptor(sampling.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// SampleCount samples, numbered from 0, the time stamp the number times the interval. The biases not sampled force
		// their values throughout (0 V in common mode), the sampled ones (SmuSamplingSetup.SyncBiasStepping) step to theirs
		// at the start; each SMU output sees 1 kOhm to common.
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			double interval = Value(sampling.Interval);
			for (int k = 0; k < sampling.SampleCount; k++)
			{
				Dictionary<string, double> point = new Dictionary<string, double>();
				DeviceUnderTest dut = new DeviceUnderTest();
				foreach (ChannelUnitBiasSetup item in bias.Sequence)
				{
					SmuIvBiasSetup smuBias = item as SmuIvBiasSetup;
					if (smuBias == null || smuBias.Dependent) continue;
					if (smuBias.InCommonMode) dut.Force(smuBias.SmuDscr, true, 0.0);
					else if (!smuBias.Bias.Sampling) Force(dut, point, smuBias.Bias);
				}
				foreach (SmuBiasSetup stepped in sampling.SteppedBiases)
				{
					Force(dut, point, stepped);
				}
				dut.Measure(monitor.Sequence, point);
				if (sampling.IndexName.Length > 0) point[sampling.IndexName] = k;
				if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = k * interval;
				yield return point;
			}
		}

		private static void Force(DeviceUnderTest dut, Dictionary<string, double> point, SmuBiasSetup source)
		{
			dut.Force(source.SmuDscr, source is SmuVBiasSetup, Value(source.Source), point, source.DatumName);
		}

		private void Associate()
		{
			monitor.Associate(sampling);
			sampling.Associate(bias);
			spguTrigger.Associate(spgu);
		}

		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.IvtSamplingSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			public Binding()
			{
			}

			public Binding(IvtSamplingSetupFunctionBase target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x)
			{
			}

			public new IvtSamplingSetupFunctionBase Bound
			{
				get { return (IvtSamplingSetupFunctionBase)base.Bound; }
			}

			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
