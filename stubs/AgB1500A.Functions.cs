// Stand-in for the B1500A's measurement functions (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions) and the SPA
// measurement function contract (Agilent.B1500.Instrumentation.Models.Spa.Functions), run on a simulated device under test.
// Written from how the primitive tests plug-in calls them.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Library;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	// Takes one row of data (a value a datum, in GetData() order), or null at the end; a negative result stops the run.
	public delegate int DataSinkingMethod(IQualifiedDouble[] data);

	// Takes several rows at once, or null at the end; a negative result stops the run.
	public delegate int BulkyDataSinkingMethod(IQualifiedDouble[][] data, bool flushing);

	public interface IMeasurementFunction
	{
		int Var2Count { get; }

		DatumDescriptorSet CollectData();
		void SelectData(DatumDescriptorSet data);
		DatumDescriptorSet GetData();

		void SetDataSinker(DataSinkingMethod sinker);
		void SetBulkyDataSinker(BulkyDataSinkingMethod sinker);

		bool Invoke();
		void Abort();
	}
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The base of the measurement functions: keeps the data selection and the data sinkers, and runs the measurement
	// on the simulated device, handing the sinker one row a measurement point, then null.
	public abstract class MeasurementFunction : IMeasurementFunction, ICloneable
	{
		private ISetupContext context;
		private DatumDescriptorSet selected;
		private DataSinkingMethod sinker;
		private BulkyDataSinkingMethod bulkySinker;
		private volatile bool aborted;

		// The setups of the function must all be given.
		protected MeasurementFunction(ISetupContext context, params object[] setups)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (Array.IndexOf(setups, null) >= 0) throw new ArgumentNullException();
			this.context = context;
		}

		protected MeasurementFunction(MeasurementFunction x)
		{
			if (x == null) throw new ArgumentNullException("x");
			context = x.context;
		}

		public virtual int Var2Count
		{
			get { return 0; }
		}

		public abstract object Clone();

		public virtual void Preset(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			this.context = context;
		}

		// The names of the data the function measures, as the channel definition deployed them.
		public abstract DatumDescriptorSet CollectData();

		// Chooses the data (and their order) the sinker is handed a row of at each point.
		public virtual void SelectData(DatumDescriptorSet data)
		{
			selected = data == null ? new DatumDescriptorSet() : data.Clone();
		}

		public DatumDescriptorSet GetData()
		{
			return selected == null ? new DatumDescriptorSet() : selected.Clone();
		}

		public void SetDataSinker(DataSinkingMethod sinker)
		{
			this.sinker = sinker;
		}

		public void SetBulkyDataSinker(BulkyDataSinkingMethod sinker)
		{
			bulkySinker = sinker;
		}

		// Runs the measurement on the simulated device: hands the sinker one row a point (the values of GetData(), in
		// that order; NaN, invalid, for a datum the function does not measure), then null. Stops when the sinker
		// returns a negative number or Abort() is called; false then.
		public virtual bool Invoke()
		{
			aborted = false;
			DatumDescriptorSet data = GetData();
			bool completed = true;
			foreach (IDictionary<string, double> point in Simulate())
			{
				if (aborted)
				{
					completed = false;
					break;
				}
				IQualifiedDouble[] row = new IQualifiedDouble[data.Count];
				for (int i = 0; i < row.Length; i++)
				{
					double value;
					row[i] = point.TryGetValue(data[i].Name, out value)
						? new QualifiedDouble(value)
						: new QualifiedDouble(double.NaN, new InvalidValidityQualifier());
				}
				if (Sink(row) < 0)
				{
					completed = false;
					break;
				}
			}
			Sink(null);
			return completed && !aborted;
		}

		public void Abort()
		{
			aborted = true;
		}

		// The measured points in order, each the values of the data measured there by datum name.
		internal virtual IEnumerable<IDictionary<string, double>> Simulate()
		{
			return new IDictionary<string, double>[0];
		}

		private int Sink(IQualifiedDouble[] row)
		{
			if (sinker != null) return sinker(row);
			if (bulkySinker != null) return bulkySinker(row == null ? null : new IQualifiedDouble[][] { row }, row == null);
			return 0;
		}

		// The data of the SMU monitors of the sequence: each one's current or voltage.
		protected static void AddMonitorData(DatumDescriptorSet data, IEnumerable<ChannelUnitMonitorSetup> sequence)
		{
			foreach (ChannelUnitMonitorSetup item in sequence)
			{
				SmuIvMonitorSetup smuMonitor = item as SmuIvMonitorSetup;
				if (smuMonitor != null) data.Add(new DatumDescriptor(smuMonitor.Monitor.DatumName));
			}
		}

		// The steps of a sweep of count points: 0 to count - 1, and back for a double sweep.
		protected static int[] SweepSteps(int count, IDescriptor locus)
		{
			List<int> steps = new List<int>();
			for (int k = 0; k < count; k++) steps.Add(k);
			if (locus == SweepOptions.DoubleLocus)
			{
				for (int k = count - 1; k >= 0; k--) steps.Add(k);
			}
			return steps.ToArray();
		}

		// The VAR1 values: start to stop by the step (linear) or by the points a decade (log), and back for a double sweep.
		protected static double[] SweepValues(IQualifiedDouble start, IQualifiedDouble stop, IQualifiedDouble stepCount,
			IDescriptor scale, IQualifiedDouble stepWidth, IDescriptor locus)
		{
			double first = Value(start);
			double last = Value(stop);
			int count = Math.Max(1, ToCount(stepCount));
			int perDecade = SweepScale.PointsPerDecade(scale);
			double step = Math.Abs(Value(stepWidth));
			if (double.IsNaN(step)) step = 0.0;
			int[] steps = SweepSteps(count, locus);
			double[] values = new double[steps.Length];
			for (int n = 0; n < steps.Length; n++)
			{
				int k = steps[n];
				if (perDecade > 0)
					values[n] = first * Math.Pow(10.0, Math.Sign(Math.Abs(last) - Math.Abs(first)) * (double)k / perDecade);
				else
					values[n] = first + Math.Sign(last - first) * step * k;
			}
			return values;
		}

		protected internal static double Value(IQualifiedDouble value)
		{
			return value == null ? double.NaN : value.Value;
		}

		protected static int ToCount(IQualifiedDouble value)
		{
			double v = Value(value);
			return double.IsNaN(v) ? 0 : (int)Math.Round(Math.Min(v, int.MaxValue));
		}

		protected static T CloneOf<T>(T item) where T : class
		{
			ICloneable cloneable = item as ICloneable;
			return cloneable == null ? item : (T)cloneable.Clone();
		}

		// The module binding of a measurement function (the function a setup is bound to).
		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.MeasurementFunction")]
		public class Binding : ModuleBinding
		{
			public Binding()
			{
			}

			public Binding(MeasurementFunction target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x.FunctionModule)
			{
				ModuleId = x.ModuleId;
			}

			public MeasurementFunction Bound
			{
				get { return (MeasurementFunction)FunctionModule; }
			}

			public virtual Binding Clone()
			{
				return new Binding(this);
			}
		}
	}

	// The simulated device under test: every SMU output sees 1 kOhm to common. An SMU forcing a voltage V measures
	// the current V / 1 kOhm; forcing a current I, the voltage I x 1 kOhm; an SMU forcing nothing measures 0.
	internal sealed class DeviceUnderTest
	{
		public const double Resistance = 1000.0;

		private readonly Dictionary<string, double> voltages = new Dictionary<string, double>();

		public void Force(ResourceDescriptor unit, bool voltage, double value)
		{
			if (unit == null) return;
			voltages[unit.Name] = voltage ? value : value * Resistance;
		}

		public double Measure(ResourceDescriptor unit, bool current)
		{
			double v;
			if (unit == null || !voltages.TryGetValue(unit.Name, out v)) return 0.0;
			return current ? v / Resistance : v;
		}

		// Forces the value and keeps it in the point by the name.
		public void Force(ResourceDescriptor unit, bool voltage, double value, IDictionary<string, double> point, string name)
		{
			Force(unit, voltage, value);
			point[name] = value;
		}

		// Forces the SMU biases of the sequence that no sweep depends on: 0 V in common mode, else the source, kept in the
		// point by the bias's name.
		public void Force(MultiChannelBiasSetup bias, IDictionary<string, double> point)
		{
			foreach (ChannelUnitBiasSetup item in bias.Sequence)
			{
				SmuIvBiasSetup smuBias = item as SmuIvBiasSetup;
				if (smuBias == null || smuBias.Dependent) continue;
				if (smuBias.InCommonMode)
					Force(smuBias.SmuDscr, true, 0.0);
				else
					Force(smuBias.SmuDscr, smuBias.Bias == smuBias.VBias, MeasurementFunction.Value(smuBias.Bias.Source), point,
						smuBias.Bias.DatumName);
			}
		}

		// Measures each SMU monitor of the sequence into the point by the monitor's name: its current or voltage.
		public void Measure(IEnumerable<ChannelUnitMonitorSetup> sequence, IDictionary<string, double> point)
		{
			foreach (ChannelUnitMonitorSetup item in sequence)
			{
				SmuIvMonitorSetup smuMonitor = item as SmuIvMonitorSetup;
				if (smuMonitor == null) continue;
				point[smuMonitor.Monitor.DatumName] = Measure(smuMonitor.SmuDscr, smuMonitor.Monitor is SmuIMonitorSetup);
			}
		}
	}

	// Kept by an I/V sweep function: the SPGU setup run with the measurement.
	public class SpguTrigger
	{
		private MultiChannelSpguSetup spgu;

		public void Associate(MultiChannelSpguSetup spgu)
		{
			this.spgu = spgu;
		}
	}

	// The I/V sweep measurement function: port, sweep, bias, pulse, monitor, timing, ADC, wait, SPGU and selector setups.
	public abstract class IvSweepSetupFunctionBase : MeasurementFunction
	{
		protected MultiChannelPortSetup port;
		protected IvSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected SmuIvPulseSetup pulse;
		protected IvSweepMonitorSetup monitor;
		protected IvSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetup spgu;
		protected SelectorSemiconductorRelaySetup selectorRelay;
		protected SpguTrigger spguTrigger;

		protected IvSweepSetupFunctionBase(ISetupContext context,
			MultiChannelPortSetup port, IvSweepSourceSetup sweep, MultiChannelBiasSetup bias, SmuIvPulseSetup pulse,
			IvSweepMonitorSetup monitor, IvSweepTimingSetup timing, AdcSetup adc, WaitTimeSetup wait,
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

		protected IvSweepSetupFunctionBase(IvSweepSetupFunctionBase x)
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

		public IvSweepSourceSetup Sweep
		{
			get { return sweep; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		public SmuIvPulseSetup Pulse
		{
			get { return pulse; }
		}

		public IvSweepMonitorSetup Monitor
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
				return secondary.Enabled ? Math.Max(0, ToCount(secondary.StepCount)) : 0;
			}
		}

		// The primary sweep source, each monitor's current or voltage, the secondary and synchronous sweep sources when
		// enabled, the index and the time stamp when named. A name given twice raises DuplicateDataNameException.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			SmuPrimarySweepSetup primary = sweep.Primary.Sweep;
			data.Add(new DatumDescriptor(primary.DatumName));
			AddMonitorData(data, monitor.Sequence);
			SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			if (secondary.Enabled) data.Add(new DatumDescriptor(secondary.DatumName));
			if (primary.Synchronous.Enabled) data.Add(new DatumDescriptor(primary.Synchronous.DatumName));
			if (sweep.IndexName.Length > 0) data.Add(new DatumDescriptor(sweep.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// VAR2 outer, VAR1 inner (there and back for a double sweep). The primary, synchronous and secondary sources
		// force their values, the biases theirs (0 V in common mode); each SMU output sees 1 kOhm to common.
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			SmuPrimarySweepSetup primary = sweep.Primary.Sweep;
			SmuSynchronousSweepSetup synchronous = primary.Synchronous;
			SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			double[] var1 = SweepValues(primary.Start, primary.Stop, primary.StepCount, primary.Scale, primary.StepWidth,
				primary.Locus);
			int var2Count = secondary.Enabled ? Math.Max(1, ToCount(secondary.StepCount)) : 1;
			double interval = Value(timing.DelayTime);
			if (double.IsNaN(interval)) interval = 0.0;

			for (int j = 0; j < var2Count; j++)
			{
				for (int k = 0; k < var1.Length; k++)
				{
					Dictionary<string, double> point = new Dictionary<string, double>();
					DeviceUnderTest dut = new DeviceUnderTest();
					dut.Force(bias, point);
					bool primaryVoltage = sweep.Primary.Effective == PrimaryIvSweepSetup.SetupSwitch.Normal;
					if (secondary.Enabled)
					{
						double v2 = Value(secondary.Start) + Value(secondary.StepWidth) * j;
						dut.Force(secondary.SmuDscr, sweep.Secondary.Effective == SecondaryIvSweepSetup.SetupSwitch.Normal, v2, point,
							secondary.DatumName);
					}
					if (synchronous.Enabled)
					{
						double v1s = Value(synchronous.Offset) + Value(synchronous.Ratio) * var1[k];
						dut.Force(synchronous.SmuDscr, primaryVoltage, v1s, point, synchronous.DatumName);
					}
					dut.Force(primary.SmuDscr, primaryVoltage, var1[k], point, primary.DatumName);

					dut.Measure(monitor.Sequence, point);
					if (sweep.IndexName.Length > 0) point[sweep.IndexName] = k + 1;
					if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = (k + 1) * interval;
					yield return point;
				}
			}
		}

		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.IvSweepSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			public Binding()
			{
			}

			public Binding(IvSweepSetupFunctionBase target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x)
			{
			}

			public new IvSweepSetupFunctionBase Bound
			{
				get { return (IvSweepSetupFunctionBase)base.Bound; }
			}

			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
