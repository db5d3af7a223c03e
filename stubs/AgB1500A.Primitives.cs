// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the setup
// context and the fixed instrument configuration, the setup base, option descriptors and the code/data module markers.
// The channel unit setups, their sequences and providers are in the AgB1500A.Primitives.*.cs files beside this one.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	// The instrument a setup is made for.
	public interface ISetupContext
	{
		SetupConfiguration Configuration { get; }

		// The instrument's command I/O that setups program the units through.
		CommandIo Cuio { get; }

		// The switching matrix the instrument measures through; null for none.
		AgB220xA.Primitives.IMatrixSetupContext Matrix { get; }
	}

	// Keeps the commands written to the instrument, in order.
	public class CommandIo
	{
		private readonly List<object> commands = new List<object>();
		private readonly Intrinsics.SpguStatus spgus = new Intrinsics.SpguStatus();

		public void Write(object command)
		{
			if (command == null) throw new ArgumentNullException("command");
			commands.Add(command);
			spgus.Receive(command);
		}

		public object[] Written
		{
			get { return commands.ToArray(); }
		}

		public void Clear()
		{
			commands.Clear();
		}

		// The instrument's SPGUs, as the commands and the functions programmed them.
		public Intrinsics.SpguStatus Spgus
		{
			get { return spgus; }
		}
	}

	public class SetupConfiguration
	{
		private readonly ResourceMap map;

		public SetupConfiguration(ResourceMap map)
		{
			if (map == null) throw new ArgumentNullException("map");
			this.map = map;
		}

		public ResourceMap Map
		{
			get { return map; }
		}
	}

	// The units of a mainframe. Every Get*Descriptors() call returns a new set that the caller may change.
	public class ResourceMap
	{
		private readonly string[] smus;
		private readonly string[] gndus;
		private readonly string[] nullSmus;
		private readonly string[] cmus;
		private readonly string[] spgus;

		public ResourceMap(string[] smus, string[] gndus, string[] nullSmus, string[] cmus, string[] spgus)
		{
			this.smus = (string[])smus.Clone();
			this.gndus = (string[])gndus.Clone();
			this.nullSmus = (string[])nullSmus.Clone();
			this.cmus = (string[])cmus.Clone();
			this.spgus = (string[])spgus.Clone();
		}

		// Every configured unit.
		public ResourceDescriptorList<ResourceDescriptor> GetResourceDescriptors()
		{
			ResourceDescriptorList<ResourceDescriptor> all = new ResourceDescriptorList<ResourceDescriptor>();
			foreach (SmuDescriptor smu in GetSmuDescriptors()) all.Add(smu);
			foreach (SmuDescriptor gndu in GetGnduDescriptors()) all.Add(gndu);
			foreach (SmuDescriptor nullSmu in GetNullSmuDescriptors()) all.Add(nullSmu);
			foreach (string name in cmus) all.Add(CmuDescriptor.Parse(name));
			foreach (SpguDescriptor spgu in GetSpguDescriptors()) all.Add(spgu);
			return all;
		}

		public SpguDescriptorSet SpguDescriptors
		{
			get { return GetSpguDescriptors(); }
		}

		public SmuDescriptorSet GetSmuDescriptors()
		{
			return CreateSmus(smus);
		}

		// The SMUs that are not paired in a source/monitor unit: here every SMU.
		public SmuDescriptorSet GetScuuIndependentSmuDescriptors()
		{
			return CreateSmus(smus);
		}

		public CmuDescriptorSet GetCmuDescriptors()
		{
			CmuDescriptorSet set = new CmuDescriptorSet();
			foreach (string name in cmus) set.Add(CmuDescriptor.Parse(name));
			return set;
		}

		public CmuDescriptorSet CmuDescriptors
		{
			get { return GetCmuDescriptors(); }
		}

		public SmuDescriptorSet GetGnduDescriptors()
		{
			return CreateSmus(gndus);
		}

		public SmuDescriptorSet GetNullSmuDescriptors()
		{
			return CreateSmus(nullSmus);
		}

		public SpguDescriptorSet GetSpguDescriptors()
		{
			SpguDescriptorSet set = new SpguDescriptorSet();
			foreach (string name in spgus) set.Add(SpguDescriptor.Parse(name));
			return set;
		}

		private static SmuDescriptorSet CreateSmus(string[] names)
		{
			SmuDescriptorSet set = new SmuDescriptorSet();
			foreach (string name in names) set.Add(SmuDescriptor.Parse(name));
			return set;
		}
	}

	// The configured B1500A: SMU1-SMU4, CMU1, SPGU1 and SPGU2.
	public class SetupContext : ISetupContext
	{
		private readonly SetupConfiguration configuration;
		private readonly CommandIo cuio = new CommandIo();

		public SetupContext(SetupConfiguration configuration)
		{
			if (configuration == null) throw new ArgumentNullException("configuration");
			this.configuration = configuration;
		}

		public SetupConfiguration Configuration
		{
			get { return configuration; }
		}

		public CommandIo Cuio
		{
			get { return cuio; }
		}

		// The host's configured B2200A.
		public AgB220xA.Primitives.IMatrixSetupContext Matrix
		{
			get { return Spa.Primitives.GlobalContext.Context.Matrix; }
		}

		internal static SetupContext CreateB1500A()
		{
			return new SetupContext(new SetupConfiguration(new ResourceMap(
				new string[] { "SMU1", "SMU2", "SMU3", "SMU4" }, new string[0], new string[0],
				new string[] { "CMU1" }, new string[] { "SPGU1", "SPGU2" })));
		}
	}

	// The context of a setup made without an instrument: no units.
	public class NullSetupContext : ISetupContext
	{
		private static readonly SetupConfiguration empty = new SetupConfiguration(
			new ResourceMap(new string[0], new string[0], new string[0], new string[0], new string[0]));
		private readonly CommandIo cuio = new CommandIo();

		public SetupConfiguration Configuration
		{
			get { return empty; }
		}

		public CommandIo Cuio
		{
			get { return cuio; }
		}

		public AgB220xA.Primitives.IMatrixSetupContext Matrix
		{
			get { return null; }
		}
	}

	// The base of every setup: the context it is made for, cloning and the set-up hook.
	public abstract class Setup : Agilent.B1500.ObjectModels.VolatileObject
	{
		private static readonly ISetupContext globalContext = SetupContext.CreateB1500A();
		private ISetupContext context;

		protected Setup()
			: this(new NullSetupContext())
		{
		}

		protected Setup(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			this.context = context;
		}

		protected Setup(Setup x)
		{
			if (x == null) throw new ArgumentNullException("x");
			context = x.context;
		}

		// The configured instrument that the host's setups are made for.
		public static ISetupContext GlobalContext
		{
			get { return globalContext; }
		}

		public ISetupContext Context
		{
			get { return context; }
		}

		// Every unit of the context's instrument.
		public IResourceDescriptorSet ResDscrsInCtxt
		{
			get { return context.Configuration.Map.GetResourceDescriptors(); }
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		// Puts a setup made without an instrument onto the instrument of the function that runs it.
		internal void Rebind(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (this.context is NullSetupContext) this.context = context;
		}

		// Brings the setup into a consistent state before it is run.
		public virtual void SetUp()
		{
		}

		// The unit the setup is for, when it is a channel unit's setup.
		internal virtual ResourceDescriptor Unit
		{
			get { return null; }
		}
	}

	// The marker types of the instrument's setup modules.
	public class CodeModule : Agilent.B1500.Test.Methods.CodeModule
	{
	}

	public class DataModule : Agilent.B1500.Test.Methods.DataModule
	{
	}

	// The options of a setup: fixed descriptors and the sets they make.
	internal static class Options
	{
		public static DescriptorSet Set(params IDescriptor[] items)
		{
			DescriptorSet set = new DescriptorSet();
			foreach (IDescriptor item in items) set.Add(item);
			return set;
		}

		// The member of the set named name (its Name or its text), or null.
		public static IDescriptor Find(string name, IDescriptorSet set)
		{
			return DescriptorFinder.Find(name, set);
		}
	}

	// Numbers of the setups: values kept as qualified doubles.
	internal static class Num
	{
		public static IQualifiedDouble Q(double value)
		{
			return new FullScaleQualifiedDouble(value);
		}

		public static double V(IQualifiedDouble value)
		{
			return value == null ? double.NaN : value.Value;
		}
	}
}
