// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the A/D
// converter setups (high speed ADC averaging, high resolution ADC integration time). Plain data holders; a coefficient setup
// clones by Setup.Clone (a copy of its fields), its copy constructor serves the plug-in's scripts. Written from how the
// primitive tests plug-in calls it.
using System;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	public interface IHrAdcSetup
	{
	}

	public interface IHrAdcIntegTimeSetup
	{
		IQualifiedDouble Coeff { get; set; }
	}

	public interface IHrAdcPlcIntegTimeSetup : IHrAdcIntegTimeSetup
	{
	}

	public interface IHsAdcAveragingSetup
	{
		IQualifiedDouble Coeff { get; set; }
	}

	// A coefficient of an ADC setting, checked when committed.
	public abstract class AdcCoefficientSetup : Setup
	{
		private IQualifiedDouble coeff;
		private readonly double min;
		private readonly double max;

		protected AdcCoefficientSetup(double coeff, double min, double max)
		{
			this.coeff = Num.Q(coeff);
			this.min = min;
			this.max = max;
		}

		protected AdcCoefficientSetup(AdcCoefficientSetup x)
			: base(x)
		{
			coeff = x.coeff;
			min = x.min;
			max = x.max;
		}

		public virtual IQualifiedDouble Coeff
		{
			get { return coeff; }
			set { coeff = value; }
		}

		// Checks the coefficient: ArgumentOutOfRangeException when it is out of the setting's range.
		protected void CommitSetting()
		{
			double value = Num.V(Coeff);
			if (double.IsNaN(value) || value < min || value > max)
				throw new ArgumentOutOfRangeException("Coeff", value, string.Format("The coefficient must be {0} to {1}.", min, max));
		}
	}

	// High resolution ADC.

	public abstract class HrAdcIntegTimeSetup : AdcCoefficientSetup, IHrAdcIntegTimeSetup
	{
		protected HrAdcIntegTimeSetup(double coeff, double min, double max)
			: base(coeff, min, max)
		{
		}

		protected HrAdcIntegTimeSetup(HrAdcIntegTimeSetup x)
			: base(x)
		{
		}

		public static class IntegrationMode
		{
			public static readonly IDescriptor Auto = new Descriptor("AUTO");
			public static readonly IDescriptor Manual = new Descriptor("MANUAL");
			public static readonly IDescriptor Plc = new Descriptor("PLC");
			public static readonly IDescriptorSet Set = Options.Set(Auto, Manual, Plc);

			public static IDescriptor FindInSet(string name)
			{
				return Options.Find(name, Set);
			}
		}
	}

	// Coefficient: a multiple of the instrument's initial integration time.
	public class HrAdcAutoIntegTimeSetup : HrAdcIntegTimeSetup
	{
		public HrAdcAutoIntegTimeSetup()
			: base(6.0, 1.0, 127.0)
		{
		}

		protected HrAdcAutoIntegTimeSetup(HrAdcAutoIntegTimeSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: a multiple of 80 us.
	public class HrAdcManualIntegTimeSetup : HrAdcIntegTimeSetup
	{
		public HrAdcManualIntegTimeSetup()
			: base(1.0, 1.0, 127.0)
		{
		}

		protected HrAdcManualIntegTimeSetup(HrAdcManualIntegTimeSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: power line cycles.
	public class HrAdcPlcIntegTimeSetup : HrAdcIntegTimeSetup, IHrAdcPlcIntegTimeSetup
	{
		public HrAdcPlcIntegTimeSetup()
			: base(1.0, 1.0, 100.0)
		{
		}

		protected HrAdcPlcIntegTimeSetup(HrAdcPlcIntegTimeSetup x)
			: base(x)
		{
		}
	}

	public class HrAdcSetup : Setup, IHrAdcSetup
	{
		private HrAdcAutoIntegTimeSetup auto;
		private HrAdcManualIntegTimeSetup manual;
		private HrAdcPlcIntegTimeSetup plc;
		private IDescriptor mode;
		private IDescriptor autoZeroSwitch;

		public HrAdcSetup(ISetupContext context, HrAdcAutoIntegTimeSetup auto, HrAdcManualIntegTimeSetup manual,
			HrAdcPlcIntegTimeSetup plc)
			: base(context)
		{
			if (auto == null || manual == null || plc == null) throw new ArgumentNullException();
			this.auto = auto;
			this.manual = manual;
			this.plc = plc;
			mode = HrAdcIntegTimeSetup.IntegrationMode.Auto;
			autoZeroSwitch = SmuOptions.On;
		}

		protected HrAdcSetup(HrAdcSetup x)
			: base(x)
		{
			auto = (HrAdcAutoIntegTimeSetup)x.auto.Clone();
			manual = (HrAdcManualIntegTimeSetup)x.manual.Clone();
			plc = (HrAdcPlcIntegTimeSetup)x.plc.Clone();
			mode = x.mode;
			autoZeroSwitch = x.autoZeroSwitch;
		}

		// The integration time mode; it selects IntegTime.
		public virtual IDescriptor Mode
		{
			get { return mode; }
			set
			{
				if (!Modes.Contains(value)) throw new ArgumentException("Not an integration mode.", "value");
				mode = value;
			}
		}

		public IDescriptorSet Modes
		{
			get { return HrAdcIntegTimeSetup.IntegrationMode.Set; }
		}

		// The integration time setup of the mode in effect; setting one of the three selects its mode.
		public IHrAdcIntegTimeSetup IntegTime
		{
			get
			{
				if (mode == HrAdcIntegTimeSetup.IntegrationMode.Manual) return manual;
				if (mode == HrAdcIntegTimeSetup.IntegrationMode.Plc) return plc;
				return auto;
			}
			set
			{
				if ((object)value == auto) mode = HrAdcIntegTimeSetup.IntegrationMode.Auto;
				else if ((object)value == manual) mode = HrAdcIntegTimeSetup.IntegrationMode.Manual;
				else if ((object)value == plc) mode = HrAdcIntegTimeSetup.IntegrationMode.Plc;
				else throw new ArgumentException("Not an integration time of this ADC.", "value");
			}
		}

		public HrAdcAutoIntegTimeSetup Auto
		{
			get { return auto; }
		}

		public HrAdcManualIntegTimeSetup Manual
		{
			get { return manual; }
		}

		public HrAdcPlcIntegTimeSetup Plc
		{
			get { return plc; }
		}

		public virtual HrAdcAutoIntegTimeSetup AutoIO
		{
			get { return auto; }
			set { auto = Required.NotNull(value, "value"); }
		}

		public virtual HrAdcManualIntegTimeSetup ManualIO
		{
			get { return manual; }
			set { manual = Required.NotNull(value, "value"); }
		}

		public virtual HrAdcPlcIntegTimeSetup PlcIO
		{
			get { return plc; }
			set { plc = Required.NotNull(value, "value"); }
		}

		public IDescriptor AutoZeroSwitch
		{
			get { return autoZeroSwitch; }
			set { autoZeroSwitch = value; }
		}

		public override object Clone()
		{
			return new HrAdcSetup(this);
		}
	}

	// The high resolution ADC of an instrument that has none in use.
	public class NullHrAdcSetup : Setup, IHrAdcSetup
	{
		public NullHrAdcSetup()
		{
		}
	}

	// High speed ADC.

	public abstract class HsAdcAveragingSetup : AdcCoefficientSetup, IHsAdcAveragingSetup
	{
		protected HsAdcAveragingSetup(double coeff, double min, double max)
			: base(coeff, min, max)
		{
		}

		protected HsAdcAveragingSetup(HsAdcAveragingSetup x)
			: base(x)
		{
		}

		public static class AveragingMode
		{
			public static readonly IDescriptor Auto = new Descriptor("AUTO");
			public static readonly IDescriptor Manual = new Descriptor("MANUAL");
			public static readonly IDescriptor Plc = new Descriptor("PLC");
			public static readonly IDescriptor Time = new Descriptor("TIME");
			public static readonly IDescriptorSet Set = Options.Set(Auto, Manual, Plc, Time);

			public static IDescriptor FindInSet(string name)
			{
				return Options.Find(name, Set);
			}
		}
	}

	// Coefficient: a multiple of the instrument's initial number of samples.
	public class HsAdcAutoAveragingSetup : HsAdcAveragingSetup
	{
		public HsAdcAutoAveragingSetup()
			: base(1.0, 1.0, 1023.0)
		{
		}

		protected HsAdcAutoAveragingSetup(HsAdcAutoAveragingSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: the number of samples.
	public class HsAdcManualAveragingSetup : HsAdcAveragingSetup
	{
		public HsAdcManualAveragingSetup()
			: base(1.0, 1.0, 1023.0)
		{
		}

		protected HsAdcManualAveragingSetup(HsAdcManualAveragingSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: power line cycles.
	public class HsAdcPlcAveragingSetup : HsAdcAveragingSetup
	{
		public HsAdcPlcAveragingSetup()
			: base(1.0, 1.0, 100.0)
		{
		}

		protected HsAdcPlcAveragingSetup(HsAdcPlcAveragingSetup x)
			: base(x)
		{
		}
	}

	// Coefficient: the integration time in seconds.
	public class HsAdcTimeAveragingSetup : HsAdcAveragingSetup
	{
		public HsAdcTimeAveragingSetup()
			: base(0.0001, 2e-6, 0.02)
		{
		}

		protected HsAdcTimeAveragingSetup(HsAdcTimeAveragingSetup x)
			: base(x)
		{
		}
	}

	public class HsAdcSetup : Setup
	{
		private HsAdcAutoAveragingSetup auto;
		private HsAdcManualAveragingSetup manual;
		private HsAdcPlcAveragingSetup plc;
		private HsAdcTimeAveragingSetup time;
		private IDescriptor mode;
		private Configuration configuration;

		public HsAdcSetup(ISetupContext context, HsAdcAutoAveragingSetup auto, HsAdcManualAveragingSetup manual,
			HsAdcPlcAveragingSetup plc, HsAdcTimeAveragingSetup time)
			: base(context)
		{
			if (auto == null || manual == null || plc == null || time == null) throw new ArgumentNullException();
			this.auto = auto;
			this.manual = manual;
			this.plc = plc;
			this.time = time;
			mode = HsAdcAveragingSetup.AveragingMode.Auto;
			configuration = Configuration.Standard;
		}

		protected HsAdcSetup(HsAdcSetup x)
			: base(x)
		{
			auto = (HsAdcAutoAveragingSetup)x.auto.Clone();
			manual = (HsAdcManualAveragingSetup)x.manual.Clone();
			plc = (HsAdcPlcAveragingSetup)x.plc.Clone();
			time = (HsAdcTimeAveragingSetup)x.time.Clone();
			mode = x.mode;
			configuration = x.configuration;
		}

		// Standard measurements, or pulsed ones (which average over a time only). HRC and HSC: the same for the I/V list
		// sweep (with a pulsed channel, HSC); Spot and Waveform: the same for the multi channel I/V sweep.
		public enum Configuration
		{
			Standard,
			Pulsed,
			HRC,
			HSC,
			Spot = Standard,
			Waveform = Pulsed
		}

		public Configuration Configured
		{
			get { return configuration; }
		}

		public void Configure(Configuration configuration)
		{
			this.configuration = configuration;
			if (!Modes.Contains(mode)) mode = Modes[0];
		}

		// The averaging mode; it selects Averaging.
		public virtual IDescriptor Mode
		{
			get { return mode; }
			set
			{
				if (!Modes.Contains(value)) throw new ArgumentException("Not an averaging mode.", "value");
				mode = value;
			}
		}

		public IDescriptorSet Modes
		{
			get
			{
				return configuration == Configuration.Pulsed || configuration == Configuration.HSC ?
					Options.Set(HsAdcAveragingSetup.AveragingMode.Time) : HsAdcAveragingSetup.AveragingMode.Set;
			}
		}

		// The averaging setup of the mode in effect; setting one of the four selects its mode.
		public IHsAdcAveragingSetup Averaging
		{
			get
			{
				if (mode == HsAdcAveragingSetup.AveragingMode.Manual) return manual;
				if (mode == HsAdcAveragingSetup.AveragingMode.Plc) return plc;
				if (mode == HsAdcAveragingSetup.AveragingMode.Time) return time;
				return auto;
			}
			set
			{
				if ((object)value == auto) mode = HsAdcAveragingSetup.AveragingMode.Auto;
				else if ((object)value == manual) mode = HsAdcAveragingSetup.AveragingMode.Manual;
				else if ((object)value == plc) mode = HsAdcAveragingSetup.AveragingMode.Plc;
				else if ((object)value == time) mode = HsAdcAveragingSetup.AveragingMode.Time;
				else throw new ArgumentException("Not an averaging of this ADC.", "value");
			}
		}

		public HsAdcAutoAveragingSetup Auto
		{
			get { return auto; }
		}

		public HsAdcManualAveragingSetup Manual
		{
			get { return manual; }
		}

		public HsAdcPlcAveragingSetup Plc
		{
			get { return plc; }
		}

		public HsAdcTimeAveragingSetup Time
		{
			get { return time; }
		}

		public virtual HsAdcAutoAveragingSetup AutoIO
		{
			get { return auto; }
			set { auto = Required.NotNull(value, "value"); }
		}

		public virtual HsAdcManualAveragingSetup ManualIO
		{
			get { return manual; }
			set { manual = Required.NotNull(value, "value"); }
		}

		public virtual HsAdcPlcAveragingSetup PlcIO
		{
			get { return plc; }
			set { plc = Required.NotNull(value, "value"); }
		}

		public virtual HsAdcTimeAveragingSetup TimeIO
		{
			get { return time; }
			set { time = Required.NotNull(value, "value"); }
		}

		public override object Clone()
		{
			return new HsAdcSetup(this);
		}
	}

	// The ADCs of a measurement: the high speed one and, unless disabled, the high resolution one.
	public class AdcSetup : Setup
	{
		private HsAdcSetup hsAdc;
		private HrAdcSetup hrAdc;
		private bool hrAdcEnabled;

		public AdcSetup(ISetupContext context, HsAdcSetup hsAdc, HrAdcSetup hrAdc)
			: base(context)
		{
			if (hsAdc == null || hrAdc == null) throw new ArgumentNullException();
			this.hsAdc = hsAdc;
			this.hrAdc = hrAdc;
			hrAdcEnabled = true;
		}

		protected AdcSetup(AdcSetup x)
			: base(x)
		{
			hsAdc = (HsAdcSetup)x.hsAdc.Clone();
			hrAdc = (HrAdcSetup)x.hrAdc.Clone();
			hrAdcEnabled = x.hrAdcEnabled;
		}

		public HsAdcSetup HsAdc
		{
			get { return hsAdc; }
		}

		public HrAdcSetup HrAdc
		{
			get { return hrAdc; }
		}

		public virtual HsAdcSetup HsAdcIO
		{
			get { return hsAdc; }
			set { hsAdc = Required.NotNull(value, "value"); }
		}

		public virtual HrAdcSetup HrAdcIO
		{
			get { return hrAdc; }
			set { hrAdc = Required.NotNull(value, "value"); }
		}

		public bool HrAdcEnabled
		{
			get { return hrAdcEnabled; }
		}

		public void EnableHrAdc()
		{
			hrAdcEnabled = true;
		}

		public void DisableHrAdc()
		{
			hrAdcEnabled = false;
		}

		// The high resolution ADC, or the null one while it is disabled.
		public IHrAdcSetup GetNullableHrAdc()
		{
			return hrAdcEnabled ? (IHrAdcSetup)hrAdc : GetNullHrAdc();
		}

		protected virtual NullHrAdcSetup GetNullHrAdc()
		{
			return new NullHrAdcSetup();
		}

		public override object Clone()
		{
			return new AdcSetup(this);
		}
	}
}
