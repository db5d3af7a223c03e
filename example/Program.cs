// The host example: does the host program's part for the primitive tests plug-in and no more.
// It loads the catalog, exports a test's default setup to a setup file, imports a setup file through the
// catalog and runs it on the stand-in instrument, printing the result vectors and the summary notes.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.B1500;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Example
{
	public static partial class Program
	{
		/// <summary>
		/// Sets the invariant culture as the default for new threads and for the current thread, so
		/// any parsing or formatting that falls back on the current culture uses '.' decimals, such
		/// as the file reading and writing in the catalog.
		/// </summary>
		public static int Main(string[] args)
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				return Run(args, Console.Out);
			}
			catch (Exception x) when (x is NlsException || x is ArgumentException || x is FormatException || x is IOException)
			{
				Console.Error.WriteLine("error: " + Describe(x));
				return 1;
			}
		}

		/// <summary>
		/// Exit code 0 means the command ran and 2 means the arguments matched no command. A case
		/// with the wrong argument count breaks out of the switch and reaches the usage text.
		/// "list" and "plugins" ignore extra arguments.
		/// </summary>
		public static int Run(string[] args, TextWriter output)
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			string command = args.Length > 0 ? args[0] : "";
			switch (command)
			{
				case "list":
					List(catalog, output);
					return 0;
				case "export":
					if (args.Length != 3) break;
					Export(catalog, args[1], args[2]);
					output.WriteLine("exported \"{0}\" to {1}", args[1], args[2]);
					return 0;
				case "run":
					if (args.Length < 2) break;
					// Every argument after the file is a name=value host variable, for example
					// VL=0,0.5,1 for a list sweep.
					RunSetup(catalog, args[1], output, ParseVariables(args, 2));
					return 0;
				case "matrix":
					if (args.Length < 2) break;
					RunMatrixSetup(catalog, args[1], output, ParseVariables(args, 2));
					return 0;
				case "swm":
					if (args.Length != 2) break;
					PrintSwmToModule(args[1], output);
					return 0;
				case "spgu":
					if (args.Length < 2) break;
					RunSpgu(catalog, args[1], output, ParseVariables(args, 2));
					return 0;
				case "preset":
					// RunPreset checks its own argument counts and returns false on a mismatch,
					// which leads to the usage text.
					if (!RunPreset(args, output)) break;
					return 0;
				case "plugins":
					ListPlugins(new StandardPrimitiveTestPluginProviderGroup(), output);
					return 0;
				case "plugin":
					if (args.Length != 2) break;
					RunPlugin(new StandardPrimitiveTestPluginProviderGroup(), args[1], output);
					return 0;
			}
			output.WriteLine("usage: list | export \"<test name>\" <file> | run <file> [name=value|name=v1,v2,... ...] | matrix <file> [name=value ...] | swm <port> | spgu <file> [name=value ...] | preset store <name> <input>:<output> ... | preset list | preset apply <name> | preset copy <name> <new name> | preset run <name> | plugins | plugin \"<keyword>\"");
			return 2;
		}

		public static void List(StandardPrimitiveTestCatalog catalog, TextWriter output)
		{
			// Count is read through the IPrimitiveTestCatalog view of the catalog, while items are
			// read through the catalog's own indexer.
			IPrimitiveTestCatalog all = catalog;
			for (int i = 0; i < all.Count; i++)
			{
				PrimitiveTestProvider provider = catalog[i];
				System.Drawing.Image icon = provider.Profile.Icon;
				output.WriteLine("{0}\t{1}\ticon {2}x{3}", provider.Name, provider.Description, icon.Width, icon.Height);
			}
		}

		public static void Export(StandardPrimitiveTestCatalog catalog, string name, string file)
		{
			PrimitiveTestSetup setup = Find(catalog, name).CreateSetup();
			Transport.TestSetup envelope;
			setup.Export(out envelope);
			// The file is overwritten (append is false) and written as UTF-8 without a byte order
			// mark.
			using (StreamWriter writer = new StreamWriter(file, false, new UTF8Encoding(false)))
			{
				envelope.Write(writer);
			}
		}

		public static PrimitiveTestSetup Import(StandardPrimitiveTestCatalog catalog, string file)
		{
			Transport.TestSetup envelope;
			using (StreamReader reader = new StreamReader(file))
			{
				envelope = Transport.TestSetup.Read(reader);
			}
			// A null result means no test in the catalog accepted the envelope. It becomes an
			// ArgumentException so that Main reports it.
			PrimitiveTestSetup setup = catalog.ImportSetup(envelope);
			if (setup == null)
			{
				throw new ArgumentException("No test of the catalog reads " + file);
			}
			return setup;
		}

		public static AnalysisSuite RunSetup(StandardPrimitiveTestCatalog catalog, string file, TextWriter output, ScriptContext variables)
		{
			return Execute(Import(catalog, file), output, variables);
		}

		// Evaluates, defines the channels, binds the output and runs the setup, as the host runs a test.
		public static AnalysisSuite Execute(PrimitiveTestSetup setup, TextWriter output, ScriptContext variables)
		{
			// The query returns the same context that is passed to Evaluate, so the setup sees one
			// set of host variables throughout the run.
			setup.SetExternalScriptContextQuery(() => variables);
			setup.Evaluate(variables);
			setup.DefineChannels();
			setup.DefineDataProcess();
			AnalysisSuiteSelector selector = new AnalysisSuiteSelector();
			setup.BindOutput(selector);
			setup.Run();
			// The result suite is available only after Run. The cast assumes the setup produced an
			// AnalysisSuite.
			AnalysisSuite suite = (AnalysisSuite)setup.AnalysisSuite;
			Print(suite, output);
			return suite;
		}

		public static void ListPlugins(IDefaultProgramComponentProviderGroup group, TextWriter output)
		{
			output.WriteLine(group.Name);
			foreach (IProgramComponentProvider provider in group.GetProviderList())
			{
				output.WriteLine("\t" + provider.Keyword);
			}
		}

		// Creates the setup through the provider with the keyword, as the program editor does, and runs it.
		public static AnalysisSuite RunPlugin(IDefaultProgramComponentProviderGroup group, string keyword, TextWriter output)
		{
			IProgramComponentProvider provider = group.GetProgramComponentProvider(keyword);
			if (provider == null)
			{
				// An unknown keyword comes back as null from the group and is reported through
				// Main as an ArgumentException.
				throw new ArgumentException("No provider has the keyword \"" + keyword + "\"");
			}
			PluginSocket socket = (PluginSocket)provider.CreateProgramComponent();
			// A plugin's setup runs with an empty script context, so no host variables are defined
			// for it.
			return Execute((PrimitiveTestSetup)socket.Plugin.TestSetup, output, new ScriptContext());
		}

		private static void Print(AnalysisSuite suite, TextWriter output)
		{
			// If the suite is null or has no vector data, the scalars and notes are skipped as
			// well.
			if (suite == null || suite.VectorDataSet == null)
			{
				output.WriteLine("(no data)");
				return;
			}
			for (int i = 0; i < suite.VectorDataSet.Count; i++)
			{
				IDatumDescriptor datum = suite.VectorDataSet[i].Key;
				IQualifiedDoubleVectorCollection vectors = suite.VectorDataSet[i].Value.Value;
				for (int j = 0; j < vectors.Count; j++)
				{
					// The index is added only when a datum has more than one vector. For example,
					// a datum ID with two vectors prints "ID[0] = ..." and "ID[1] = ...", while a
					// single vector prints "ID = 0.1 0.2".
					StringBuilder line = new StringBuilder(vectors.Count > 1 ? datum.Name + "[" + j + "] =" : datum.Name + " =");
					foreach (IQualifiedDouble value in vectors[j])
					{
						// G6 keeps six significant digits: 0.000123456789 prints as 0.000123457
						// and 1234567 prints as 1.23457E+06.
						line.Append(' ').Append(value.Value.ToString("G6", CultureInfo.InvariantCulture));
					}
					output.WriteLine(line);
				}
			}
			for (int i = 0; i < suite.ScalarDataSet.Count; i++)
			{
				output.WriteLine("{0} = {1}", suite.ScalarDataSet[i].Key.Name, suite.ScalarDataSet[i].Value.Evaluate().Value.ToString("G6", CultureInfo.InvariantCulture));
			}
			foreach (string note in suite.Setup.Vector.Graph.Notes)
			{
				output.WriteLine(note);
			}
		}

		private static PrimitiveTestProvider Find(StandardPrimitiveTestCatalog catalog, string name)
		{
			IPrimitiveTestCatalog all = catalog;
			for (int i = 0; i < all.Count; i++)
			{
				// The match is exact, ordinal and case-sensitive, and the first match wins.
				if (catalog[i].Name == name) return catalog[i];
			}
			throw new ArgumentException("No test named \"" + name + "\" in the catalog");
		}

		// The host's variables (name=value on the command line), as the host's program would hold them.
		private static ScriptContext ParseVariables(string[] args, int start)
		{
			ScriptContext context = new ScriptContext();
			for (int i = start; i < args.Length; i++)
			{
				int eq = args[i].IndexOf('=');
				// An index of -1 (no '=') and 0 (empty name) are both rejected.
				if (eq <= 0) throw new ArgumentException("Not a variable: " + args[i]);
				// The split happens at the first '='. "a=b=c" gives name a and value "b=c", which
				// then fails number parsing with a FormatException.
				context.Add(ParseVariable(args[i].Substring(0, eq), args[i].Substring(eq + 1)));
			}
			return context;
		}

		private static string Describe(Exception x)
		{
			string text = x.GetType().Name + ": " + x.Message;
			// Inner exceptions are chained recursively, for example "ArgumentException: outer <-
			// IOException: inner".
			return x.InnerException == null ? text : text + " <- " + Describe(x.InnerException);
		}
	}
}
