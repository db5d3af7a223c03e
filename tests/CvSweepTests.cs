/*
 * Runs C-V Sweep setup files through the host example and checks the swept bias, the frequencies,
 * Cp and G, the channel checks made on import, a frequency taken from a host variable, and an
 * export round trip. Each setup is the header, a channel block and the measurement block joined
 * together, so a test changes one part by swapping or editing that string.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class CvSweepTests
	{
		private const string Header = @"
Title = ""My C-V""
Package = ""C-V Sweep""
";

		private const string CmuSweep = @"
Channel.UnitTyp[0] = ""CMU""
Channel.Unit[0] = ""CMU1""
Channel.VName[0] = ""Vbias""
Channel.Func[0] = ""VAR1""
";

		/// <summary>
		/// Bias from -2 to 2 in 0.5 steps gives 9 points, (2 - -2) / 0.5 + 1; the two frequency
		/// entries, at indices 0 and 1, give the two runs the tests expect.
		/// </summary>
		private const string Measurement = @"
Measurement.Primary.Start[0] = -2
Measurement.Primary.Stop[0] = 2
Measurement.Primary.Step[0] = 0.5
Measurement.Secondary.Frequency[0] = 10000
Measurement.Secondary.Frequency[1] = 1000000
Measurement.ImpedanceMode.Model[0] = ""CP-G""
";

		[Fact]
		public void SweepsTheCmuBiasAtEachFrequency()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Header + CmuSweep + Measurement, out printed);

			Assert.Equal(new[] { -2.0, -1.5, -1.0, -0.5, 0.0, 0.5, 1.0, 1.5, 2.0 }, SetupFiles.Vector(suite, "Vbias")[0]);
			Assert.Equal(new[] { new[] { 1e4 }, new[] { 1e6 } }, SetupFiles.Vector(suite, "F"));
			// Every one of the 18 values, 2 runs of 9 points, must be 1e-12 for Cp and 1e-6 for G.
			AssertEvery(SetupFiles.Vector(suite, "Cp"), 2, 9, 1e-12);
			AssertEvery(SetupFiles.Vector(suite, "G"), 2, 9, 1e-6);
		}

		// The channel definition is checked on import: a CMU, exactly one VAR1, and an SMU sweeps in V mode only.
		[Theory]
		[InlineData(@"
Channel.UnitTyp[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
", typeof(NoCmuAssignedException))]
		[InlineData(@"
Channel.UnitTyp[0] = ""CMU""
Channel.Unit[0] = ""CMU1""
Channel.Func[0] = ""CONST""
", typeof(MandatoryOutputFunctionException))]
		[InlineData(@"
Channel.UnitTyp[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
Channel.UnitTyp[1] = ""CMU""
Channel.Unit[1] = ""CMU1""
Channel.Func[1] = ""VAR1""
", typeof(SoleOutputFunctionException))]
		[InlineData(@"
Channel.UnitTyp[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.Mode[0] = ""I""
Channel.Func[0] = ""VAR1""
Channel.UnitTyp[1] = ""CMU""
Channel.Unit[1] = ""CMU1""
Channel.Func[1] = ""CONST""
", typeof(CvSweepVar1NotVModeException))]
		public void ImportRefusesAnInconsistentChannelDefinition(string channels, Type expected)
		{
			Exception x = Record.Exception(() => Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Header + channels + Measurement)));

			Assert.NotNull(x);
			while (x != null && x.GetType() != expected) x = x.InnerException;
			Assert.NotNull(x);
		}

		// An SMU sweeps the bias while the CMU measures: the SMU's monitor turns to its current, V / 1 kOhm.
		[Fact]
		public void SmuSweepsTheBiasAndMeasuresItsCurrent()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Header + @"
Channel.UnitTyp[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
Channel.UnitTyp[1] = ""CMU""
Channel.Unit[1] = ""CMU1""
Channel.Func[1] = ""CONST""
" + Measurement, out printed);

			double[] v1 = SetupFiles.Vector(suite, "V1")[0];
			Assert.Equal(9, v1.Length);
			double[][] i1 = SetupFiles.Vector(suite, "I1");
			Assert.Equal(2, i1.Length);
			foreach (double[] run in i1)
			{
				// In both frequency runs, the SMU's current equals its voltage over 1000 to 12
				// decimal places.
				for (int k = 0; k < v1.Length; k++) Assert.Equal(v1[k] / 1000.0, run[k], 12);
			}
			AssertEvery(SetupFiles.Vector(suite, "Cp"), 2, 9, 1e-12);
		}

		// A frequency given as a script takes the host's variable when the setup is evaluated.
		[Fact]
		public void FrequencyScriptTakesTheHostVariable()
		{
			ScriptContext variables = new ScriptContext();
			variables.Add(new Variable("fhigh", new QualifiedDouble(2e6)));
			// Quoted, "fhigh" reads as text instead of a number, so the second frequency becomes a
			// name for the host variable, and the run shows 2e6 where the literal gave 1e6.
			string file = SetupFiles.Write(Header + CmuSweep + Measurement.Replace("Frequency[1] = 1000000", "Frequency[1] = \"fhigh\""));

			AnalysisSuite suite = Program.RunSetup(new StandardPrimitiveTestCatalog(), file, new StringWriter(), variables);

			Assert.Equal(new[] { new[] { 1e4 }, new[] { 2e6 } }, SetupFiles.Vector(suite, "F"));
		}

		[Fact]
		public void ExportThenImportGivesBackTheSameSetup()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			string first = Export(Program.Import(catalog, SetupFiles.Write(Header + CmuSweep + Measurement)));

			string second = Export(Program.Import(catalog, SetupFiles.Write(first)));

			// The input wrote 1000000 as an integer; the exported line carries .0 because the
			// setup file format appends it to a double printed without a point or exponent.
			Assert.Contains("Measurement.Secondary.Frequency[1] = 1000000.0", first);
			// Exporting a re-import of the first export must give identical text, so nothing
			// drifts across a second round trip.
			Assert.Equal(first, second);
		}

		private static string Export(PrimitiveTestSetup setup)
		{
			Transport.TestSetup envelope;
			setup.Export(out envelope);
			StringWriter text = new StringWriter();
			envelope.Write(text);
			return text.ToString();
		}

		private static void AssertEvery(double[][] vectors, int runs, int points, double expected)
		{
			Assert.Equal(runs, vectors.Length);
			foreach (double[] run in vectors)
			{
				Assert.Equal(points, run.Length);
				// The tolerance is one part in a billion of the expected value, so the same check
				// fits picofarads and microsiemens.
				Assert.All(run, value => Assert.Equal(expected, value, expected * 1e-9));
			}
		}
	}
}
