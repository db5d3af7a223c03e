using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Xunit;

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

		private const string AlwgSpgu = @"
Channel.UnitType[{0}] = ""SPGU""
Channel.Unit[{0}] = ""SPGU{1}""
Channel.VName[{0}] = ""P{1}""
Channel.Mode[{0}] = ""ALWG""
Channel.Func[{0}] = ""CONST""
Measurement.Spgu.Alwg.Source.Channel[{2}] = ""SPGU{1}""
";

		// Two SPGU channels in ALWG mode from channel index first on, each with its waveform pattern sequence.
		public static string TwoAlwgSpgus(int first)
		{
			return string.Format(AlwgSpgu, first, 1, 0) + string.Format(AlwgSpgu, first + 1, 2, 1);
		}

		// Exchanges the units of the two SPGU channels through assign (first unit, second unit), as a user does in the channel
		// table, and defines the channels again: each pattern sequence goes with its channel to the other SPGU.
		public static void AssertExchangeKeepsPatterns(PrimitiveTestSetup setup, Func<IAlwgPatternSequenceList> patterns, Action<IResourceDescriptor, IResourceDescriptor> assign)
		{
			IAlwgPatternSequence first = patterns()[0], second = patterns()[1];
			IResourceDescriptor one = first.Channel, two = second.Channel;
			assign(two, one);
			setup.DefineChannels();

			Assert.Equal(2, patterns().Count);
			Assert.Same(first, patterns()[two]);
			Assert.Same(second, patterns()[one]);
		}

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
					for (int k = 0; k < values[j].Length; k++) values[j][k] = vectors[j][k].Value;
				}
				return values;
			}
			return null;
		}
	}
}
