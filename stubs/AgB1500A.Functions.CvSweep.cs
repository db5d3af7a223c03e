// Stand-in for the B1500A's C-V sweep measurement function (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions), run on
// the simulated device under test: the CMU sees Cp = 1 pF in parallel with G = 1 uS, every SMU output 1 kOhm to common.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The device under test as the CMU sees it: Cp = 1 pF in parallel with G = 1 uS.
	internal static class CapacitorUnderTest
	{
		public const double Capacitance = 1e-12;
		public const double Conductance = 1e-6;
	}

	// The C-V sweep measurement function: port, sweep, bias, impedance mode, monitor, timing, CMU and SMU ADC, wait and
	// selector setups.
	public abstract class CvSweepSetupFunctionBase : MeasurementFunction
	{
		protected MultiChannelPortSetup port;
		protected CvSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected CmuImpedanceModeSetup impedanceMode;
		protected CvSweepMonitorSetup monitor;
		protected CvSweepTimingSetup timing;
		protected CmuAdcSetup adc;
		protected AdcSetup smuAdc;
		protected WaitTimeSetup wait;
		protected SelectorSemiconductorRelaySetup selectorRelay;

		protected CvSweepSetupFunctionBase(ISetupContext context,
			MultiChannelPortSetup port, CvSweepSourceSetup sweep, MultiChannelBiasSetup bias, CmuImpedanceModeSetup impedanceMode,
			CvSweepMonitorSetup monitor, CvSweepTimingSetup timing, CmuAdcSetup adc, AdcSetup smuAdc, WaitTimeSetup wait,
			SelectorSemiconductorRelaySetup selectorRelay)
			: base(context, port, sweep, bias, impedanceMode, monitor, timing, adc, smuAdc, wait, selectorRelay)
		{
			this.port = port;
			this.sweep = sweep;
			this.bias = bias;
			this.impedanceMode = impedanceMode;
			this.monitor = monitor;
			this.timing = timing;
			this.adc = adc;
			this.smuAdc = smuAdc;
			this.wait = wait;
			this.selectorRelay = selectorRelay;
		}

		protected CvSweepSetupFunctionBase(CvSweepSetupFunctionBase x)
			: base(x)
		{
			port = CloneOf(x.port);
			sweep = CloneOf(x.sweep);
			bias = CloneOf(x.bias);
			impedanceMode = CloneOf(x.impedanceMode);
			monitor = CloneOf(x.monitor);
			timing = CloneOf(x.timing);
			adc = CloneOf(x.adc);
			smuAdc = CloneOf(x.smuAdc);
			wait = CloneOf(x.wait);
			selectorRelay = CloneOf(x.selectorRelay);
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		public CvSweepSourceSetup Sweep
		{
			get { return sweep; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		public CmuImpedanceModeSetup ImpedanceMode
		{
			get { return impedanceMode; }
		}

		public CvSweepMonitorSetup Monitor
		{
			get { return monitor; }
		}

		public CvSweepTimingSetup Timing
		{
			get { return timing; }
		}

		public CmuAdcSetup Adc
		{
			get { return adc; }
		}

		public AdcSetup SmuAdc
		{
			get { return smuAdc; }
		}

		public WaitTimeSetup Wait
		{
			get { return wait; }
		}

		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		// The number of frequencies: the runs of the primary sweep.
		public override int Var2Count
		{
			get { return sweep.Secondary.Sweep.Sequence.Count; }
		}

		// Brings the setups to the context's instrument; the secondary sweep keeps at least one frequency.
		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			sweep.Secondary.Sweep.SecureFrequency();
		}

		// The swept DC bias, the frequency, each CMU monitor's impedance data (the impedance mode's names) and its AC level
		// and DC bias when named, each SMU monitor's current or voltage, the index and the time stamp when named. A name given
		// twice raises DuplicateDataNameException.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			data.Add(new DatumDescriptor(sweep.Primary.Sweep.SrcDatumName));
			data.Add(new DatumDescriptor(sweep.Secondary.Sweep.DatumName));
			foreach (ChannelUnitMonitorSetup item in monitor.Sequence)
			{
				CmuCMonitorSetup cmuMonitor = item as CmuCMonitorSetup;
				if (cmuMonitor == null) continue;
				data.Add(new DatumDescriptor(impedanceMode.MeasDatumNameA));
				data.Add(new DatumDescriptor(impedanceMode.MeasDatumNameB));
				if (cmuMonitor.AcMonitorName.Length > 0) data.Add(new DatumDescriptor(cmuMonitor.AcMonitorName));
				if (cmuMonitor.DcMonitorName.Length > 0) data.Add(new DatumDescriptor(cmuMonitor.DcMonitorName));
			}
			AddMonitorData(data, monitor.SmuSequence);
			if (sweep.IndexName.Length > 0) data.Add(new DatumDescriptor(sweep.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// Frequencies outer, the DC bias (VAR1) inner (there and back for a double sweep). The CMU sweeps its own DC bias, or
		// an SMU sweeps the voltage and the CMU keeps its bias; the SMU biases force their values (0 V in common mode).
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			ChannelUnitPrimaryCvSweepSetup primary = sweep.Primary.Sweep;
			CmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			ImpedanceMode mode = impedanceMode.Mode;
			double[] var1 = SweepValues(primary.Start, primary.Stop, primary.StepCount, primary.Scale, primary.StepWidth,
				primary.Locus);
			double interval = Value(timing.DelayTime);
			if (double.IsNaN(interval)) interval = 0.0;

			foreach (CmuFrequencySetup frequency in secondary.Sequence)
			{
				double f = Value(frequency.Frequency);
				double w = 2.0 * Math.PI * f;
				double g = CapacitorUnderTest.Conductance;
				double b = w * CapacitorUnderTest.Capacitance;
				for (int k = 0; k < var1.Length; k++)
				{
					Dictionary<string, double> point = new Dictionary<string, double>();
					DeviceUnderTest dut = new DeviceUnderTest();
					double cmuBias = 0.0;
					foreach (ChannelUnitBiasSetup item in bias.Sequence)
					{
						CmuVBiasSetup cmuVBias = item as CmuVBiasSetup;
						if (cmuVBias != null && !cmuVBias.Dependent) cmuBias = Value(cmuVBias.Source);
					}
					dut.Force(bias, point);
					SmuPrimaryCvSweepSetup smuSweep = primary as SmuPrimaryCvSweepSetup;
					if (smuSweep != null) dut.Force(smuSweep.SmuDscr, true, var1[k]);
					else cmuBias = var1[k];
					point[primary.SrcDatumName] = var1[k];
					point[secondary.DatumName] = f;

					foreach (ChannelUnitMonitorSetup item in monitor.Sequence)
					{
						CmuCMonitorSetup cmuMonitor = item as CmuCMonitorSetup;
						if (cmuMonitor == null) continue;
						point[impedanceMode.MeasDatumNameA] = mode.A.ValueOf(g, b, w);
						point[impedanceMode.MeasDatumNameB] = mode.B.ValueOf(g, b, w);
						if (cmuMonitor.AcMonitorName.Length > 0) point[cmuMonitor.AcMonitorName] = Value(secondary.ACLevel);
						if (cmuMonitor.DcMonitorName.Length > 0) point[cmuMonitor.DcMonitorName] = cmuBias;
					}
					dut.Measure(monitor.SmuSequence, point);
					if (sweep.IndexName.Length > 0) point[sweep.IndexName] = k + 1;
					if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = (k + 1) * interval;
					yield return point;
				}
			}
		}

		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.CvSweepSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			public Binding()
			{
			}

			public Binding(CvSweepSetupFunctionBase target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x)
			{
			}

			public new CvSweepSetupFunctionBase Bound
			{
				get { return (CvSweepSetupFunctionBase)base.Bound; }
			}

			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
