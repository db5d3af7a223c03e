/*
 * Runs the "I/V List Sweep" package end to end. Each test writes setup text to a temporary file
 * and runs it through the example Program, passing the list values as host variables that the
 * setup names in its Sources lines. The tests check the measured vectors, refusals of channel
 * definitions that break the output-function rules, a unit exchange of two ALWG SPGUs, and an
 * export/import round trip. Variants are built by string Replace on exact lines, so a replaced
 * line must match character for character or the variant silently stays the base setup.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class IvListSweepTests
	{
		/// <summary>
		/// SMU1 forces voltage as VAR1 from the list in host variable VL, and SMU2 is a COMMON
		/// constant. Sources[0] holds the variable name rather than numbers, so runs supply VL.
		/// </summary>
		private const string List = @"
Title = ""My list""
Package = ""I/V List Sweep""
Channel.UnitType[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.IName[0] = ""I1""
Channel.VName[0] = ""V1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
Channel.UnitType[1] = ""SMU""
Channel.Unit[1] = ""SMU2""
Channel.IName[1] = ""I2""
Channel.VName[1] = ""V2""
Channel.Mode[1] = ""COMMON""
Channel.Func[1] = ""CONST""
Measurement.Primary.Sources[0] = ""VL""
Measurement.Primary.Compliance[0] = 0.1
";

		/// <summary>
		/// Makes SMU2 a voltage VAR2 whose list comes from host variable V2L.
		/// </summary>
		private static readonly string Var2 = List
			.Replace("Channel.Mode[1] = \"COMMON\"", "Channel.Mode[1] = \"V\"")
			.Replace("Channel.Func[1] = \"CONST\"", "Channel.Func[1] = \"VAR2\"") + @"
Measurement.Secondary.Sources[0] = ""V2L""
";

		[Fact]
		public void ListsVar1AndMeasuresTheLoad()
		{
			// Run splits each entry at its first '=', so the value keeps its commas for
			// Program.ParseVariable.
			AnalysisSuite suite = Run(List, "VL=0,0.5,1,2");

			Assert.Equal(new double[] { 0, 0.5, 1, 2 }, SetupFiles.Vector(suite, "V1")[0]);
			// Each current is the forced voltage divided by 1000; for example, 0.5 V gives 0.0005
			// A.
			Assert.Equal(new double[] { 0, 0.0005, 0.001, 0.002 }, SetupFiles.Vector(suite, "I1")[0]);
		}

		[Fact]
		public void Var2ListStepsOuterAroundVar1()
		{
			AnalysisSuite suite = Run(Var2, "VL=0,0.5,1,2", "V2L=0,1");

			double[][] v1 = SetupFiles.Vector(suite, "V1");
			// VAR2 is the outer loop: two V2L values give two rows, and each row repeats the whole
			// VAR1 list.
			Assert.Equal(2, v1.Length);
			// Row 1 belongs to the second V2L value, 1 V, so V2 is 1 at all four points and I2 is
			// 1 / 1000 = 0.001 A.
			Assert.Equal(new double[] { 0, 0.5, 1, 2 }, v1[1]);
			Assert.Equal(new double[] { 1, 1, 1, 1 }, SetupFiles.Vector(suite, "V2")[1]);
			Assert.Equal(new double[] { 0.001, 0.001, 0.001, 0.001 }, SetupFiles.Vector(suite, "I2")[1]);
		}

		[Fact]
		public void Var1UnitsStepThroughTheirListsTogether()
		{
			string both = List
				.Replace("Channel.Mode[1] = \"COMMON\"", "Channel.Mode[1] = \"V\"")
				.Replace("Channel.Func[1] = \"CONST\"", "Channel.Func[1] = \"VAR1\"") + @"
Measurement.Primary.Sources[1] = ""V2L""
";
			// The two VAR1 lists advance together in one row rather than nesting: point k forces
			// VL[k] on SMU1 and V2L[k] on SMU2.
			AnalysisSuite suite = Run(both, "VL=0,1", "V2L=2,3");

			Assert.Equal(new double[] { 0, 1 }, SetupFiles.Vector(suite, "V1")[0]);
			Assert.Equal(new double[] { 2, 3 }, SetupFiles.Vector(suite, "V2")[0]);
			Assert.Equal(new double[] { 0.002, 0.003 }, SetupFiles.Vector(suite, "I2")[0]);
		}

		[Fact]
		public void ACurrentListForcesCurrents()
		{
			string current = List.Replace("Channel.Mode[0] = \"V\"", "Channel.Mode[0] = \"I\"");
			AnalysisSuite suite = Run(current, "VL=0.001,0.002");

			Assert.Equal(new double[] { 0.001, 0.002 }, SetupFiles.Vector(suite, "I1")[0]);
			Assert.Equal(new double[] { 1, 2 }, SetupFiles.Vector(suite, "V1")[0]);
		}

		[Fact]
		public void ASetupWithoutSmuIsRefused()
		{
			string spguOnly = @"
Title = ""No SMU""
Package = ""I/V List Sweep""
Channel.UnitType[0] = ""SPGU""
Channel.Unit[0] = ""SPGU1""
Channel.VName[0] = ""Vp""
Channel.Mode[0] = ""VPULSE""
";
			// Import refusals arrive wrapped in PackageImportFailureException, so the failed rule
			// is checked on the innermost exception.
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(() => Run(spguOnly));

			Assert.IsType<NoSmuAssignedException>(Innermost(x));
		}

		/// <summary>
		/// The rows, in order: SMU1 is no longer VAR1, leaving no VAR1 at all; SMU2 and a new SMU3
		/// are both VAR2; the COMMON channel is made VAR1 instead of constant.
		/// </summary>
		[Theory]
		[InlineData("Channel.Func[0] = \"VAR1\"", "Channel.Func[0] = \"CONST\"", typeof(MandatoryOutputFunctionException))]
		[InlineData("Channel.Func[1] = \"CONST\"", "Channel.Func[1] = \"VAR2\"\nChannel.UnitType[2] = \"SMU\"\nChannel.Unit[2] = \"SMU3\"\nChannel.Mode[2] = \"V\"\nChannel.Func[2] = \"VAR2\"", typeof(SoleOutputFunctionException))]
		[InlineData("Channel.Func[1] = \"CONST\"", "Channel.Func[1] = \"VAR1\"", typeof(NotConstantCommonModeException))]
		public void OutputFunctionsAreChecked(string line, string replacement, Type refusal)
		{
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(
				() => Run(List.Replace(line, replacement), "VL=0,1"));

			Assert.IsType(refusal, Innermost(x));
		}

		[Fact]
		public void ExchangingTheUnitsOfTwoAlwgChannelsKeepsBothPatterns()
		{
			// TwoAlwgSpgus(2) places the SPGUs at indices 2 and 3, after the two SMUs, which is
			// why the exchange writes channels[2] and channels[3].
			IvListSweepTestSetup setup = (IvListSweepTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(List + SetupFiles.TwoAlwgSpgus(2)));
			IIvListSweepChannelDefinition channels = ((IIvListSweepTestSetup)setup).ChannelDefinition;

			SetupFiles.AssertExchangeKeepsPatterns(setup, () => setup.Function.Spgu.Alwg.Waveform.PatternSequenceList,
				(firstUnit, secondUnit) => { channels[2].Unit = firstUnit; channels[3].Unit = secondUnit; });
		}

		[Fact]
		public void ExportThenImportGivesBackTheList()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			IvListSweepTestSetup setup = (IvListSweepTestSetup)Program.Import(catalog, SetupFiles.Write(List));
			// Numbers replace the variable name here, so the export has to carry the list values
			// themselves.
			setup.Function.Sweep.Primary.Sequence[0].VSweep.Sources =
				new QualifiedDoubleTable(new double[] { 0, 0.5, 1, 2 }, new QualifiedDouble());

			Transport.TestSetup envelope;
			setup.Export(out envelope);
			StringWriter text = new StringWriter();
			envelope.Write(text);
			IvListSweepTestSetup again = (IvListSweepTestSetup)Program.Import(catalog, SetupFiles.Write(text.ToString()));

			Assert.Equal(new double[] { 0, 0.5, 1, 2 }, again.Function.Sweep.Primary.Sequence[0].VSweep.Sources[0]);
		}

		// Runs the setup file through the host example with the host variables (name=value, a list comma separated).
		private static AnalysisSuite Run(string text, params string[] variables)
		{
			ScriptContext context = new ScriptContext();
			foreach (string variable in variables)
			{
				// An entry without '=' gives eq = -1, and Substring then throws
				// ArgumentOutOfRangeException.
				int eq = variable.IndexOf('=');
				context.Add(Program.ParseVariable(variable.Substring(0, eq), variable.Substring(eq + 1)));
			}
			return Program.RunSetup(new StandardPrimitiveTestCatalog(), SetupFiles.Write(text), new StringWriter(), context);
		}

		private static Exception Innermost(Exception x)
		{
			return x.InnerException == null ? x : Innermost(x.InnerException);
		}
	}
}
