// Stand-in for the host's transport (Agilent.B1500.Transport): setup packages, their parameter packs, the
// envelope that carries a package with its title, the setup file, and unit translations.
// Written from how the primitive tests plug-in calls it.
//
// The setup file is the envelope as plain text, one line each:
//   Title = "I/V Sweep"                       the envelope's title
//   Package = "I/V Sweep"                     the package's name
//   Channel.Unit[0] = "SMU1"                  a parameter: name[index] = value
// Values: "text" (with \" \\ \n \r \t escapes), true/false, integers (int), numbers with a point or an
// exponent (double), null, and bytes(base64) for byte arrays. Blank lines and lines starting with # are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Transport
{
	// The translators of model parameters an interoperable item unpacks with.
	public interface IParameterTranslatorSet
	{
	}

	// One named, indexed value of a pack.
	public class Parameter
	{
		private readonly string name;
		private readonly int index;
		private object value;

		public Parameter(string name, int index, object value)
		{
			this.name = name;
			this.index = index;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public int Index
		{
			get { return index; }
		}

		internal object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		// Assigns the stored value to value only when it is a T (an int also serves a double);
		// otherwise leaves value as it is.
		public void GetValue<T>(ref T value)
		{
			if (this.value is T)
			{
				value = (T)this.value;
			}
			else if (typeof(T) == typeof(double) && this.value is int)
			{
				value = (T)(object)(double)(int)this.value;
			}
		}
	}

	// The parameters of a pack, in the order they were added.
	public class ParameterSet
	{
		private readonly List<Parameter> items = new List<Parameter>();

		internal int Count
		{
			get { return items.Count; }
		}

		// By position (as IndicesOf answers).
		public Parameter this[int position]
		{
			get { return items[position]; }
		}

		// The parameter of that name at index 0, or null.
		public Parameter this[string name]
		{
			get { return this[name, 0]; }
		}

		// The parameter of that name and index, or null.
		public Parameter this[string name, int index]
		{
			get
			{
				foreach (Parameter p in items)
				{
					if (p.Name == name && p.Index == index) return p;
				}
				return null;
			}
		}

		// The positions of the parameters of that name.
		public int[] IndicesOf(string name)
		{
			List<int> ret = new List<int>();
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Name == name) ret.Add(i);
			}
			return ret.ToArray();
		}

		internal void Set(string name, int index, object value)
		{
			Parameter p = this[name, index];
			if (p != null) p.Value = value;
			else items.Add(new Parameter(name, index, value));
		}
	}

	public interface IParameterPack
	{
		ParameterSet Parameters { get; }

		// Adds the value under name and index; a value already there is replaced.
		void AddParameter(string name, int index, object value);
		void AddParameter(string name, ParameterType type, object value);
	}

	public class ParameterPack : IParameterPack
	{
		private readonly ParameterSet parameters = new ParameterSet();

		public ParameterSet Parameters
		{
			get { return parameters; }
		}

		public void AddParameter(string name, int index, object value)
		{
			if (name == null) throw new ArgumentNullException("name");
			parameters.Set(name, index, value);
		}

		public void AddParameter(string name, ParameterType type, object value)
		{
			AddParameter(name, 0, value);
		}
	}

	// A test's setup package: a name and the pack of its parameters.
	public class PrimitiveTestSetup
	{
		private readonly string name;
		private readonly ParameterPack pack = new ParameterPack();

		public PrimitiveTestSetup(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		// The package's own pack (the same one on every call).
		public IParameterPack CreateTestParameterPack()
		{
			return pack;
		}
	}

	// The envelope: a title and the package it carries.
	public class TestSetup
	{
		private readonly string title;
		private readonly PrimitiveTestSetup package;

		public TestSetup(string title, PrimitiveTestSetup package)
		{
			this.title = title;
			this.package = package;
		}

		public string Title
		{
			get { return title; }
		}

		// Hands out the package when the envelope carries one; otherwise leaves package as it is.
		public void GetSetup(ref PrimitiveTestSetup package)
		{
			if (this.package != null) package = this.package;
		}

		// Writes the envelope in the setup file format.
		public void Write(TextWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");
			writer.WriteLine("Title = " + SetupFileFormat.Format(title));
			if (package != null)
			{
				writer.WriteLine("Package = " + SetupFileFormat.Format(package.Name));
				ParameterSet parameters = package.CreateTestParameterPack().Parameters;
				for (int i = 0; i < parameters.Count; i++)
				{
					Parameter p = parameters[i];
					writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}[{1}] = {2}", p.Name, p.Index, SetupFileFormat.Format(p.Value)));
				}
			}
			writer.Flush();
		}

		// Reads an envelope written in the setup file format; FormatException on a line it cannot read.
		public static TestSetup Read(TextReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			string title = null;
			string packageName = null;
			List<Parameter> parameters = new List<Parameter>();
			string line;
			int number = 0;
			while ((line = reader.ReadLine()) != null)
			{
				number++;
				string text = line.Trim();
				if (text.Length == 0 || text.StartsWith("#")) continue;
				int eq = text.IndexOf('=');
				if (eq < 0) throw new FormatException(string.Format("Line {0}: no '=' in \"{1}\".", number, line));
				string key = text.Substring(0, eq).Trim();
				object value = SetupFileFormat.Parse(text.Substring(eq + 1).Trim(), number);
				if (key.EndsWith("]"))
				{
					int open = key.LastIndexOf('[');
					int index;
					if (open <= 0 || !int.TryParse(key.Substring(open + 1, key.Length - open - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
					{
						throw new FormatException(string.Format("Line {0}: bad parameter name \"{1}\".", number, key));
					}
					parameters.Add(new Parameter(key.Substring(0, open).Trim(), index, value));
				}
				else if (key == "Title")
				{
					title = value as string;
				}
				else if (key == "Package")
				{
					packageName = value as string;
				}
				else
				{
					throw new FormatException(string.Format("Line {0}: unknown entry \"{1}\".", number, key));
				}
			}
			PrimitiveTestSetup package = new PrimitiveTestSetup(packageName ?? title);
			IParameterPack pack = package.CreateTestParameterPack();
			foreach (Parameter p in parameters) pack.AddParameter(p.Name, p.Index, p.Value);
			return new TestSetup(title, package);
		}
	}

	// Values as setup file text and back.
	internal static class SetupFileFormat
	{
		public static string Format(object value)
		{
			if (value == null) return "null";
			if (value is bool) return (bool)value ? "true" : "false";
			if (value is int) return ((int)value).ToString(CultureInfo.InvariantCulture);
			if (value is double)
			{
				string s = ((double)value).ToString("R", CultureInfo.InvariantCulture);
				return s.IndexOfAny(new char[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s;
			}
			byte[] bytes = value as byte[];
			if (bytes != null) return "bytes(" + Convert.ToBase64String(bytes) + ")";
			IFormattable formattable = value as IFormattable;
			return Quote(formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString());
		}

		public static object Parse(string text, int line)
		{
			if (text.StartsWith("\"")) return Unquote(text, line);
			if (text == "null") return null;
			if (text == "true") return true;
			if (text == "false") return false;
			if (text.StartsWith("bytes(") && text.EndsWith(")")) return Convert.FromBase64String(text.Substring(6, text.Length - 7));
			int i;
			if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i)) return i;
			double d;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
			throw new FormatException(string.Format("Line {0}: cannot read the value {1} (text must be quoted).", line, text));
		}

		private static string Quote(string s)
		{
			StringBuilder b = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					default: b.Append(c); break;
				}
			}
			return b.Append('"').ToString();
		}

		private static string Unquote(string text, int line)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 1; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"')
				{
					if (i != text.Length - 1) throw new FormatException(string.Format("Line {0}: text after the closing quote.", line));
					return b.ToString();
				}
				if (c == '\\' && i + 1 < text.Length)
				{
					char e = text[++i];
					b.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e);
				}
				else
				{
					b.Append(c);
				}
			}
			throw new FormatException(string.Format("Line {0}: no closing quote.", line));
		}
	}

	// A package in transit: the envelope stored to and read from a stream (in the setup file format).
	public class PackageTransporter : IDisposable
	{
		private readonly TestSetup setup;

		public PackageTransporter(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
			{
				setup = TestSetup.Read(reader);
			}
		}

		internal PackageTransporter(TestSetup setup)
		{
			this.setup = setup;
		}

		internal TestSetup TestSetup
		{
			get { return setup; }
		}

		public void StoreTo(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
			{
				setup.Write(writer);
			}
		}

		public void Dispose()
		{
		}
	}

	public class TestSetupPackage
	{
		private readonly TestSetup setup;

		public TestSetupPackage(TestSetup setup)
		{
			if (setup == null) throw new ArgumentNullException("setup");
			this.setup = setup;
		}

		public TestSetupPackage(PackageTransporter transporter)
		{
			if (transporter == null) throw new ArgumentNullException("transporter");
			this.setup = transporter.TestSetup;
		}

		public TestSetup TestSetup
		{
			get { return setup; }
		}

		public PackageTransporter CreateTransporter()
		{
			return new PackageTransporter(setup);
		}
	}

	// Unit name translations (a setup's unit names to the units they stand for now).
	public interface ITranslation
	{
		string Translate(string text);
	}

	public class Translation : ITranslation
	{
		private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

		public void Enter(string from, string to)
		{
			entries[from] = to;
		}

		public bool ContainsEntry(string from)
		{
			return from != null && entries.ContainsKey(from);
		}

		// The entered translation of text, or text itself.
		public string Translate(string text)
		{
			string to;
			return text != null && entries.TryGetValue(text, out to) ? to : text;
		}
	}

	// Translations by parameter name; an unknown name answers the identity translation.
	public class TranslationSet : IEnumerable
	{
		private readonly Dictionary<string, ITranslation> translations = new Dictionary<string, ITranslation>();

		public void Add(string name, ITranslation translation)
		{
			translations[name] = translation;
		}

		public ITranslation this[string name]
		{
			get
			{
				ITranslation t;
				return name != null && translations.TryGetValue(name, out t) && t != null ? t : new Translation();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return translations.GetEnumerator();
		}
	}

	// Base of the plug-in's trait classes, which name the parameters of its packages.
	public class TransportTraits
	{
	}
}

namespace Agilent.B1500.Transport.ServiceInterface
{
	// Raised when a package cannot be imported into a setup; names the package.
	public class PackageImportFailureException : NlsException
	{
		public PackageImportFailureException(string packageName, Exception innerException)
			: base(string.Format("Package \"{0}\" cannot be imported: {1}", packageName, innerException == null ? null : innerException.Message), innerException)
		{
		}
	}
}
