/*
 * Checks user and analysis functions on a one-SMU "I/V Sweep". Functions are computed from the
 * measured vectors, the auto-analysis marker reads out a value, names must differ from each other
 * and from channel data, and export keeps all of them.
 */
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class UserFunctionTests
	{
		/// <summary>
		/// V1 steps from 0 to 1 V by 0.1, giving 11 points, and R divides them by I1.
		/// </summary>
		private const string Sweep = @"
Title = ""R""
Package = ""I/V Sweep""
Channel.UnitType[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.IName[0] = ""I1""
Channel.VName[0] = ""V1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
Measurement.Primary.Start[0] = 0.0
Measurement.Primary.Stop[0] = 1.0
Measurement.Primary.Step[0] = 0.1
Measurement.Primary.Compliance[0] = 0.1
Function.User.Name[0] = ""R""
Function.User.Unit[0] = ""Ohm""
Function.User.Definition[0] = ""V1/I1""
";

		private const string MarkerReadout = @"
Function.Analysis.Name[0] = ""Vm""
Function.Analysis.Unit[0] = ""V""
Function.Analysis.Definition[0] = ""@MX""
AutoAnalysis.Enabled[0] = true
AutoAnalysis.Marker[0] = 5
";

		[Fact]
		public void ComputesUserFunctionsFromTheMeasuredData()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sweep + MarkerReadout, out printed);

			double[] r = SetupFiles.Vector(suite, "R")[0];
			// At the first point V1 and I1 are both 0, and 0/0 gives NaN. Every later point gives
			// V/(V/1000) = 1000.
			Assert.True(double.IsNaN(r[0]));
			for (int k = 1; k < r.Length; k++) Assert.Equal(1000, r[k], 6);
			// Index 5 of 0, 0.1, … is 0.5 V.
			Assert.Contains("Vm = 0.5", printed);
		}

		[Fact]
		public void FunctionNamesMustBeUniqueAndApartFromChannelData()
		{
			string printed;
			string twice = Sweep + "Function.User.Name[1] = \"R\"\nFunction.User.Definition[1] = \"I1/V1\"\n";
			string channel = Sweep.Replace("Function.User.Name[0] = \"R\"", "Function.User.Name[0] = \"I1\"");

			// One setup defines R twice; the other names the function I1, as SMU1's current is
			// named. Both are thrown as exactly these types.
			Assert.Throws<DuplicateMacroNameException>(() => SetupFiles.Run(twice, out printed));
			Assert.Throws<DuplicateChannelDataNameException>(() => SetupFiles.Run(channel, out printed));
		}

		[Fact]
		public void ExportKeepsTheFunctions()
		{
			Transport.TestSetup envelope;
			Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Sweep + MarkerReadout)).Export(out envelope);
			StringWriter text = new StringWriter();
			envelope.Write(text);

			Assert.Contains("Function.User.Definition[0] = \"V1/I1\"", text.ToString());
			Assert.Contains("Function.Analysis.Definition[0] = \"@MX\"", text.ToString());
			Assert.Contains("AutoAnalysis.Marker[0] = 5", text.ToString());
		}
	}
}
