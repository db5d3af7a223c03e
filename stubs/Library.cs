// Stand-in for the host framework's function module library (Agilent.B1500.Library): module bindings,
// function module attributes, test data streams and their events. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods;

namespace Agilent.B1500.Library
{
	/// <summary>
	/// A reference to a function module: the module itself when bound to one, and its id (the module's own for a
	/// function module), by which a binding read back from a file finds the module in the store.
	/// </summary>
	public class ModuleBinding
	{
		private Guid moduleId;
		private object module;

		public ModuleBinding() { }

		public ModuleBinding(object target)
		{
			module = target;
			moduleId = target is FunctionModule ? ((FunctionModule)target).ModuleId : Guid.NewGuid();
		}

		public ModuleBinding(Guid moduleId)
		{
			this.moduleId = moduleId;
		}

		protected ModuleBinding(ModuleBinding x)
		{
			Throw.ForNull(x);
			moduleId = x.moduleId;
			module = x.module;
		}

		public Guid ModuleId
		{
			get { return moduleId; }
			set { moduleId = value; }
		}

		// Bound to a module in memory, or to one the store holds by the id.
		public bool IsBindable
		{
			get { return module != null || ModuleStore.Contains(moduleId); }
		}

		// The module; a binding by id reads it from the store the first time (ModuleNotFoundException when the
		// store has none of the id).
		protected object FunctionModule
		{
			get
			{
				if (module == null && moduleId != Guid.Empty) module = ModuleStore.Load(moduleId);
				return module;
			}
		}

		// The binding finds its module: in memory, or in the store by the id.
		public bool IsBound
		{
			get { return module != null || ModuleStore.Contains(moduleId); }
		}

		// The module the binding holds in memory, if any.
		internal object Held
		{
			get { return module; }
		}
	}

	/// <summary>
	/// Names the code module, data module and private profile types of a function module class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class FunctionModuleAttribute : Attribute
	{
		private readonly Type codeModule;
		private readonly Type dataModule;
		private readonly Type privateProfile;
		private bool modificationControl = true;

		public FunctionModuleAttribute(Type codeModule, Type dataModule, Type privateProfile)
		{
			this.codeModule = codeModule;
			this.dataModule = dataModule;
			this.privateProfile = privateProfile;
		}

		public Type CodeModule
		{
			get { return codeModule; }
		}

		public Type DataModule
		{
			get { return dataModule; }
		}

		public Type PrivateProfile
		{
			get { return privateProfile; }
		}

		public bool ModificationControl
		{
			get { return modificationControl; }
			set { modificationControl = value; }
		}
	}

	public static class Throw
	{
		public static void ForNull(object x)
		{
			if (x == null) throw new ArgumentNullException();
		}
	}
}

namespace Agilent.B1500.Library
{
	/// <summary>
	/// What a setup tells the host when its data is ready to stream, or sealed: the setup and its analysis suite.
	/// </summary>
	public class DataEventArgs : EventArgs
	{
		private readonly TestSetup setup;
		private readonly AnalysisSuite analysis;

		public DataEventArgs(TestSetup setup, AnalysisSuite analysis)
		{
			this.setup = setup;
			this.analysis = analysis;
		}

		public TestSetup Setup
		{
			get { return setup; }
		}

		public AnalysisSuite Analysis
		{
			get { return analysis; }
		}
	}

	public delegate void DataEventHandler(TestSetup sender, DataEventArgs args);

	/// <summary>
	/// A stream of data rows; writers and readers hold its lock while they work on it.
	/// </summary>
	public abstract class DataStream
	{
		private readonly object sync = new object();

		public Lock CreateLock()
		{
			return new Lock(sync);
		}

		public sealed class Lock : IDisposable
		{
			private object sync;

			internal Lock(object sync)
			{
				Monitor.Enter(sync);
				this.sync = sync;
			}

			public void Dispose()
			{
				if (sync == null) return;
				Monitor.Exit(sync);
				sync = null;
			}
		}
	}

	/// <summary>
	/// The rows a measurement writes, one value a datum each, until the stream is sealed.
	/// </summary>
	public class TestDataStream : DataStream
	{
		private readonly DatumDescriptorSet descriptors;
		private readonly int partitionSize;
		private readonly List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();
		private bool sealedStream;
		private readonly IStopCondition stopCondition;
		private bool stopped;

		/// <summary>
		/// A stream of one row a partition (a measurement of single points).
		/// </summary>
		public TestDataStream(DatumDescriptorSet descriptors)
			: this(descriptors, 1)
		{
		}

		public TestDataStream(DatumDescriptorSet descriptors, int partitionSize)
		{
			Throw.ForNull(descriptors);
			this.descriptors = descriptors;
			this.partitionSize = partitionSize;
		}

		/// <summary>
		/// A stream that refuses the rows after the one on which the stop condition holds (a sampling stopped early).
		/// </summary>
		public TestDataStream(DatumDescriptorSet descriptors, int partitionSize, IStopCondition stopCondition)
			: this(descriptors, partitionSize)
		{
			Throw.ForNull(stopCondition);
			this.stopCondition = stopCondition;
		}

		public DatumDescriptorSet Descriptors
		{
			get { return descriptors; }
		}

		public int PartitionSize
		{
			get { return partitionSize; }
		}

		public bool Sealed
		{
			get { lock (rows) return sealedStream; }
		}

		/// <summary>
		/// Appends a row; returns the number of rows written, or -1 once the stream is sealed or its stop condition
		/// has held on a row written before.
		/// </summary>
		public int Write(IQualifiedDouble[] row)
		{
			Throw.ForNull(row);
			lock (rows)
			{
				if (sealedStream || stopped) return -1;
				rows.Add((IQualifiedDouble[])row.Clone());
				if (stopCondition != null) stopped = stopCondition.Judge(descriptors, row);
				return 1;
			}
		}

		public int Write(IQualifiedDouble[][] block)
		{
			Throw.ForNull(block);
			int ret = 0;
			for (int i = 0; i < block.Length; i++)
			{
				if (block[i] == null) continue;
				int result = Write(block[i]);
				if (result < 0) return -1;
				ret += result;
			}
			return ret;
		}

		public void Seal()
		{
			lock (rows) sealedStream = true;
		}

		/// <summary>
		/// The data written so far: the descriptors and a copy of the rows.
		/// </summary>
		public TestDataChunk GetChunk()
		{
			lock (rows)
			{
				return new TestDataChunk(descriptors, rows.ToArray(), partitionSize);
			}
		}
	}

	/// <summary>
	/// A snapshot of a test data stream: the data descriptors and the rows, one value a datum.
	/// </summary>
	public class TestDataChunk
	{
		private readonly DatumDescriptorSet data;
		private readonly IQualifiedDouble[][] samples;
		private readonly int partitionSize;

		public TestDataChunk(DatumDescriptorSet data, IQualifiedDouble[][] samples, int partitionSize)
		{
			Throw.ForNull(data);
			Throw.ForNull(samples);
			this.data = data;
			this.samples = samples;
			this.partitionSize = partitionSize;
		}

		public DatumDescriptorSet Data
		{
			get { return data; }
		}

		public IQualifiedDouble[][] DataSamples
		{
			get { return samples; }
		}

		public int PartitionSize
		{
			get { return partitionSize; }
		}
	}
}

namespace Agilent.B1500.Library.ServiceInterface
{
	public class PrivateProfile
	{
	}
}
