/*
 * Shared helpers: Write stores setup text in a temporary file and returns its path. Run passes
 * that file to Program.RunSetup with a fresh catalog and an empty script context, and returns the
 * suite along with everything printed. Vector then pulls a named data set out of that suite as
 * plain numbers.
 */
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	// Runs hand-written setup files through the host example, as a user of the example would.
	internal static class SetupFiles
	{
		public static string Write(string text)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, text);
			return file;
		}

		public static AnalysisSuite Run(string text, out string printed)
		{
			StringWriter output = new StringWriter();
			AnalysisSuite suite = Program.RunSetup(new StandardPrimitiveTestCatalog(), Write(text), output, new ScriptContext());
			printed = output.ToString();
			return suite;
		}

		/// <summary>
		/// Returns the values of the first data set with the given name, one array per vector (one
		/// per VAR2 step in a nested sweep), or null when no set has that name.
		/// </summary>
		public static double[][] Vector(AnalysisSuite suite, string name)
		{
			for (int i = 0; i < suite.VectorDataSet.Count; i++)
			{
				if (suite.VectorDataSet[i].Key.Name != name) continue;
				IQualifiedDoubleVectorCollection vectors = suite.VectorDataSet[i].Value.Value;
				double[][] values = new double[vectors.Count][];
				for (int j = 0; j < vectors.Count; j++)
				{
					values[j] = new double[vectors[j].Length];
					// Only the numeric Value of each qualified double is kept.
					for (int k = 0; k < values[j].Length; k++) values[j][k] = vectors[j][k].Value;
				}
				return values;
			}
			return null;
		}
	}
}
