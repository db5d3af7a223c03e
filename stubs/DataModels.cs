// Stand-in for the host framework's data models (Agilent.B1500.DataModels): descriptors, descriptor sets,
// qualified doubles and their vectors, datum descriptors, data process macros and setup information.
// Written from how the primitive tests plug-in calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.DataModels
{
	// Descriptors: named items of a fixed set (modes, functions, units).

	public interface IDescriptor
	{
		string Name { get; }
	}

	public interface IDescriptorSet
	{
		int Count { get; }
		IDescriptor this[int index] { get; }
		bool Contains(IDescriptor item);
		int IndexOf(IDescriptor item);
	}

	public class Descriptor : IDescriptor
	{
		private string name;

		public Descriptor()
		{
		}

		public Descriptor(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			return name ?? string.Empty;
		}

		public override bool Equals(object obj)
		{
			Descriptor other = obj as Descriptor;
			return other != null && other.GetType() == GetType() && string.Equals(other.name, name);
		}

		public override int GetHashCode()
		{
			return name == null ? 0 : name.GetHashCode();
		}
	}

	public class DescriptorSet : IDescriptorSet, IEnumerable<IDescriptor>
	{
		private readonly List<IDescriptor> items = new List<IDescriptor>();

		public int Count
		{
			get { return items.Count; }
		}

		public IDescriptor this[int index]
		{
			get { return items[index]; }
		}

		public void Add(IDescriptor item)
		{
			items.Add(item);
		}

		public bool Contains(IDescriptor item)
		{
			return IndexOf(item) >= 0;
		}

		public int IndexOf(IDescriptor item)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (object.Equals(items[i], item)) return i;
			}
			return -1;
		}

		public IEnumerator<IDescriptor> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public static class DescriptorFinder
	{
		// The member of the set named the given text, or null.
		public static IDescriptor Find(string name, IDescriptorSet set)
		{
			if (name == null || set == null) return null;
			for (int i = 0; i < set.Count; i++)
			{
				IDescriptor d = set[i];
				if (d != null && (d.Name == name || d.ToString() == name)) return d;
			}
			return null;
		}
	}

	// Qualified doubles: a value and its validity.

	public interface IQualifiedDouble : ICloneable
	{
		double Value { get; set; }
	}

	public class ValidityQualifier
	{
	}

	public class InvalidValidityQualifier : ValidityQualifier
	{
	}

	// The base of the qualified doubles that scripts compute with (a script function's numeric arguments).
	public abstract class QualifiedDoubleBase : IQualifiedDouble
	{
		public abstract double Value { get; set; }

		public abstract object Clone();
	}

	public class QualifiedDouble : QualifiedDoubleBase, ICloneable
	{
		private double value;
		private ValidityQualifier validity;

		// A valid qualified double without a value yet (NaN).
		public QualifiedDouble() : this(double.NaN)
		{
		}

		public QualifiedDouble(double value) : this(value, new ValidityQualifier())
		{
		}

		public QualifiedDouble(double value, ValidityQualifier validity)
		{
			this.value = value;
			this.validity = validity ?? new ValidityQualifier();
		}

		public QualifiedDouble(IQualifiedDouble x) : this(x == null ? double.NaN : x.Value)
		{
		}

		// A value as the instrument reports it, with its range and status codes; the stand-in keeps the value and validity.
		public QualifiedDouble(double value, int range, int status, ValidityQualifier validity) : this(value, validity)
		{
		}

		public override double Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public class FullScaleQualifiedDouble : QualifiedDouble
	{
		public FullScaleQualifiedDouble(double value) : base(value)
		{
		}

		public FullScaleQualifiedDouble(double value, ValidityQualifier validity) : base(value, validity)
		{
		}
	}

	public class IntegralQualifiedDouble : QualifiedDouble
	{
		public IntegralQualifiedDouble(double value) : base(value)
		{
		}

		public IntegralQualifiedDouble(double value, ValidityQualifier validity) : base(value, validity)
		{
		}
	}

	public interface IQualifiedDoubleVectorCollection
	{
		int Count { get; }
		IQualifiedDouble[] this[int index] { get; }
	}

	public class QualifiedDoubleVectorCollection : IQualifiedDoubleVectorCollection
	{
		private readonly IQualifiedDouble[][] vectors;

		// count empty vectors
		public QualifiedDoubleVectorCollection(int count)
		{
			vectors = new IQualifiedDouble[count][];
			for (int i = 0; i < count; i++) vectors[i] = new IQualifiedDouble[0];
		}

		public QualifiedDoubleVectorCollection(IQualifiedDouble[][] vectors)
		{
			this.vectors = vectors ?? new IQualifiedDouble[0][];
		}

		public int Count
		{
			get { return vectors.Length; }
		}

		public IQualifiedDouble[] this[int index]
		{
			get { return vectors[index]; }
		}
	}

	// From MinValue to MaxValue.
	public class QualifiedDoubleRange
	{
		private readonly IQualifiedDouble minValue;
		private readonly IQualifiedDouble maxValue;

		public QualifiedDoubleRange(IQualifiedDouble minValue, IQualifiedDouble maxValue)
		{
			if (minValue == null || maxValue == null) throw new ArgumentNullException();
			this.minValue = minValue;
			this.maxValue = maxValue;
		}

		public IQualifiedDouble MinValue
		{
			get { return minValue; }
		}

		public IQualifiedDouble MaxValue
		{
			get { return maxValue; }
		}
	}

	// Physical units and their display.

	public sealed class PhysicalUnit
	{
		public static readonly PhysicalUnit None = new PhysicalUnit("");
		public static readonly PhysicalUnit Voltage = new PhysicalUnit("V");
		public static readonly PhysicalUnit Current = new PhysicalUnit("A");
		public static readonly PhysicalUnit Time = new PhysicalUnit("s");

		private readonly string symbol;

		private PhysicalUnit(string symbol)
		{
			this.symbol = symbol;
		}

		public override string ToString()
		{
			return symbol;
		}
	}

	public static class UnitPrefixConverter
	{
		private static readonly string[] prefixes = { "f", "p", "n", "u", "m", "", "k", "M", "G" };

		// 0.0012 -> "1.2m"
		public static string ConvertToString(IQualifiedDouble value)
		{
			if (value == null) return string.Empty;
			double v = value.Value;
			if (v == 0.0 || double.IsNaN(v) || double.IsInfinity(v)) return v.ToString(CultureInfo.InvariantCulture);
			int exponent = (int)Math.Floor(Math.Log10(Math.Abs(v)) / 3.0);
			exponent = Math.Max(-5, Math.Min(3, exponent));
			double scaled = v / Math.Pow(1000.0, exponent);
			return Math.Round(scaled, 6).ToString(CultureInfo.InvariantCulture) + prefixes[exponent + 5];
		}
	}

	// Datum descriptors: the named data a test yields.

	public interface IDatumDescriptor : IDescriptor
	{
	}

	public interface IDatumDescriptorSet
	{
		int Count { get; }
		IDatumDescriptor this[int index] { get; }
	}

	public class DatumDescriptor : IDatumDescriptor, ICloneable
	{
		private string name;
		private QualifiedDoubleRange range;
		private PhysicalUnit unit = PhysicalUnit.None;

		public DatumDescriptor(string name)
		{
			this.name = name;
		}

		// A datum with the range its values are shown in; the label is the host's display.
		public DatumDescriptor(string name, string label, PhysicalUnit unit, QualifiedDoubleRange range)
			: this(name)
		{
			this.range = range;
			this.unit = unit ?? PhysicalUnit.None;
		}

		public string Name
		{
			get { return name; }
		}

		// The range the datum is shown in; null when not given.
		public QualifiedDoubleRange Range
		{
			get { return range; }
		}

		// The unit of the datum's values; PhysicalUnit.None when not given.
		public PhysicalUnit Unit
		{
			get { return unit; }
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return name ?? string.Empty;
		}

		public override bool Equals(object obj)
		{
			IDatumDescriptor other = obj as IDatumDescriptor;
			return other != null && string.Equals(other.Name, name);
		}

		public override int GetHashCode()
		{
			return name == null ? 0 : name.GetHashCode();
		}
	}

	// A set of data, unique by name.
	public class DatumDescriptorSet : IDatumDescriptorSet, IDescriptorSet
	{
		private readonly List<DatumDescriptor> items = new List<DatumDescriptor>();

		public int Count
		{
			get { return items.Count; }
		}

		public DatumDescriptor this[int index]
		{
			get { return items[index]; }
		}

		IDatumDescriptor IDatumDescriptorSet.this[int index]
		{
			get { return items[index]; }
		}

		IDescriptor IDescriptorSet.this[int index]
		{
			get { return items[index]; }
		}

		// Whether the set has a datum of the item's name.
		public bool Contains(IDescriptor item)
		{
			return ((IDescriptorSet)this).IndexOf(item) >= 0;
		}

		int IDescriptorSet.IndexOf(IDescriptor item)
		{
			return IndexOf(item as IDatumDescriptor);
		}

		// Throws DuplicateDataNameException when the set has a datum of that name already.
		public void Add(DatumDescriptor datum)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			if (IndexOf(datum) >= 0) throw new DuplicateDataNameException(datum.Name);
			items.Add(datum);
		}

		public int IndexOf(IDatumDescriptor datum)
		{
			if (datum == null) return -1;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Name == datum.Name) return i;
			}
			return -1;
		}

		public void Clear()
		{
			items.Clear();
		}

		public DatumDescriptorSet Clone()
		{
			DatumDescriptorSet ret = new DatumDescriptorSet();
			foreach (DatumDescriptor d in items) ret.items.Add((DatumDescriptor)d.Clone());
			return ret;
		}
	}

	public class DuplicateDataNameException : NlsException
	{
		private readonly string dataName;

		public DuplicateDataNameException(string dataName)
			: base("Duplicate data name: " + dataName)
		{
			this.dataName = dataName;
		}

		public string DataName
		{
			get { return dataName; }
		}
	}

	// Setup information handed to the graph.
	public class SetupInfo
	{
		public string Var2Name { get; set; }
		public double Var2Start { get; set; }
		public double Var2StepWidth { get; set; }
		public int Var2StepCount { get; set; }
		public double[] Var2Values { get; set; }
	}

	public enum ParameterType
	{
		Normal
	}
}

namespace Agilent.B1500.DataModels
{
	// Data process macros: user functions (operation) and analysis functions, each a name, a unit and a procedure.

	public interface IMacroDefinition
	{
		string Name { get; set; }
		string Unit { get; set; }
		string Procedure { get; set; }
	}

	public interface IMacroDefinitionSet
	{
		int Count { get; }
		IMacroDefinition this[int index] { get; }

		IMacroDefinition Add();
		void Remove(IMacroDefinition macro);
	}

	public class MacroDefinition : IMacroDefinition, ICloneable
	{
		// Answers the identifiers (function or variable names) a macro may refer to.
		public delegate string[] IdentifierQuery();

		private string name;
		private string unit;
		private string procedure;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		public string Procedure
		{
			get { return procedure; }
			set { procedure = value; }
		}

		public DatumDescriptor Datum
		{
			get { return new DatumDescriptor(name); }
		}

		public FunctionMacro ToFunctionMacro()
		{
			return new FunctionMacro(name, procedure);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class MacroDefinitionSet : IMacroDefinitionSet, ICloneable
	{
		private static readonly Regex identifier = new Regex(@"[A-Za-z_][A-Za-z_0-9']*");

		private readonly List<MacroDefinition> items = new List<MacroDefinition>();
		private MacroDefinition.IdentifierQuery functionQuery;
		private MacroDefinition.IdentifierQuery variableQuery;

		public int Count
		{
			get { return items.Count; }
		}

		public MacroDefinition this[int index]
		{
			get { return items[index]; }
		}

		IMacroDefinition IMacroDefinitionSet.this[int index]
		{
			get { return items[index]; }
		}

		// Appends a new, empty macro and returns it.
		public MacroDefinition Add()
		{
			MacroDefinition m = new MacroDefinition();
			items.Add(m);
			return m;
		}

		IMacroDefinition IMacroDefinitionSet.Add()
		{
			return Add();
		}

		public void Remove(IMacroDefinition macro)
		{
			items.Remove(macro as MacroDefinition);
		}

		public void Clear()
		{
			items.Clear();
		}

		public object Clone()
		{
			MacroDefinitionSet ret = new MacroDefinitionSet();
			foreach (MacroDefinition m in items) ret.items.Add((MacroDefinition)m.Clone());
			ret.functionQuery = functionQuery;
			ret.variableQuery = variableQuery;
			return ret;
		}

		public void SetFunctionQuery(MacroDefinition.IdentifierQuery query)
		{
			functionQuery = query;
		}

		public void SetVariableQuery(MacroDefinition.IdentifierQuery query)
		{
			variableQuery = query;
		}

		// Each macro needs a name and a procedure, and the names differ.
		public void Inspect()
		{
			HashSet<string> names = new HashSet<string>();
			foreach (MacroDefinition m in items)
			{
				if (string.IsNullOrEmpty(m.Name)) throw new ArgumentException("A macro has no name.");
				if (string.IsNullOrEmpty(m.Procedure)) throw new ArgumentException("Macro " + m.Name + " has no definition.");
				if (!names.Add(m.Name)) throw new DuplicateMacroNameException(m.Name);
			}
		}

		// Adds each macro's datum; a name the collection has already raises DuplicateMacroNameException.
		public void CollectData(DatumDescriptorSet collection)
		{
			foreach (MacroDefinition m in items)
			{
				DatumDescriptor d = m.Datum;
				if (collection.IndexOf(d) >= 0) throw new DuplicateMacroNameException(m.Name);
				collection.Add(d);
			}
		}

		// Adds to referred the data of source that the macros' procedures name.
		public void CollectDataReference(IScriptContext context, DatumDescriptorSet source, DatumDescriptorSet referred)
		{
			foreach (MacroDefinition m in items)
			{
				if (m.Procedure == null) continue;
				foreach (Match x in identifier.Matches(m.Procedure))
				{
					DatumDescriptor d = new DatumDescriptor(x.Value);
					if (source.IndexOf(d) >= 0 && referred.IndexOf(d) < 0) referred.Add(d);
				}
			}
		}

		// The macro defining the datum, or null.
		public MacroDefinition Find(IDatumDescriptor datum)
		{
			if (datum == null) return null;
			foreach (MacroDefinition m in items)
			{
				if (m.Name == datum.Name) return m;
			}
			return null;
		}
	}

	public class DuplicateMacroNameException : NlsException
	{
		private readonly string name;

		public DuplicateMacroNameException(string name)
			: base("Duplicate macro name: " + name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}

namespace Agilent.B1500.DataModels.Exceptions
{
	// Imported by plug-in files that take nothing from it.
	internal static class NamespaceDoc
	{
	}
}
