// Stand-in for the B1500A's measurement functions (Agilent.B1500.Instrumentation.Models.AgB1500A.Functions): the direct
// control function. Running it gives the enabled commands of the procedure to the simulated instrument in order, then reads
// each named observable once. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
	// The direct control function: port, procedure, monitor and selector setups. CN turns channels on, CL off (no channel:
	// every channel); DV and DI force a voltage or a current on a channel that is on. Each SMU output sees 1 kOhm to
	// common, the CMU Cp = 1 pF and G = 1 uS; a channel that is off reads 0. The index is 1, the time stamp 0.
	public abstract class VersatileSetupFunctionBase : MeasurementFunction
	{
		public delegate string TestSetupNameQuery();

		private ISetupContext context;
		private TestSetupNameQuery queryTestSetupName;
		protected MultiChannelPortSetup port;
		protected VersatileProcedureSetup procedure;
		protected VersatileMonitorSetup monitor;
		protected SelectorSemiconductorRelaySetup selectorRelay;

		protected VersatileSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port, VersatileProcedureSetup procedure,
			VersatileMonitorSetup monitor, SelectorSemiconductorRelaySetup selectorRelay)
			: base(context, port, procedure, monitor, selectorRelay)
		{
			this.context = context;
			this.port = port;
			this.procedure = procedure;
			this.monitor = monitor;
			this.selectorRelay = selectorRelay;
			procedure.Sequence.Context = context;
			monitor.Associate(port);
		}

		protected VersatileSetupFunctionBase(VersatileSetupFunctionBase x)
			: base(x)
		{
			context = x.context;
			queryTestSetupName = x.queryTestSetupName;
			port = (MultiChannelPortSetup)x.port.Clone();
			procedure = (VersatileProcedureSetup)x.procedure.Clone();
			monitor = (VersatileMonitorSetup)x.monitor.Clone();
			selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
			monitor.Associate(port);
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		public VersatileProcedureSetup Procedure
		{
			get { return procedure; }
		}

		public VersatileMonitorSetup Monitor
		{
			get { return monitor; }
		}

		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		// Tells the function how to ask its owner for the name of the test setup it runs for.
		public void SetTestSetupNameQuery(TestSetupNameQuery query)
		{
			queryTestSetupName = query;
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			this.context = context;
			procedure.Sequence.Context = context;
		}

		// Each named observable, the index and the time stamp when named. A name given twice raises DuplicateDataNameException.
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet data = new DatumDescriptorSet();
			foreach (VersatileObservableSetup observable in monitor.Sequence)
			{
				if (observable.Name.Length > 0) data.Add(new DatumDescriptor(observable.Name));
			}
			if (monitor.IndexName.Length > 0) data.Add(new DatumDescriptor(monitor.IndexName));
			if (monitor.TimeStampName.Length > 0) data.Add(new DatumDescriptor(monitor.TimeStampName));
			return data;
		}

		// One point: the enabled commands given in order, then the observables read.
		internal override IEnumerable<IDictionary<string, double>> Simulate()
		{
			DeviceUnderTest dut = new DeviceUnderTest();
			HashSet<string> on = new HashSet<string>();
			foreach (CommandSetup command in procedure.Sequence)
			{
				if (command.Enabled) Give(command, dut, on);
			}

			Dictionary<string, double> point = new Dictionary<string, double>();
			foreach (VersatileObservableSetup observable in monitor.Sequence)
			{
				if (observable.Name.Length > 0) point[observable.Name] = Read(observable, dut, on);
			}
			if (monitor.IndexName.Length > 0) point[monitor.IndexName] = 1;
			if (monitor.TimeStampName.Length > 0) point[monitor.TimeStampName] = 0.0;
			yield return point;
		}

		private void Give(CommandSetup command, DeviceUnderTest dut, HashSet<string> on)
		{
			command.Verify();
			ParameterList parameters = command.Instruction.Parameters;
			if (!parameters.Sealed)
			{
				throw new InvalidOperationException("The command " + command.Mnemonic.Name + " was not evaluated.");
			}
			VersatileCommandSet mnemonic = command.Mnemonic;
			if (mnemonic == VersatileCommandSet.CN || mnemonic == VersatileCommandSet.CL)
			{
				List<ResourceDescriptor> units = new List<ResourceDescriptor>();
				if (parameters.Count == 0) units.AddRange(context.Configuration.Map.GetResourceDescriptors());
				for (int i = 0; i < parameters.Count; i++) units.Add(UnitOf(parameters[i]));
				foreach (ResourceDescriptor unit in units)
				{
					if (mnemonic == VersatileCommandSet.CN)
					{
						on.Add(unit.Name);
					}
					else
					{
						on.Remove(unit.Name);
						dut.Force(unit, true, 0.0);
					}
				}
			}
			else
			{
				ResourceDescriptor unit = UnitOf(parameters[0]);
				if (on.Contains(unit.Name))
				{
					dut.Force(unit, mnemonic == VersatileCommandSet.DV, (double)parameters[2]);
				}
			}
		}

		private static double Read(VersatileObservableSetup observable, DeviceUnderTest dut, HashSet<string> on)
		{
			VersatileObservableType type = observable.Type;
			if (!on.Contains(observable.Unit.Name)) return 0.0;
			if (type == VersatileObservableType.Cp) return CapacitorUnderTest.Capacitance;
			if (type == VersatileObservableType.G) return CapacitorUnderTest.Conductance;
			return dut.Measure(observable.Unit, type == VersatileObservableType.I);
		}

		private ResourceDescriptor UnitOf(object channel)
		{
			return ChannelUnit.Create(context, (int)channel).Channel.Unit;
		}

		[System.Xml.Serialization.XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.VersatileSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			public Binding()
			{
			}

			public Binding(VersatileSetupFunctionBase target)
				: base(target)
			{
			}

			protected Binding(Binding x)
				: base(x)
			{
			}

			public new VersatileSetupFunctionBase Bound
			{
				get { return (VersatileSetupFunctionBase)base.Bound; }
			}

			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
