// Stand-in for the host's scripting service (Agilent.B1500.Scripting): script contexts, constants, variables,
// functions and macros, expressions and the streamers that compute user functions row by row.
// Written from how the primitive tests plug-in calls it. Arithmetic (numbers, names, + - * / and parentheses)
// is done by System.Data's DataTable.Compute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Scripting
{
	public delegate IScriptContext ScriptContextQuery();

	/// <summary>
	/// A named object of a scripting context: a constant, a variable, a function or a function macro.
	/// </summary>
	public abstract class IdentifiableScriptObject
	{
		private readonly string label;

		protected IdentifiableScriptObject(string label)
		{
			if (label == null) throw new ArgumentNullException("label");
			this.label = label;
		}

		public string Label
		{
			get { return label; }
		}

		/// <summary>
		/// A label the user may give an object: a letter or '_' first, then letters, digits, '_' or '\''.
		/// InvalidLabelAsUserDefinedObjectException otherwise.
		/// </summary>
		public static void AssertLabelAsUserDefinedObject(string label)
		{
			bool valid = !string.IsNullOrEmpty(label) && (char.IsLetter(label[0]) || label[0] == '_');
			for (int i = 1; valid && i < label.Length; i++)
			{
				char c = label[i];
				valid = char.IsLetterOrDigit(c) || c == '_' || c == '\'';
			}
			if (!valid) throw new InvalidLabelAsUserDefinedObjectException(label);
		}
	}

	public class InvalidLabelAsUserDefinedObjectException : Agilent.B1500.Nls.NlsException
	{
		private readonly string label;

		public InvalidLabelAsUserDefinedObjectException(string label)
			: base("Not a valid label: " + label)
		{
			this.label = label;
		}

		public string Label
		{
			get { return label; }
		}
	}

	/// <summary>
	/// A named value that does not change: a vector (VectorDataType), a number (IQualifiedDouble),
	/// a text, a descriptor or ALWG data.
	/// </summary>
	public class Constant : IdentifiableScriptObject
	{
		private readonly object typedValue;

		public Constant(string label, object typedValue) : base(label)
		{
			this.typedValue = typedValue;
		}

		public object TypedValue
		{
			get { return typedValue; }
		}
	}

	/// <summary>
	/// A named number the host may change.
	/// </summary>
	public class Variable : IdentifiableScriptObject
	{
		private IQualifiedDouble value;

		public Variable(string label, IQualifiedDouble value) : base(label)
		{
			this.value = value;
		}

		public IQualifiedDouble Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}

	/// <summary>
	/// A named procedure (script text) evaluated in the context that holds it.
	/// </summary>
	public class FunctionMacro : IdentifiableScriptObject
	{
		private readonly string procedure;

		public FunctionMacro(string label, string procedure) : base(label)
		{
			this.procedure = procedure;
		}

		public string Procedure
		{
			get { return procedure; }
		}
	}

	/// <summary>
	/// A function macro bound to the context it is evaluated in.
	/// </summary>
	public class MacroProxy
	{
		private readonly IScriptContext context;
		private readonly FunctionMacro function;

		public MacroProxy(IScriptContext context, FunctionMacro function)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (function == null) throw new ArgumentNullException("function");
			this.context = context;
			this.function = function;
		}

		public IQualifiedDouble Evaluate()
		{
			return context.EvaluateAsNumeric(function.Procedure);
		}
	}

	/// <summary>
	/// A named function: a scalar function, whose value is the macro proxy's, or a function of arguments
	/// ("label(arg, ...)") that its implementation carries out.
	/// </summary>
	public class Function : IdentifiableScriptObject
	{
		private readonly MacroProxy proxy;
		private readonly IFunctionImplementation implementation;

		public Function(string label, MacroProxy proxy) : base(label)
		{
			if (proxy == null) throw new ArgumentNullException("proxy");
			this.proxy = proxy;
		}

		public Function(string label, IFunctionImplementation implementation) : base(label)
		{
			if (implementation == null) throw new ArgumentNullException("implementation");
			this.implementation = implementation;
		}

		/// <summary>
		/// The scalar function's value; FunctionSignatureMismatchException for a function of arguments.
		/// </summary>
		public IQualifiedDouble Evaluate()
		{
			if (proxy == null) throw new FunctionSignatureMismatchException();
			return proxy.Evaluate();
		}

		/// <summary>
		/// The function of arguments' value; FunctionSignatureMismatchException for a scalar function or arguments
		/// of types the implementation does not take.
		/// </summary>
		internal ScriptDataType Invoke(ScriptDataType[] args)
		{
			if (implementation == null) throw new FunctionSignatureMismatchException();
			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++) types[i] = args[i].GetType();
			implementation.TestEvaluation(types);
			return implementation.DoTypedEvaluation(args);
		}
	}

	/// <summary>
	/// A function of arguments: checks the argument types and computes the value.
	/// </summary>
	public interface IFunctionImplementation
	{
		void TestEvaluation(Type[] types);
		ScriptDataType DoTypedEvaluation(ScriptDataType[] args);
		Type GetTypedEvaluationType(Type[] types);
		Type[] GetPossibleTypedEvaluationTypes();
	}

	/// <summary>
	/// The rank of a function's value (0 for a number, 1 for vectors), by which the host orders its evaluation.
	/// </summary>
	public interface IRankable
	{
		int Rank { get; }
	}

	/// <summary>
	/// A value a function of arguments takes or gives.
	/// </summary>
	public abstract class ScriptDataType
	{
		public abstract object Obj { get; }
	}

	/// <summary>
	/// A number, held as a QualifiedDoubleBase.
	/// </summary>
	public class NumericType : ScriptDataType
	{
		private readonly QualifiedDoubleBase value;

		public NumericType(IQualifiedDouble value)
		{
			if (value == null) throw new ArgumentNullException("value");
			this.value = value as QualifiedDoubleBase ?? new QualifiedDouble(value);
		}

		public override object Obj
		{
			get { return value; }
		}
	}

	/// <summary>
	/// A descriptor (an instrument unit, an option).
	/// </summary>
	public class DescriptorType : ScriptDataType
	{
		private readonly IDescriptor value;

		public DescriptorType(IDescriptor value)
		{
			if (value == null) throw new ArgumentNullException("value");
			this.value = value;
		}

		public override object Obj
		{
			get { return value; }
		}
	}

	public class FunctionSignatureMismatchException : Agilent.B1500.Nls.NlsException
	{
		public FunctionSignatureMismatchException()
			: base("The arguments do not match the function.")
		{
		}
	}

	/// <summary>
	/// Vectors of qualified doubles, as a script value. Streamers append to its last vector.
	/// </summary>
	public class VectorDataType : ScriptDataType
	{
		private readonly List<List<IQualifiedDouble>> vectors = new List<List<IQualifiedDouble>>();

		private readonly bool constantInVector;
		private readonly bool commonToVectors;

		public VectorDataType(IQualifiedDoubleVectorCollection value)
		{
			if (value == null) return;
			for (int i = 0; i < value.Count; i++)
			{
				vectors.Add(new List<IQualifiedDouble>(value[i] ?? new IQualifiedDouble[0]));
			}
		}

		// Vectors of a sweep's axis: constantInVector for one value a run (the secondary sweep's), commonToVectors for one
		// vector that every run shares (the primary sweep's).
		public VectorDataType(IQualifiedDoubleVectorCollection value, bool constantInVector, bool commonToVectors)
			: this(value)
		{
			this.constantInVector = constantInVector;
			this.commonToVectors = commonToVectors;
		}

		public bool ConstantInVector
		{
			get { return constantInVector; }
		}

		public bool CommonToVectors
		{
			get { return commonToVectors; }
		}

		public IQualifiedDoubleVectorCollection Value
		{
			get
			{
				IQualifiedDouble[][] ret = new IQualifiedDouble[vectors.Count][];
				for (int i = 0; i < ret.Length; i++) ret[i] = vectors[i].ToArray();
				return new QualifiedDoubleVectorCollection(ret);
			}
		}

		// The vectors, as a QualifiedDoubleVectorCollection.
		public override object Obj
		{
			get { return Value; }
		}

		internal int ElementCount
		{
			get
			{
				int n = 0;
				foreach (List<IQualifiedDouble> v in vectors) n += v.Count;
				return n;
			}
		}

		internal IQualifiedDouble this[int vector, int element]
		{
			get
			{
				if (vector < 0 || vector >= vectors.Count) return null;
				List<IQualifiedDouble> v = vectors[vector];
				return element >= 0 && element < v.Count ? v[element] : null;
			}
		}

		internal void Append(IQualifiedDouble value)
		{
			if (vectors.Count == 0) vectors.Add(new List<IQualifiedDouble>());
			vectors[vectors.Count - 1].Add(value);
		}

		internal void Clear()
		{
			foreach (List<IQualifiedDouble> v in vectors) v.Clear();
		}
	}

	/// <summary>
	/// Named script objects, unique by label (adding a label again replaces the object).
	/// </summary>
	public class IdentifiableScriptObjectPool : IEnumerable<IdentifiableScriptObject>
	{
		private readonly List<IdentifiableScriptObject> items = new List<IdentifiableScriptObject>();

		public int Count
		{
			get { return items.Count; }
		}

		public void Add(IdentifiableScriptObject item)
		{
			if (item == null) throw new ArgumentNullException("item");
			int i = IndexOf(item.Label);
			if (i < 0) items.Add(item);
			else items[i] = item;
		}

		public IdentifiableScriptObject Find(string label)
		{
			int i = IndexOf(label);
			return i < 0 ? null : items[i];
		}

		private int IndexOf(string label)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Label == label) return i;
			}
			return -1;
		}

		public IEnumerator<IdentifiableScriptObject> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	/// <summary>
	/// A scope of named constants, variables, functions and macros (inner scopes see their outer scope's
	/// objects), and the evaluation of script text against them.
	/// </summary>
	public class ScriptContext : IScriptContext
	{
		private readonly ScriptContext outer;
		private readonly IdentifiableScriptObjectPool pool;

		public ScriptContext() : this(null, new IdentifiableScriptObjectPool())
		{
		}

		public ScriptContext(IdentifiableScriptObjectPool pool) : this(null, pool)
		{
		}

		private ScriptContext(ScriptContext outer, IdentifiableScriptObjectPool pool)
		{
			this.outer = outer;
			this.pool = new IdentifiableScriptObjectPool();
			if (pool != null)
			{
				foreach (IdentifiableScriptObject item in pool) this.pool.Add(item);
			}
		}

		/// <summary>
		/// Every object visible in this scope, the inner ones hiding the outer ones of the same label.
		/// </summary>
		public IdentifiableScriptObjectPool Pool
		{
			get
			{
				IdentifiableScriptObjectPool ret = outer == null ? new IdentifiableScriptObjectPool() : outer.Pool;
				foreach (IdentifiableScriptObject item in pool) ret.Add(item);
				return ret;
			}
		}

		public void Add(IdentifiableScriptObject item)
		{
			pool.Add(item);
		}

		public IdentifiableScriptObject Find(string label)
		{
			IdentifiableScriptObject ret = pool.Find(label);
			if (ret == null && outer != null) ret = outer.Find(label);
			return ret;
		}

		public Constant LookUpVectorConstant(string label)
		{
			Constant ret = Find(label) as Constant;
			if (ret == null || !(ret.TypedValue is VectorDataType)) throw new NonNumericVectorScriptException(label);
			return ret;
		}

		public IScriptContext CreateInnerScopeContext()
		{
			return new ScriptContext(this, null);
		}

		public IScriptContext CreateInnerScopeContext(IdentifiableScriptObjectPool pool)
		{
			return new ScriptContext(this, pool);
		}

		public Expression Parse(string script)
		{
			return new Expression(this, script);
		}

		public void CollectFunctions(DatumDescriptorSet collection)
		{
			Collect(collection, typeof(Function));
			Collect(collection, typeof(FunctionMacro));
		}

		public void CollectConstants(DatumDescriptorSet collection)
		{
			Collect(collection, typeof(Constant));
		}

		public void CollectVariables(DatumDescriptorSet collection)
		{
			Collect(collection, typeof(Variable));
		}

		private void Collect(DatumDescriptorSet collection, Type kind)
		{
			if (collection == null) throw new ArgumentNullException("collection");
			foreach (IdentifiableScriptObject item in Pool)
			{
				if (!kind.IsInstanceOfType(item)) continue;
				DatumDescriptor d = new DatumDescriptor(item.Label);
				if (collection.IndexOf(d) < 0) collection.Add(d);
			}
		}

		public IQualifiedDouble EvaluateAsNumeric(string script)
		{
			return new FullScaleQualifiedDouble(Evaluator.EvaluateScalar(this, script, 0));
		}

		public IQualifiedDoubleVectorCollection EvaluateAsNumericVector(string script)
		{
			return Evaluator.EvaluateVector(this, script, 0);
		}

		/// <summary>
		/// A quoted text without its quotes, the text of a string constant, or else the script itself, trimmed.
		/// </summary>
		public string EvaluateAsString(string script)
		{
			if (script == null) throw new NonStringScriptException(script);
			string text = script.Trim();
			if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
			{
				return text.Substring(1, text.Length - 2);
			}
			Constant c = Find(text) as Constant;
			if (c != null)
			{
				string s = c.TypedValue as string;
				if (s == null) throw new NonStringScriptException(script);
				return s;
			}
			return text;
		}

		/// <summary>
		/// The descriptor a constant holds or a function call gives ("swmToModule(1)"), or the instrument unit the text
		/// names ("SMU1", "CMU1", "SPGU1").
		/// </summary>
		public IDescriptor EvaluateAsDescriptor(string script)
		{
			if (script == null) throw new NonDescriptorScriptException(script);
			Constant held = Find(script.Trim()) as Constant;
			if (held != null && held.TypedValue is IDescriptor) return (IDescriptor)held.TypedValue;
			string text = EvaluateAsString(script);
			Constant c = Find(text) as Constant;
			if (c != null)
			{
				IDescriptor d = c.TypedValue as IDescriptor;
				if (d == null) throw new NonDescriptorScriptException(script);
				return d;
			}
			ScriptDataType called = Call(text);
			if (called != null)
			{
				IDescriptor d = called.Obj as IDescriptor;
				if (d == null) throw new NonDescriptorScriptException(script);
				return d;
			}
			try { return SmuDescriptor.Parse(text); } catch (ArgumentException) { }
			try { return CmuDescriptor.Parse(text); } catch (ArgumentException) { }
			try { return SpguDescriptor.Parse(text); } catch (ArgumentException) { }
			throw new NonDescriptorScriptException(script);
		}

		// The value of "label(arg, ...)" when label is a function of arguments, each argument evaluated as vectors when
		// it has any, else as a number; null for any other text.
		internal ScriptDataType Call(string text)
		{
			text = text.Trim();
			int open = text.IndexOf('(');
			if (open <= 0 || !text.EndsWith(")") || text.IndexOf(')') != text.Length - 1) return null;
			Function f = Find(text.Substring(0, open).Trim()) as Function;
			if (f == null) return null;
			string inner = text.Substring(open + 1, text.Length - open - 2);
			string[] parts = inner.Trim().Length == 0 ? new string[0] : inner.Split(',');
			ScriptDataType[] args = new ScriptDataType[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				try
				{
					args[i] = new VectorDataType(EvaluateAsNumericVector(parts[i]));
				}
				catch (NonNumericVectorScriptException)
				{
					args[i] = new NumericType(EvaluateAsNumeric(parts[i]));
				}
			}
			return f.Invoke(args);
		}

		/// <summary>
		/// The value of a function call ("compenReZ(f, R, X)"), the vectors or descriptor a constant holds, or else a number.
		/// </summary>
		public ScriptDataType EvaluateAsScriptDataType(string script)
		{
			if (script == null) throw new NonNumericScriptException(script);
			ScriptDataType called = Call(script);
			if (called != null) return called;
			Constant c = Find(script.Trim()) as Constant;
			if (c != null && c.TypedValue is VectorDataType) return (VectorDataType)c.TypedValue;
			if (c != null && c.TypedValue is IDescriptor) return new DescriptorType((IDescriptor)c.TypedValue);
			return new NumericType(EvaluateAsNumeric(script));
		}

		public IAlwgData EvaluateAsAlwgData(string script)
		{
			Constant c = script == null ? null : Find(script.Trim()) as Constant;
			IAlwgData ret = c == null ? null : c.TypedValue as IAlwgData;
			if (ret == null) throw new NonAlwgDataScriptException(script);
			return ret;
		}
	}

	/// <summary>
	/// A script text parsed in a context: evaluated as a whole, or element by element over the context's vectors.
	/// </summary>
	public class Expression
	{
		private readonly ScriptContext context;
		private readonly string script;

		internal Expression(ScriptContext context, string script)
		{
			this.context = context;
			this.script = script;
		}

		/// <summary>
		/// The rows an element of the result needs: 0 for a scalar expression, 1 for one computed element by element.
		/// UnknownRankException when the text names something the context does not hold.
		/// </summary>
		public int Rank
		{
			get { return Evaluator.Rank(context, script, 0); }
		}

		public object DoEvaluation()
		{
			return Evaluator.EvaluateScalar(context, script, 0);
		}

		/// <summary>
		/// The type of the value the expression gives: NumericType for a scalar expression, VectorDataType for one
		/// computed element by element. UnknownRankException as Rank.
		/// </summary>
		public Type GetTypedEvaluationType()
		{
			return Rank == 0 ? typeof(NumericType) : typeof(VectorDataType);
		}

		internal IQualifiedDouble EvaluateAt(int vector, int element)
		{
			return new FullScaleQualifiedDouble(Evaluator.EvaluateElement(context, script, vector, element, 0));
		}
	}

	public class ExpressionParser
	{
		public Expression Parse(string script, IdentifiableScriptObjectPool pool)
		{
			return new ScriptContext(pool).Parse(script);
		}
	}

	public class UnknownRankException : Agilent.B1500.Nls.NlsException
	{
		public UnknownRankException(string script) : base("The rank of the script is unknown: " + script)
		{
		}
	}

	/// <summary>
	/// A script program (an analysis run) stopped; the inner exception says why.
	/// </summary>
	public class ProgramAbendException : Agilent.B1500.Nls.NlsException
	{
		public ProgramAbendException(Exception innerException)
			: base("The program stopped: " + (innerException == null ? string.Empty : innerException.Message), innerException)
		{
		}
	}

	/// <summary>
	/// The arithmetic of scripts: the text is split into numbers, names, operators and parentheses; each name is
	/// replaced by its value (element by element for vectors) and DataTable.Compute works out the result.
	/// </summary>
	internal static class Evaluator
	{
		private const int MaxDepth = 32;

		private enum TokenKind { Number, Name, Operator }

		private struct Token
		{
			public TokenKind Kind;
			public string Text;
			public double Number;
		}

		// A name's value: a number or vectors.
		private sealed class Operand
		{
			public double Scalar;
			public IQualifiedDouble[][] Vectors;
		}

		public static double EvaluateScalar(ScriptContext context, string script, int depth)
		{
			ScriptDataType called = script == null ? null : context.Call(script);
			if (called != null)
			{
				IQualifiedDouble value = called.Obj as IQualifiedDouble;
				if (value == null) throw new NonNumericScriptException(script);
				return value.Value;
			}
			List<Token> tokens = Tokenize(script);
			StringBuilder text = new StringBuilder();
			foreach (Token t in tokens)
			{
				if (t.Kind == TokenKind.Operator)
				{
					text.Append(t.Text);
					continue;
				}
				double v = t.Kind == TokenKind.Number ? t.Number : ResolveScalar(context, script, t.Text, depth);
				if (double.IsNaN(v) || double.IsInfinity(v)) return double.NaN;
				text.Append(Literal(v));
			}
			return Compute(script, text.ToString());
		}

		public static IQualifiedDoubleVectorCollection EvaluateVector(ScriptContext context, string script, int depth)
		{
			ScriptDataType called = script == null ? null : context.Call(script);
			if (called is VectorDataType) return ((VectorDataType)called).Value;
			if (called != null) throw new NonNumericVectorScriptException(script);
			List<Token> tokens = Tokenize(script);
			Operand[] operands = Resolve(context, script, tokens, depth);
			IQualifiedDouble[][] shape = null;
			foreach (Operand o in operands)
			{
				if (o != null && o.Vectors != null)
				{
					shape = o.Vectors;
					break;
				}
			}
			if (shape == null) throw new NonNumericVectorScriptException(script);

			IQualifiedDouble[][] ret = new IQualifiedDouble[shape.Length][];
			for (int i = 0; i < shape.Length; i++)
			{
				int count = shape[i] == null ? 0 : shape[i].Length;
				ret[i] = new IQualifiedDouble[count];
				for (int j = 0; j < count; j++)
				{
					ret[i][j] = new FullScaleQualifiedDouble(ComputeElement(script, tokens, operands, i, j));
				}
			}
			return new QualifiedDoubleVectorCollection(ret);
		}

		public static double EvaluateElement(ScriptContext context, string script, int vector, int element, int depth)
		{
			List<Token> tokens = Tokenize(script);
			return ComputeElement(script, tokens, Resolve(context, script, tokens, depth), vector, element);
		}

		public static int Rank(ScriptContext context, string script, int depth)
		{
			List<Token> tokens;
			try
			{
				tokens = Tokenize(script);
			}
			catch (NonNumericScriptException)
			{
				throw new UnknownRankException(script);
			}
			int rank = 0;
			foreach (Token t in tokens)
			{
				if (t.Kind != TokenKind.Name) continue;
				if (depth > MaxDepth) throw new UnknownRankException(script);
				IdentifiableScriptObject item = context.Find(t.Text);
				Constant c = item as Constant;
				FunctionMacro m = item as FunctionMacro;
				if (c != null && c.TypedValue is VectorDataType) rank = Math.Max(rank, 1);
				else if (m != null) rank = Math.Max(rank, Rank(context, m.Procedure, depth + 1));
				else if (item == null || (c != null && ToNumber(c.TypedValue) == null)) throw new UnknownRankException(script);
			}
			return rank;
		}

		private static double ComputeElement(string script, List<Token> tokens, Operand[] operands, int vector, int element)
		{
			StringBuilder text = new StringBuilder();
			for (int k = 0; k < tokens.Count; k++)
			{
				Token t = tokens[k];
				if (t.Kind == TokenKind.Operator)
				{
					text.Append(t.Text);
					continue;
				}
				double v;
				if (t.Kind == TokenKind.Number) v = t.Number;
				else if (operands[k].Vectors == null) v = operands[k].Scalar;
				else v = ElementOf(operands[k].Vectors, vector, element);
				if (double.IsNaN(v) || double.IsInfinity(v)) return double.NaN;
				text.Append(Literal(v));
			}
			return Compute(script, text.ToString());
		}

		private static double ElementOf(IQualifiedDouble[][] vectors, int vector, int element)
		{
			if (vector < 0 || vector >= vectors.Length || vectors[vector] == null) return double.NaN;
			IQualifiedDouble[] v = vectors[vector];
			if (element < 0 || element >= v.Length || v[element] == null) return double.NaN;
			return v[element].Value;
		}

		// One operand a token (null for numbers and operators).
		private static Operand[] Resolve(ScriptContext context, string script, List<Token> tokens, int depth)
		{
			Operand[] ret = new Operand[tokens.Count];
			for (int k = 0; k < tokens.Count; k++)
			{
				if (tokens[k].Kind == TokenKind.Name) ret[k] = ResolveOperand(context, script, tokens[k].Text, depth);
			}
			return ret;
		}

		private static Operand ResolveOperand(ScriptContext context, string script, string name, int depth)
		{
			if (depth > MaxDepth) throw new NonNumericScriptException(script);
			IdentifiableScriptObject item = context.Find(name);
			Constant c = item as Constant;
			if (c != null && c.TypedValue is VectorDataType)
			{
				IQualifiedDoubleVectorCollection v = ((VectorDataType)c.TypedValue).Value;
				IQualifiedDouble[][] vectors = new IQualifiedDouble[v.Count][];
				for (int i = 0; i < vectors.Length; i++) vectors[i] = v[i];
				return new Operand { Vectors = vectors };
			}
			FunctionMacro m = item as FunctionMacro;
			if (m != null)
			{
				try
				{
					IQualifiedDoubleVectorCollection v = EvaluateVector(context, m.Procedure, depth + 1);
					IQualifiedDouble[][] vectors = new IQualifiedDouble[v.Count][];
					for (int i = 0; i < vectors.Length; i++) vectors[i] = v[i];
					return new Operand { Vectors = vectors };
				}
				catch (NonNumericVectorScriptException)
				{
					return new Operand { Scalar = EvaluateScalar(context, m.Procedure, depth + 1) };
				}
			}
			return new Operand { Scalar = ResolveScalar(context, script, name, depth) };
		}

		private static double ResolveScalar(ScriptContext context, string script, string name, int depth)
		{
			if (depth > MaxDepth) throw new NonNumericScriptException(script);
			IdentifiableScriptObject item = context.Find(name);
			if (item is Variable)
			{
				IQualifiedDouble v = ((Variable)item).Value;
				return v == null ? double.NaN : v.Value;
			}
			if (item is Function)
			{
				IQualifiedDouble v = ((Function)item).Evaluate();
				return v == null ? double.NaN : v.Value;
			}
			if (item is FunctionMacro)
			{
				return EvaluateScalar(context, ((FunctionMacro)item).Procedure, depth + 1);
			}
			if (item is Constant)
			{
				object value = ((Constant)item).TypedValue;
				VectorDataType vector = value as VectorDataType;
				if (vector != null && vector.ElementCount == 1)
				{
					IQualifiedDoubleVectorCollection v = vector.Value;
					for (int i = 0; i < v.Count; i++)
					{
						if (v[i].Length == 1) return v[i][0] == null ? double.NaN : v[i][0].Value;
					}
				}
				double? number = ToNumber(value);
				if (number.HasValue) return number.Value;
			}
			throw new NonNumericScriptException(script);
		}

		private static double? ToNumber(object value)
		{
			if (value is IQualifiedDouble) return ((IQualifiedDouble)value).Value;
			if (value is double || value is int || value is float || value is decimal || value is long)
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			return null;
		}

		private static List<Token> Tokenize(string script)
		{
			if (script == null || script.Trim().Length == 0) throw new NonNumericScriptException(script);
			List<Token> tokens = new List<Token>();
			int i = 0;
			while (i < script.Length)
			{
				char c = script[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < script.Length && char.IsDigit(script[i + 1])))
				{
					int start = i;
					while (i < script.Length && (char.IsDigit(script[i]) || script[i] == '.')) i++;
					if (i < script.Length && (script[i] == 'e' || script[i] == 'E'))
					{
						int j = i + 1;
						if (j < script.Length && (script[j] == '+' || script[j] == '-')) j++;
						if (j < script.Length && char.IsDigit(script[j]))
						{
							i = j;
							while (i < script.Length && char.IsDigit(script[i])) i++;
						}
					}
					string text = script.Substring(start, i - start);
					double number;
					if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					{
						throw new NonNumericScriptException(script);
					}
					tokens.Add(new Token { Kind = TokenKind.Number, Text = text, Number = number });
				}
				else if (char.IsLetter(c) || c == '_' || c == '@')
				{
					int start = i++;
					while (i < script.Length && (char.IsLetterOrDigit(script[i]) || script[i] == '_' || script[i] == '\'')) i++;
					tokens.Add(new Token { Kind = TokenKind.Name, Text = script.Substring(start, i - start) });
				}
				else if ("+-*/()".IndexOf(c) >= 0)
				{
					tokens.Add(new Token { Kind = TokenKind.Operator, Text = c.ToString() });
					i++;
				}
				else
				{
					throw new NonNumericScriptException(script);
				}
			}
			return tokens;
		}

		private static string Literal(double value)
		{
			return "(" + value.ToString("E16", CultureInfo.InvariantCulture) + ")";
		}

		private static double Compute(string script, string expression)
		{
			try
			{
				object result = new DataTable().Compute(expression, null);
				return Convert.ToDouble(result, CultureInfo.InvariantCulture);
			}
			catch (Exception x)
			{
				if (x is EvaluateException || x is SyntaxErrorException || x is InvalidCastException
					|| x is FormatException || x is OverflowException || x is DivideByZeroException)
				{
					throw new NonNumericScriptException(script);
				}
				throw;
			}
		}
	}

	/// <summary>
	/// Computes one datum's column of a test data stream, row by row, into its vector.
	/// </summary>
	public abstract class ScriptingStreamer
	{
		private readonly int rank;
		private readonly VectorDataType vector;

		protected ScriptingStreamer(int rank, VectorDataType vector)
		{
			if (vector == null) throw new ArgumentNullException("vector");
			this.rank = rank;
			this.vector = vector;
		}

		public int Rank
		{
			get { return rank; }
		}

		protected VectorDataType Vector
		{
			get { return vector; }
		}

		// Takes the row's value of the datum (index: the row's index in the partition).
		internal abstract void Feed(IQualifiedDouble value, int index);

		internal IQualifiedDouble Output(int index)
		{
			return vector[0, index];
		}

		internal void Reset()
		{
			vector.Clear();
		}
	}

	/// <summary>
	/// A measured datum: its value as written.
	/// </summary>
	public class ImmediateStreamer : ScriptingStreamer
	{
		public ImmediateStreamer(int rank, VectorDataType vector) : base(rank, vector)
		{
		}

		internal override void Feed(IQualifiedDouble value, int index)
		{
			Vector.Append(value);
		}
	}

	/// <summary>
	/// A user function datum: its expression evaluated at the row, over the vectors filled so far.
	/// </summary>
	public class ExpressionStreamer : ScriptingStreamer
	{
		private readonly Expression expression;

		public ExpressionStreamer(int rank, VectorDataType vector, Expression expression) : base(rank, vector)
		{
			if (expression == null) throw new ArgumentNullException("expression");
			this.expression = expression;
		}

		internal override void Feed(IQualifiedDouble value, int index)
		{
			IQualifiedDouble result;
			try
			{
				result = expression.EvaluateAt(0, index);
			}
			catch (ScriptException)
			{
				result = new FullScaleQualifiedDouble(double.NaN, new InvalidValidityQualifier());
			}
			Vector.Append(result);
		}
	}

	/// <summary>
	/// The streamers of every datum of a stream: rows go in, computed rows come out, delayed by the rows the
	/// highest rank needs (rank - 1).
	/// </summary>
	public class ScriptingStreamerSet
	{
		private readonly ScriptingStreamer[] streamers;
		private readonly int lag;
		private int fed;
		private int emitted;

		public ScriptingStreamerSet(ScriptingStreamer[] streamers)
		{
			if (streamers == null) throw new ArgumentNullException("streamers");
			this.streamers = streamers;
			foreach (ScriptingStreamer s in streamers) lag = Math.Max(lag, s.Rank - 1);
		}

		/// <summary>
		/// The rows taken since the last reset.
		/// </summary>
		public int Count
		{
			get { return fed; }
		}

		/// <summary>
		/// Whether a row put in gives a row out.
		/// </summary>
		public bool Ready
		{
			get { return fed >= lag; }
		}

		/// <summary>
		/// Takes a row; returns the next computed row once ready, else null.
		/// </summary>
		public IQualifiedDouble[] Shift(IQualifiedDouble[] row)
		{
			if (row == null) throw new ArgumentNullException("row");
			bool ready = Ready;
			// measured data first: the user functions are computed from them
			for (int i = 0; i < streamers.Length; i++)
			{
				if (streamers[i] is ImmediateStreamer) streamers[i].Feed(Cell(row, i), fed);
			}
			for (int i = 0; i < streamers.Length; i++)
			{
				if (!(streamers[i] is ImmediateStreamer)) streamers[i].Feed(Cell(row, i), fed);
			}
			fed++;
			return ready ? Shift() : null;
		}

		/// <summary>
		/// The next computed row not given out yet, or null.
		/// </summary>
		public IQualifiedDouble[] Shift()
		{
			if (emitted >= fed) return null;
			IQualifiedDouble[] ret = new IQualifiedDouble[streamers.Length];
			for (int i = 0; i < streamers.Length; i++) ret[i] = streamers[i].Output(emitted);
			emitted++;
			return ret;
		}

		public void Reset()
		{
			foreach (ScriptingStreamer s in streamers) s.Reset();
			fed = 0;
			emitted = 0;
		}

		private static IQualifiedDouble Cell(IQualifiedDouble[] row, int index)
		{
			return index < row.Length ? row[index] : null;
		}
	}

	/// <summary>
	/// Copies between test data chunks and streams, column by datum.
	/// </summary>
	public static class DataStreaming
	{
		/// <summary>
		/// Writes the vectors, in order, into the chunk's column.
		/// </summary>
		public static void OverwriteSamples(TestDataChunk chunk, int index, IQualifiedDoubleVectorCollection values)
		{
			if (chunk == null) throw new ArgumentNullException("chunk");
			if (values == null) throw new ArgumentNullException("values");
			IQualifiedDouble[][] rows = chunk.DataSamples;
			int n = 0;
			for (int i = 0; i < values.Count; i++)
			{
				IQualifiedDouble[] v = values[i];
				for (int j = 0; v != null && j < v.Length && n < rows.Length; j++, n++)
				{
					if (index < rows[n].Length) rows[n][index] = v[j];
				}
			}
		}

		/// <summary>
		/// Writes the value into every row of the chunk's column.
		/// </summary>
		public static void OverwriteSamples(TestDataChunk chunk, int index, IQualifiedDouble value)
		{
			if (chunk == null) throw new ArgumentNullException("chunk");
			foreach (IQualifiedDouble[] row in chunk.DataSamples)
			{
				if (index < row.Length) row[index] = value;
			}
		}

		/// <summary>
		/// Writes the chunk's rows into the stream, each of the stream's data taken from the chunk's column of the
		/// same name (NaN where the chunk has none).
		/// </summary>
		public static void WriteMatchingData(TestDataStream stream, TestDataChunk chunk)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			if (chunk == null) throw new ArgumentNullException("chunk");
			DatumDescriptorSet target = stream.Descriptors;
			int[] map = new int[target.Count];
			for (int i = 0; i < map.Length; i++) map[i] = chunk.Data.IndexOf(target[i]);
			foreach (IQualifiedDouble[] row in chunk.DataSamples)
			{
				IQualifiedDouble[] written = new IQualifiedDouble[map.Length];
				for (int i = 0; i < map.Length; i++)
				{
					written[i] = map[i] >= 0 && map[i] < row.Length
						? row[map[i]]
						: new FullScaleQualifiedDouble(double.NaN, new InvalidValidityQualifier());
				}
				if (stream.Write(written) < 0) break;
			}
		}
	}

	/// <summary>
	/// The readout functions an analysis suite offers to analysis macros. The stand-in suite has no markers,
	/// cursors or lines to read out, so the set is empty.
	/// </summary>
	public static class ReadoutFunctionProvider
	{
		// The marker readouts: @MX and @MY, the graph's X and first Y data at the marker (NaN without a marker).
		public static Function[] CreateAllFunctionSet(AnalysisSuite suite)
		{
			if (suite == null) throw new ArgumentNullException("suite");
			GraphAnalysisSetup graph = suite.Setup.Vector.Graph;
			string y = graph.YAxes.Count > 0 ? graph.YAxes[0].Name : null;
			return new Function[] {
				CreateReadout("@MX", ReadAtMarker(suite, graph.XAxis.Name, 0)),
				CreateReadout("@MY", ReadAtMarker(suite, y, 1)),
			};
		}

		private static Function CreateReadout(string label, double value)
		{
			ScriptContext context = new ScriptContext();
			context.Add(new Variable("value", new QualifiedDouble(value)));
			return new Function(label, new MacroProxy(context, new FunctionMacro(label, "value")));
		}

		// The datum's value at the marker; a datum the graph does not name is the vector at the fallback position.
		private static double ReadAtMarker(AnalysisSuite suite, string name, int fallback)
		{
			NamedVectorSet vectors = suite.VectorDataSet;
			int marker = suite.Setup.Vector.Graph.Operation.Marker;
			if (vectors == null || marker < 0) return double.NaN;
			for (int i = 0; i < vectors.Count; i++)
			{
				if (name == null ? i != fallback : vectors[i].Key.Name != name) continue;
				IQualifiedDoubleVectorCollection v = vectors[i].Value.Value;
				return v.Count > 0 && marker < v[0].Length ? v[0][marker].Value : double.NaN;
			}
			return double.NaN;
		}
	}
}
