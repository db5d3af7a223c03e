/*
 * Tests the "Multi Channel I/V Sweep" package, in which several channels can be VAR1. Those
 * channels step in lockstep, each between its own start and stop, over one shared count. The tests
 * check the vectors and printed summary, and refusals of rule-breaking channels or an unknown
 * locus. They also cover a current-mode VAR1, an outer VAR2, a step count read from a host
 * variable, an ALWG unit exchange and a round trip through a file.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class MultiChannelIvSweepTests
	{
		// SMU1 and SMU2 sweep together (VAR1) in 11 steps, SMU3 is a constant 0 V.
		private const string Sweep = @"
Title = ""Two VAR1 channels""
Package = ""Multi Channel I/V Sweep""
Channel.UnitType[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.Mode[0] = ""V""
Channel.Func[0] = ""VAR1""
Channel.UnitType[1] = ""SMU""
Channel.Unit[1] = ""SMU2""
Channel.Mode[1] = ""V""
Channel.Func[1] = ""VAR1""
Channel.UnitType[2] = ""SMU""
Channel.Unit[2] = ""SMU3""
Channel.Mode[2] = ""V""
Channel.Func[2] = ""CONST""
Measurement.Primary.Start[0] = 0.0
Measurement.Primary.Stop[0] = 1.0
Measurement.Primary.Start[1] = 0.0
Measurement.Primary.Stop[1] = 2.0
Measurement.Primary.Count[0] = 11
Measurement.Bias.Source[0] = 0.0
Measurement.Bias.Source[1] = 0.0
Measurement.Bias.Source[2] = 0.0
";

		[Fact]
		public void SweepsBothVar1ChannelsInTheSameSteps()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sweep, out printed);

			// The setup gives no IName or VName, yet the vectors are found as V1, I1, V2 and I2,
			// named after the channel order.
			double[] v1 = SetupFiles.Vector(suite, "V1")[0];
			double[] v2 = SetupFiles.Vector(suite, "V2")[0];
			double[] i1 = SetupFiles.Vector(suite, "I1")[0];
			double[] i2 = SetupFiles.Vector(suite, "I2")[0];
			Assert.Equal(11, v1.Length);
			Assert.Equal(11, v2.Length);
			for (int k = 0; k < 11; k++)
			{
				Assert.Equal(0.1 * k, v1[k], 9);
				// With the shared count of 11, SMU2 steps (2 − 0) / (11 − 1) = 0.2 V, while SMU1
				// steps 0.1 V.
				Assert.Equal(0.2 * k, v2[k], 9);
				Assert.Equal(v1[k] / 1000, i1[k], 12);
				Assert.Equal(v2[k] / 1000, i2[k], 12);
			}
			Assert.Contains("[VAR1] Unit=SMU1, Name=V1, Start=0V, Stop=1V", printed);
			Assert.Contains("[VAR1] Unit=SMU2, Name=V2, Start=0V, Stop=2V", printed);
		}

		/// <summary>
		/// The rows, in order: a second VAR2 on a new SMU4; every "VAR1" replaced, leaving no VAR1;
		/// a COMMON mode on a VAR1 channel; SMU3 named V1, which clashes with SMU1's name.
		/// </summary>
		[Theory]
		[InlineData("Channel.Func[2] = \"CONST\"", "Channel.Func[2] = \"VAR2\"\nChannel.UnitType[3] = \"SMU\"\nChannel.Unit[3] = \"SMU4\"\nChannel.Func[3] = \"VAR2\"", typeof(SoleOutputFunctionException))]
		[InlineData("\"VAR1\"", "\"CONST\"", typeof(MandatoryOutputFunctionException))]
		[InlineData("Channel.Mode[0] = \"V\"", "Channel.Mode[0] = \"COMMON\"", typeof(NotConstantCommonModeException))]
		[InlineData("Channel.Func[2] = \"CONST\"", "Channel.Func[2] = \"CONST\"\nChannel.VName[2] = \"V1\"", typeof(DuplicateChannelDataNameException))]
		public void ChannelsAgainstTheRulesAreRefused(string setting, string replacement, Type refusal)
		{
			string printed;
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(
				() => SetupFiles.Run(Sweep.Replace(setting, replacement), out printed));

			Assert.IsType(refusal, Innermost(x));
		}

		[Fact]
		public void ALocusNamingNoSweepModeIsRefused()
		{
			string printed;
			Exception x = Record.Exception(() => SetupFiles.Run(Sweep + "Measurement.Primary.Locus[0] = \"BOGUS\"\n", out printed));

			Assert.IsType<CmuSweepLocusOutOfOptionsException>(Innermost(x));
		}

		[Fact]
		public void Var1InCurrentModeIsMonitoredInVoltage()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sweep.Replace("Channel.Mode[1] = \"V\"", "Channel.Mode[1] = \"I\"")
				.Replace("Measurement.Primary.Stop[1] = 2.0", "Measurement.Primary.Stop[1] = 0.002"), out printed);

			double[] i2 = SetupFiles.Vector(suite, "I2")[0];
			double[] v2 = SetupFiles.Vector(suite, "V2")[0];
			Assert.Equal(0.0002 * 10, i2[10], 12);
			Assert.Equal(i2[10] * 1000, v2[10], 9);
			// The summary names the channel I2 because it forces current.
			Assert.Contains("[VAR1] Unit=SMU2, Name=I2, Start=0A, Stop=2mA", printed);
		}

		[Fact]
		public void Var2StepsOuterAroundTheVar1Channels()
		{
			string printed;
			// SMU3 becomes VAR2 stepping 0, 0.5 and 1 V outside the two VAR1 channels.
			AnalysisSuite suite = SetupFiles.Run(Sweep.Replace("Channel.Func[2] = \"CONST\"", "Channel.Func[2] = \"VAR2\"") + @"
Measurement.Secondary.Start[0] = 0.0
Measurement.Secondary.Step[0] = 0.5
Measurement.Secondary.Count[0] = 3
", out printed);

			double[][] i3 = SetupFiles.Vector(suite, "I3");
			Assert.Equal(3, i3.Length);
			Assert.Equal(11, SetupFiles.Vector(suite, "V2")[2].Length);
			// Row 2 is 1 V on SMU3, so I3 is 0.001 A at the first VAR1 point.
			Assert.Equal(0.001, i3[2][0], 12);
			Assert.Contains("[VAR2] Unit=SMU3, Name=V3, Start=0V, Stop=1V, Step=500mV, No. of Steps=3", printed);
		}

		[Fact]
		public void StepCountGivenAsAVariableIsEvaluated()
		{
			ScriptContext variables = new ScriptContext();
			// The count is written as the string "N" and resolved through this context, so N = 5
			// sets the number of points.
			variables.Add(new Variable("N", new QualifiedDouble(5)));
			AnalysisSuite suite = Program.RunSetup(new StandardPrimitiveTestCatalog(),
				SetupFiles.Write(Sweep.Replace("Measurement.Primary.Count[0] = 11", "Measurement.Primary.Count[0] = \"N\"")),
				new StringWriter(), variables);

			double[] v2 = SetupFiles.Vector(suite, "V2")[0];
			// Five points from 0 to 2 V give a step of (2 − 0) / (5 − 1) = 0.5 V.
			Assert.Equal(new double[] { 0.0, 0.5, 1.0, 1.5, 2.0 }, v2);
		}

		[Fact]
		public void ExchangingTheUnitsOfTwoAlwgChannelsKeepsBothPatterns()
		{
			// Three SMU channels come first, so the SPGUs sit at indices 3 and 4.
			MultiChannelIvSweepTestSetup setup = (MultiChannelIvSweepTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Sweep + SetupFiles.TwoAlwgSpgus(3)));
			IMultiChannelIvSweepChannelDefinition channels = ((IMultiChannelIvSweepTestSetup)setup).ChannelDefinition;

			SetupFiles.AssertExchangeKeepsPatterns(setup, () => setup.Function.Spgu.Alwg.Waveform.PatternSequenceList,
				(firstUnit, secondUnit) => { channels[3].Unit = firstUnit; channels[4].Unit = secondUnit; });
		}

		[Fact]
		public void ExportThenImportGivesTheSameSetup()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			Transport.TestSetup envelope;
			Program.Import(catalog, SetupFiles.Write(Sweep)).Export(out envelope);
			string first = Path.GetTempFileName();
			// The first export is written to a real file through a StreamWriter, and the import
			// below reads that file instead of the original setup text.
			using (StreamWriter writer = new StreamWriter(first))
			{
				envelope.Write(writer);
			}

			Program.Import(catalog, first).Export(out envelope);
			StringWriter again = new StringWriter();
			envelope.Write(again);

			// Equal text shows that export and import agree. The Stop[1] check confirms that the
			// second VAR1 channel's own stop value came through.
			Assert.Equal(File.ReadAllText(first), again.ToString());
			Assert.Contains("Measurement.Primary.Stop[1] = 2.0", again.ToString());
		}

		private static Exception Innermost(Exception x)
		{
			return x.InnerException == null ? x : Innermost(x.InnerException);
		}
	}
}
