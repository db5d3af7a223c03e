// Stand-in for the host's analysis framework (Agilent.B1500.Analysis.Methods): analysis suites and their selector,
// the graph, list and scalar setups a suite shows, auto analysis; and the test setups' output definition
// (Agilent.B1500.Test.Methods.ServiceInterface) and resource label table (...Generic.Primitives.ServiceInterface),
// named where the plug-in's files find them. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using System.Globalization;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Analysis.Methods
{
	public interface IAnalysisSuite
	{
	}

	/// <summary>
	/// What the host shows of a test's results: the setup of its graph, list and scalars, the test data stream
	/// and the named vectors and scalars computed from it.
	/// </summary>
	public class AnalysisSuite : IAnalysisSuite
	{
		private readonly string name;
		private readonly AnalysisSetup setup = new AnalysisSetup();
		private TestDataStream stream;
		private NamedVectorSet vectors;
		private NamedScalarSet scalars;

		public AnalysisSuite(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public AnalysisSetup Setup
		{
			get { return setup; }
		}

		public TestDataStream DataStream
		{
			get { return stream; }
		}

		public NamedVectorSet VectorDataSet
		{
			get { return vectors; }
		}

		public NamedScalarSet ScalarDataSet
		{
			get { return scalars; }
		}

		public void SetDataStream(TestDataStream stream)
		{
			this.stream = stream;
		}

		public void SetVectorDataSet(NamedVectorSet vectors)
		{
			this.vectors = vectors;
		}

		public void SetScalarDataSet(NamedScalarSet scalars)
		{
			this.scalars = scalars;
		}
	}

	/// <summary>
	/// Hands out the analysis suite of a name (one a name, created on first use) and remembers the last one selected.
	/// </summary>
	public class AnalysisSuiteSelector
	{
		private readonly Dictionary<string, AnalysisSuite> suites = new Dictionary<string, AnalysisSuite>();
		private AnalysisSuite selected;

		public AnalysisSuite Selected
		{
			get { return selected; }
		}

		public AnalysisSuite Select(string name)
		{
			string key = name ?? string.Empty;
			AnalysisSuite suite;
			if (!suites.TryGetValue(key, out suite))
			{
				suite = new AnalysisSuite(name);
				suites.Add(key, suite);
			}
			return selected = suite;
		}
	}

	public class AnalysisSetup
	{
		private readonly VectorAnalysisSetup vector = new VectorAnalysisSetup();
		private readonly ScalarAnalysisSetup scalar = new ScalarAnalysisSetup();

		public string Title { get; set; }

		public VectorAnalysisSetup Vector
		{
			get { return vector; }
		}

		public ScalarAnalysisSetup Scalar
		{
			get { return scalar; }
		}
	}

	public class VectorAnalysisSetup
	{
		private readonly GraphAnalysisSetup graph = new GraphAnalysisSetup();
		private readonly ListAnalysisSetup list = new ListAnalysisSetup();

		public GraphAnalysisSetup Graph
		{
			get { return graph; }
		}

		public ListAnalysisSetup List
		{
			get { return list; }
		}
	}

	/// <summary>
	/// The graph: its name, axes, the notes shown beside it and the setup information of the test.
	/// </summary>
	public class GraphAnalysisSetup
	{
		private readonly AxisSetup xAxis = new AxisSetup();
		private readonly List<AxisSetup> yAxes = new List<AxisSetup>();
		private readonly GraphOperation operation = new GraphOperation();
		private List<string> notes = new List<string>();

		public string Name { get; set; }

		public bool Enabled { get; set; }

		public AxisSetup XAxis
		{
			get { return xAxis; }
		}

		public IList<AxisSetup> YAxes
		{
			get { return yAxes; }
		}

		public GraphOperation Operation
		{
			get { return operation; }
		}

		public IList<string> Notes
		{
			get { return notes.AsReadOnly(); }
		}

		public SetupInfo SetupInfo { get; set; }

		public void SetNotes(IList<string> notes)
		{
			this.notes = notes == null ? new List<string>() : new List<string>(notes);
		}
	}

	/// <summary>
	/// What the user does on a graph: the marker, at a data point index (-1: none).
	/// </summary>
	public class GraphOperation
	{
		private int marker = -1;

		public int Marker
		{
			get { return marker; }
			set { marker = value; }
		}

		public void Reset()
		{
			marker = -1;
		}
	}

	/// <summary>
	/// A graph axis: the datum it shows and its range (NaN: scaled to the data).
	/// </summary>
	public class AxisSetup : IAxisDatumDefinition, ICloneable
	{
		private string name;
		private double minimum = double.NaN;
		private double maximum = double.NaN;

		public AxisSetup()
		{
		}

		public AxisSetup(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public double Minimum
		{
			get { return minimum; }
			set { minimum = value; }
		}

		public double Maximum
		{
			get { return maximum; }
			set { maximum = value; }
		}

		DatumDescriptor IAxisDatumDefinition.Datum
		{
			get { return name == null ? null : new DatumDescriptor(name); }
			set { name = value == null ? null : value.Name; }
		}

		IQualifiedDouble IAxisDatumDefinition.LeftBottom
		{
			get { return new QualifiedDouble(minimum); }
			set { minimum = value == null ? double.NaN : value.Value; }
		}

		IQualifiedDouble IAxisDatumDefinition.RightTop
		{
			get { return new QualifiedDouble(maximum); }
			set { maximum = value == null ? double.NaN : value.Value; }
		}

		public void Assign(AxisSetup x)
		{
			if (x == null) throw new ArgumentNullException("x");
			name = x.name;
			minimum = x.minimum;
			maximum = x.maximum;
		}

		/// <summary>
		/// A copy whose range runs from the lower to the higher limit.
		/// </summary>
		public AxisSetup GetAdjustedAxisSetup()
		{
			AxisSetup ret = (AxisSetup)Clone();
			if (minimum > maximum)
			{
				ret.minimum = maximum;
				ret.maximum = minimum;
			}
			return ret;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// The data a list (or the scalar panel) shows, in order.
	/// </summary>
	public class DatumAnalysisSetup
	{
		private readonly List<IDatumDescriptor> data = new List<IDatumDescriptor>();

		public int Count
		{
			get { return data.Count; }
		}

		public IDatumDescriptor this[int index]
		{
			get { return data[index]; }
		}

		public void Add(IDatumDescriptor datum)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			data.Add(datum);
		}

		public void Clear()
		{
			data.Clear();
		}
	}

	public class ListAnalysisSetup : DatumAnalysisSetup
	{
	}

	public class ScalarAnalysisSetup : DatumAnalysisSetup
	{
	}

	/// <summary>
	/// The vectors computed for the data of a test (measured data and user functions), by datum.
	/// </summary>
	public class NamedVectorSet
	{
		private readonly List<KeyValuePair<IDatumDescriptor, VectorDataType>> items = new List<KeyValuePair<IDatumDescriptor, VectorDataType>>();

		public int Count
		{
			get { return items.Count; }
		}

		public KeyValuePair<IDatumDescriptor, VectorDataType> this[int index]
		{
			get { return items[index]; }
		}

		public void Add(IDatumDescriptor datum, VectorDataType vector)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			items.Add(new KeyValuePair<IDatumDescriptor, VectorDataType>(datum, vector));
		}

		public void Clear()
		{
			items.Clear();
		}
	}

	/// <summary>
	/// The scalars (analysis functions) of a test, by datum.
	/// </summary>
	public class NamedScalarSet
	{
		private readonly List<KeyValuePair<IDatumDescriptor, Function>> items = new List<KeyValuePair<IDatumDescriptor, Function>>();

		public int Count
		{
			get { return items.Count; }
		}

		public KeyValuePair<IDatumDescriptor, Function> this[int index]
		{
			get { return items[index]; }
		}

		public void Add(IDatumDescriptor datum, Function scalar)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			items.Add(new KeyValuePair<IDatumDescriptor, Function>(datum, scalar));
		}

		public void Clear()
		{
			items.Clear();
		}
	}

	/// <summary>
	/// The auto analysis of a test: whether it is done (Nop: not done) and at which VAR2 step, as a count or a script.
	/// </summary>
	public class AutoAnalysisSetup : IAutoAnalysisSetup, ICloneable
	{
		private bool nop = true;
		private int var2StepCount = 1;
		private string var2StepScript;
		private int marker = -1;
		private AnalysisSuite bound;
		private int signals;

		public bool Nop
		{
			get { return nop; }
			set { nop = value; }
		}

		public int Var2StepCount
		{
			get { return var2StepCount; }
			set { var2StepCount = value; }
		}

		public string Var2StepScript
		{
			get { return var2StepScript; }
			set { var2StepScript = value; }
		}

		/// <summary>
		/// The point (index in the first VAR1 sweep) the analysis puts the graph's marker on; -1: none.
		/// </summary>
		public int Marker
		{
			get { return marker; }
			set { marker = value; }
		}

		/// <summary>
		/// The analysis suite the analysis works on.
		/// </summary>
		public AnalysisSuite BoundSuite
		{
			get { return bound; }
		}

		/// <summary>
		/// How many times the analysis was signalled done.
		/// </summary>
		public int Signals
		{
			get { return signals; }
		}

		public void BindOutput(AnalysisSuite suite)
		{
			if (suite == null) throw new ArgumentNullException("suite");
			bound = suite;
		}

		public void Signal()
		{
			signals++;
		}

		public object Clone()
		{
			AutoAnalysisSetup ret = (AutoAnalysisSetup)MemberwiseClone();
			ret.bound = null;
			ret.signals = 0;
			return ret;
		}

		public void Pack(IParameterPack package, string prefix)
		{
			if (package == null) throw new ArgumentNullException("package");
			package.AddParameter(prefix + ".Enabled", 0, !nop);
			package.AddParameter(prefix + ".Var2Step", 0, var2StepCount);
			if (var2StepScript != null) package.AddParameter(prefix + ".Var2StepScript", 0, var2StepScript);
			if (marker >= 0) package.AddParameter(prefix + ".Marker", 0, marker);
		}

		public void Unpack(IParameterPack package, string prefix)
		{
			if (package == null) throw new ArgumentNullException("package");
			bool enabled = false;
			int step = 1;
			string script = null;
			Parameter p = package.Parameters[prefix + ".Enabled", 0];
			if (p != null) p.GetValue(ref enabled);
			p = package.Parameters[prefix + ".Var2Step", 0];
			if (p != null) p.GetValue(ref step);
			p = package.Parameters[prefix + ".Var2StepScript", 0];
			if (p != null) p.GetValue(ref script);
			int point = -1;
			p = package.Parameters[prefix + ".Marker", 0];
			if (p != null) p.GetValue(ref point);
			marker = point;
			nop = !enabled;
			var2StepCount = step;
			var2StepScript = script;
		}

		public class Binding : ModuleBinding
		{
			public Binding()
			{
			}

			public Binding(AutoAnalysisSetup target) : base(target)
			{
			}

			protected Binding(Binding x) : base(x)
			{
			}

			public AutoAnalysisSetup Bound
			{
				get { return (AutoAnalysisSetup)FunctionModule; }
			}

			public virtual Binding Clone()
			{
				return new Binding(this);
			}
		}
	}

	/// <summary>
	/// Runs an auto analysis setup on a suite: binds it, finds the VAR2 step to analyze (the script, evaluated with
	/// the pool's objects, or the count) and signals it done. A step the suite's data does not have aborts the run
	/// (ProgramAbendException around AutoAnalysisDataNotFoundException).
	/// </summary>
	public class AutoAnalysisPlugin
	{
		private readonly AutoAnalysisSetup setup;

		public AutoAnalysisPlugin(AutoAnalysisSetup setup)
		{
			if (setup == null) throw new ArgumentNullException("setup");
			this.setup = setup;
		}

		public void Preprocess(AnalysisSuite suite)
		{
			setup.BindOutput(suite);
		}

		public void Run(IdentifiableScriptObjectPool pool)
		{
			Run(pool, true);
		}

		public void Run(IdentifiableScriptObjectPool pool, bool signal)
		{
			int step = setup.Var2StepCount;
			if (setup.Var2StepScript != null)
			{
				try
				{
					step = (int)Convert.ToDouble(new ExpressionParser().Parse(setup.Var2StepScript, pool).DoEvaluation(), CultureInfo.InvariantCulture);
				}
				catch (NlsException x)
				{
					throw new ProgramAbendException(x);
				}
			}
			if (step < 1) throw new ProgramAbendException(new AutoAnalysisDataNotFoundException());
			if (setup.BoundSuite != null) setup.BoundSuite.Setup.Vector.Graph.Operation.Marker = setup.Marker;
			if (signal) setup.Signal();
		}

		public void Postprocess(AnalysisSuite suite)
		{
			setup.BindOutput(suite);
		}
	}
}

namespace Agilent.B1500.Analysis.Methods.ServiceInterface
{
	/// <summary>
	/// The data an auto analysis asks for (its VAR2 step) is not there.
	/// </summary>
	public class AutoAnalysisDataNotFoundException : NlsException
	{
		public AutoAnalysisDataNotFoundException() : base("The data for the auto analysis is not found.")
		{
		}
	}

	public class AutoAnalysisFailureException : NlsException
	{
		public AutoAnalysisFailureException(Exception innerException)
			: base("The auto analysis failed.", innerException)
		{
		}
	}
}

namespace Agilent.B1500.Test.Methods.ServiceInterface
{
	public interface IOutputDefinition
	{
		IGraphicOutputDefinition Graph { get; }
		IDatumOutputDefinitionList List { get; }

		void Inspect();
	}

	/// <summary>
	/// The graph of an output: whether it is shown, its X axis and its Y axes.
	/// </summary>
	public interface IGraphicOutputDefinition
	{
		bool Enabled { get; set; }
		IAxisDatumDefinition XAxis { get; }
		IAxisDatumDefinitionList YAxes { get; }
	}

	/// <summary>
	/// A graph axis: the datum it shows, from LeftBottom to RightTop.
	/// </summary>
	public interface IAxisDatumDefinition
	{
		DatumDescriptor Datum { get; set; }
		IQualifiedDouble LeftBottom { get; set; }
		IQualifiedDouble RightTop { get; set; }
	}

	public interface IAxisDatumDefinitionList
	{
		int Count { get; }
		IAxisDatumDefinition this[int index] { get; }

		IAxisDatumDefinition Add();
		void Remove(IAxisDatumDefinition axis);
	}

	/// <summary>
	/// A datum on the list (or the scalar panel) of an output.
	/// </summary>
	public interface IDatumOutputDefinition
	{
		DatumDescriptor Datum { get; set; }
	}

	public interface IDatumOutputDefinitionList
	{
		int Count { get; }
		IDatumOutputDefinition this[int index] { get; }

		IDatumOutputDefinition Add();
		void Remove(IDatumOutputDefinition datum);
	}

	public interface IAutoAnalysisSetup
	{
	}

	/// <summary>
	/// What a test setup outputs: the graph (X axis and Y axes by datum), the list and scalar data, and the data
	/// handed to the host's context after a run (External). With nothing on the graph and the list, every datum
	/// of the setup (SetData) is output.
	/// </summary>
	public class OutputDefinition : IOutputDefinition, ICloneable
	{
		private DatumDescriptorSet data = new DatumDescriptorSet();
		private GraphOutput graph = new GraphOutput();
		private DatumOutputList list = new DatumOutputList();
		private DatumOutputList scalar = new DatumOutputList();
		private ExternalOutput external = new ExternalOutput();
		private ScriptContextQuery externalContextQuery;

		public OutputDefinition()
		{
		}

		/// <summary>
		/// Whether there is anything to output: the graph, or data on the list or the scalar panel.
		/// </summary>
		public bool Operable
		{
			get { return graph.Enabled || list.Count > 0 || scalar.Count > 0; }
		}

		public GraphOutput Graph
		{
			get { return graph; }
		}

		IGraphicOutputDefinition IOutputDefinition.Graph
		{
			get { return graph; }
		}

		public DatumOutputList List
		{
			get { return list; }
		}

		IDatumOutputDefinitionList IOutputDefinition.List
		{
			get { return list; }
		}

		public DatumOutputList Scalar
		{
			get { return scalar; }
		}

		public ExternalOutput External
		{
			get { return external; }
		}

		public OutputDefinition SetData(DatumDescriptorSet data)
		{
			if (data == null) throw new ArgumentNullException("data");
			this.data = data.Clone();
			return this;
		}

		public void SetExternalContextQuery(ScriptContextQuery query)
		{
			if (query == null) throw new ArgumentNullException("query");
			externalContextQuery = query;
		}

		/// <summary>
		/// Checks the output refers only to data of the setup (when the setup has told them).
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (data.Count == 0) return;
			foreach (string name in ConfiguredNames())
			{
				if (data.IndexOf(new DatumDescriptor(name)) < 0) throw new ArgumentException("No data named " + name + " to output.");
			}
		}

		/// <summary>
		/// Checks every axis of the graph and every datum of the list and the scalar panel names a datum.
		/// </summary>
		public void Inspect()
		{
			for (int i = 0; i < graph.YAxes.Count; i++)
			{
				if (graph.YAxes[i].Name == null) throw new ArgumentException("A Y axis of the graph shows no datum.");
			}
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Datum.Name == null) throw new ArgumentException("A datum of the list has no name.");
			}
			for (int i = 0; i < scalar.Count; i++)
			{
				if (scalar[i].Datum.Name == null) throw new ArgumentException("A scalar has no name.");
			}
		}

		/// <summary>
		/// Adds to the collection the data on the graph and the list (all the setup's data when none is chosen).
		/// </summary>
		public void CollectDataReference(DatumDescriptorSet collection)
		{
			if (collection == null) throw new ArgumentNullException("collection");
			List<string> names = ConfiguredNames();
			if (graph.XAxis.Name == null && graph.YAxes.Count == 0 && list.Count == 0)
			{
				for (int i = 0; i < data.Count; i++) names.Add(data[i].Name);
			}
			foreach (string name in names)
			{
				DatumDescriptor d = new DatumDescriptor(name);
				if (collection.IndexOf(d) < 0) collection.Add(d);
			}
		}

		private List<string> ConfiguredNames()
		{
			List<string> ret = new List<string>();
			if (graph.XAxis.Name != null) ret.Add(graph.XAxis.Name);
			for (int i = 0; i < graph.YAxes.Count; i++)
			{
				if (graph.YAxes[i].Name != null) ret.Add(graph.YAxes[i].Name);
			}
			for (int i = 0; i < list.Count; i++) ret.Add(list[i].Datum.Name);
			for (int i = 0; i < scalar.Count; i++) ret.Add(scalar[i].Datum.Name);
			return ret;
		}

		public object Clone()
		{
			OutputDefinition ret = (OutputDefinition)MemberwiseClone();
			ret.data = data.Clone();
			ret.graph = graph.Clone();
			ret.list = list.Clone();
			ret.scalar = scalar.Clone();
			ret.external = external.Clone();
			return ret;
		}

		public void Pack(IParameterPack package)
		{
			if (package == null) throw new ArgumentNullException("package");
			package.AddParameter("Display.Graph.Enabled", 0, graph.Enabled);
			PackAxis(package, "Display.Graph.X", 0, graph.XAxis);
			for (int i = 0; i < graph.YAxes.Count; i++) PackAxis(package, "Display.Graph.Y", i, graph.YAxes[i]);
			list.Pack(package, "Display.List.Name");
			scalar.Pack(package, "Display.Scalar.Name");
			external.Pack(package, "Display.External.Name");
		}

		public void Unpack(IParameterPack package)
		{
			if (package == null) throw new ArgumentNullException("package");
			bool enabled = true;
			Parameter p = package.Parameters["Display.Graph.Enabled", 0];
			if (p != null) p.GetValue(ref enabled);
			graph.Enabled = enabled;
			graph.XAxis.Assign(UnpackAxis(package, "Display.Graph.X", 0) ?? new AxisSetup());
			graph.YAxes.Clear();
			int[] positions = package.Parameters.IndicesOf("Display.Graph.Y.Name");
			List<int> indices = new List<int>();
			foreach (int position in positions) indices.Add(package.Parameters[position].Index);
			indices.Sort();
			foreach (int i in indices) graph.YAxes.Add(UnpackAxis(package, "Display.Graph.Y", i));
			list.Unpack(package, "Display.List.Name");
			scalar.Unpack(package, "Display.Scalar.Name");
			external.Unpack(package, "Display.External.Name");
		}

		private static void PackAxis(IParameterPack package, string prefix, int index, AxisSetup axis)
		{
			if (axis.Name == null) return;
			package.AddParameter(prefix + ".Name", index, axis.Name);
			if (!double.IsNaN(axis.Minimum)) package.AddParameter(prefix + ".Min", index, axis.Minimum);
			if (!double.IsNaN(axis.Maximum)) package.AddParameter(prefix + ".Max", index, axis.Maximum);
		}

		private static AxisSetup UnpackAxis(IParameterPack package, string prefix, int index)
		{
			Parameter p = package.Parameters[prefix + ".Name", index];
			if (p == null) return null;
			string name = null;
			p.GetValue(ref name);
			AxisSetup ret = new AxisSetup(name);
			double limit = double.NaN;
			p = package.Parameters[prefix + ".Min", index];
			if (p != null) p.GetValue(ref limit);
			ret.Minimum = limit;
			limit = double.NaN;
			p = package.Parameters[prefix + ".Max", index];
			if (p != null) p.GetValue(ref limit);
			ret.Maximum = limit;
			return ret;
		}

		public class GraphOutput : IGraphicOutputDefinition
		{
			private bool enabled = true;
			private AxisSetup xAxis = new AxisSetup();
			private List<AxisSetup> yAxes = new List<AxisSetup>();

			public bool Enabled
			{
				get { return enabled; }
				set { enabled = value; }
			}

			public AxisSetup XAxis
			{
				get { return xAxis; }
			}

			public IList<AxisSetup> YAxes
			{
				get { return yAxes; }
			}

			IAxisDatumDefinition IGraphicOutputDefinition.XAxis
			{
				get { return xAxis; }
			}

			IAxisDatumDefinitionList IGraphicOutputDefinition.YAxes
			{
				get { return new AxisList(yAxes); }
			}

			private sealed class AxisList : IAxisDatumDefinitionList
			{
				private readonly List<AxisSetup> axes;

				public AxisList(List<AxisSetup> axes)
				{
					this.axes = axes;
				}

				public int Count
				{
					get { return axes.Count; }
				}

				public IAxisDatumDefinition this[int index]
				{
					get { return axes[index]; }
				}

				public IAxisDatumDefinition Add()
				{
					AxisSetup axis = new AxisSetup();
					axes.Add(axis);
					return axis;
				}

				public void Remove(IAxisDatumDefinition axis)
				{
					axes.Remove(axis as AxisSetup);
				}
			}

			internal GraphOutput Clone()
			{
				GraphOutput ret = (GraphOutput)MemberwiseClone();
				ret.xAxis = (AxisSetup)xAxis.Clone();
				ret.yAxes = new List<AxisSetup>();
				foreach (AxisSetup a in yAxes) ret.yAxes.Add((AxisSetup)a.Clone());
				return ret;
			}
		}

		public class DatumOutput : IDatumOutputDefinition
		{
			private DatumDescriptor datum;

			public DatumOutput(string name)
			{
				datum = new DatumDescriptor(name);
			}

			public DatumDescriptor Datum
			{
				get { return datum; }
			}

			DatumDescriptor IDatumOutputDefinition.Datum
			{
				get { return datum; }
				set { datum = new DatumDescriptor(value == null ? null : value.Name); }
			}
		}

		public class DatumOutputList : IDatumOutputDefinitionList
		{
			private List<DatumOutput> items = new List<DatumOutput>();

			public int Count
			{
				get { return items.Count; }
			}

			public DatumOutput this[int index]
			{
				get { return items[index]; }
			}

			IDatumOutputDefinition IDatumOutputDefinitionList.this[int index]
			{
				get { return items[index]; }
			}

			public void Add(string name)
			{
				if (name == null) throw new ArgumentNullException("name");
				items.Add(new DatumOutput(name));
			}

			IDatumOutputDefinition IDatumOutputDefinitionList.Add()
			{
				DatumOutput datum = new DatumOutput(null);
				items.Add(datum);
				return datum;
			}

			public void Remove(IDatumOutputDefinition datum)
			{
				items.Remove(datum as DatumOutput);
			}

			public void Clear()
			{
				items.Clear();
			}

			internal DatumOutputList Clone()
			{
				DatumOutputList ret = new DatumOutputList();
				foreach (DatumOutput d in items) ret.Add(d.Datum.Name);
				return ret;
			}

			internal void Pack(IParameterPack package, string name)
			{
				for (int i = 0; i < items.Count; i++) package.AddParameter(name, i, items[i].Datum.Name);
			}

			internal void Unpack(IParameterPack package, string name)
			{
				items.Clear();
				SortedDictionary<int, string> found = new SortedDictionary<int, string>();
				foreach (int position in package.Parameters.IndicesOf(name))
				{
					Parameter p = package.Parameters[position];
					string value = null;
					p.GetValue(ref value);
					if (value != null) found[p.Index] = value;
				}
				foreach (string value in found.Values) Add(value);
			}
		}

		/// <summary>
		/// The data handed to the host's context after a run: each named vector of the setup's context becomes a
		/// constant of the host's.
		/// </summary>
		public class ExternalOutput : DatumOutputList
		{
			public void Assign(IScriptContext external, IScriptContext internalContext)
			{
				if (external == null) throw new ArgumentNullException("external");
				if (internalContext == null) throw new ArgumentNullException("internalContext");
				for (int i = 0; i < Count; i++)
				{
					string name = this[i].Datum.Name;
					external.Add(new Constant(name, new VectorDataType(internalContext.EvaluateAsNumericVector(name))));
				}
			}

			internal new ExternalOutput Clone()
			{
				ExternalOutput ret = new ExternalOutput();
				for (int i = 0; i < Count; i++) ret.Add(this[i].Datum.Name);
				return ret;
			}
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
	/// <summary>
	/// The labels a test gives its instrument units ("V1/I1" for a SMU), by unit.
	/// </summary>
	public class ResourceLabelTable
	{
		private readonly List<KeyValuePair<IResourceDescriptor, string>> items = new List<KeyValuePair<IResourceDescriptor, string>>();

		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// The unit's label, or null.
		/// </summary>
		public string this[IResourceDescriptor unit]
		{
			get
			{
				foreach (KeyValuePair<IResourceDescriptor, string> item in items)
				{
					if (object.Equals(item.Key, unit)) return item.Value;
				}
				return null;
			}
		}

		/// <summary>
		/// Labels the unit (a label given before is replaced).
		/// </summary>
		public void Add(IResourceDescriptor unit, string label)
		{
			if (unit == null) throw new ArgumentNullException("unit");
			for (int i = 0; i < items.Count; i++)
			{
				if (object.Equals(items[i].Key, unit))
				{
					items[i] = new KeyValuePair<IResourceDescriptor, string>(unit, label);
					return;
				}
			}
			items.Add(new KeyValuePair<IResourceDescriptor, string>(unit, label));
		}
	}
}
