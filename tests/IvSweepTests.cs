/*
 * Checks the "I/V Sweep" package, in which SMU1 runs a linear VAR1 voltage sweep and SMU2 is held
 * constant. The tests cover an outer VAR2 sweep, refusal of duplicate data names and of an unknown
 * locus, a unit exchange of two ALWG SPGUs, and an export/edit/import round trip. Runs go through
 * SetupFiles.Run, which also returns the text the example printed, so the channel summary lines
 * can be asserted alongside the vectors.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class IvSweepTests
	{
		/// <summary>
		/// Start 0, stop 1 and step 0.1 give 11 VAR1 points: 0, 0.1, …, 1.0.
		/// </summary>
		private const string Sweep = @"
Title = ""My IV""
Package = ""I/V Sweep""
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
Channel.Mode[1] = ""V""
Channel.Func[1] = ""CONST""
Measurement.Primary.Start[0] = 0.0
Measurement.Primary.Stop[0] = 1.0
Measurement.Primary.Step[0] = 0.1
Measurement.Primary.Compliance[0] = 0.1
Measurement.Bias.Source[0] = 0.0
Measurement.Bias.Compliance[0] = 0.1
";

		/// <summary>
		/// Appended once SMU2 is VAR2: three steps of 0.5 V from 0, which gives 0, 0.5 and 1 V.
		/// </summary>
		private const string Var2 = @"
Measurement.Secondary.Start[0] = 0.0
Measurement.Secondary.Step[0] = 0.5
Measurement.Secondary.Count[0] = 3
Measurement.Secondary.Compliance[0] = 0.1
";

		[Fact]
		public void SweepsVar1AndMeasuresTheLoad()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sweep, out printed);

			double[] v1 = SetupFiles.Vector(suite, "V1")[0];
			double[] i1 = SetupFiles.Vector(suite, "I1")[0];
			Assert.Equal(11, v1.Length);
			for (int k = 0; k < 11; k++)
			{
				// Compared to 9 places, since 0.1 * k is not exact in binary floating point.
				Assert.Equal(0.1 * k, v1[k], 9);
				// Each current is the voltage over 1000, compared to 12 places.
				Assert.Equal(v1[k] / 1000, i1[k], 12);
			}
			Assert.Contains("[VAR1] Unit=SMU1, Name=V1", printed);
			Assert.Contains("[CONSTANTS] Unit=SMU2, Name=V2", printed);
		}

		[Fact]
		public void Var2StepsOuterAroundVar1()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sweep.Replace("Channel.Func[1] = \"CONST\"", "Channel.Func[1] = \"VAR2\"") + Var2, out printed);

			double[][] i2 = SetupFiles.Vector(suite, "I2");
			// There is one I2 row per VAR2 step, and each row holds all 11 VAR1 points.
			Assert.Equal(3, i2.Length);
			Assert.Equal(11, SetupFiles.Vector(suite, "I1")[2].Length);
			// Row 1 is VAR2 = 0.5 V, so I2 is 0.5 / 1000 = 0.0005 A, checked here at the last VAR1
			// point.
			Assert.Equal(0.0005, i2[1][10], 12);
			// The stop is printed as start + step × (count − 1) = 0 + 0.5 × 2 = 1 V.
			Assert.Contains("[VAR2] Unit=SMU2, Name=V2, Start=0V, Stop=1V, Step=500mV, No. of Steps=3", printed);
		}

		[Fact]
		public void TwoChannelsWithOneDataNameAreRefused()
		{
			string printed;
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(
				() => SetupFiles.Run(Sweep.Replace("Channel.VName[1] = \"V2\"", "Channel.VName[1] = \"V1\""), out printed));

			Assert.IsType<DuplicateChannelDataNameException>(Innermost(x));
		}

		[Fact]
		public void ALocusNamingNoSweepModeIsRefused()
		{
			// Both source modes are tried, so the refusal does not depend on V or I.
			foreach (string mode in new[] { "V", "I" })
			{
				string printed;
				string bogus = Sweep.Replace("Channel.Mode[0] = \"V\"", "Channel.Mode[0] = \"" + mode + "\"")
					+ "Measurement.Primary.Locus[0] = \"BOGUS\"\n";
				// Record.Exception is used because only the innermost type matters, whatever
				// exception wraps it.
				Exception x = Record.Exception(() => SetupFiles.Run(bogus, out printed));

				Assert.IsType<CmuSweepLocusOutOfOptionsException>(Innermost(x));
			}
		}

		[Fact]
		public void ExchangingTheUnitsOfTwoAlwgChannelsKeepsBothPatterns()
		{
			IvSweepTestSetup setup = (IvSweepTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Sweep + SetupFiles.TwoAlwgSpgus(2)));
			IIvSweepChannelDefinition channels = ((IIvSweepTestSetup)setup).ChannelDefinition;

			SetupFiles.AssertExchangeKeepsPatterns(setup, () => setup.Function.Spgu.Alwg.Waveform.PatternSequenceList,
				(firstUnit, secondUnit) => { channels[2].Unit = firstUnit; channels[3].Unit = secondUnit; });
		}

		[Fact]
		public void ExportThenImportGivesTheSameSetup()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			string first = Path.GetTempFileName();
			// Program.Export writes the package's default setup, and the round trip below must
			// reproduce the edited text exactly.
			Program.Export(catalog, "I/V Sweep", first);
			string edited = File.ReadAllText(first).Replace("Measurement.Bias.Source[1] = 0.0", "Measurement.Bias.Source[1] = 0.3");

			Transport.TestSetup envelope;
			Program.Import(catalog, SetupFiles.Write(edited)).Export(out envelope);
			StringWriter again = new StringWriter();
			envelope.Write(again);

			// Guards that the default line existed; otherwise Replace did nothing and the round
			// trip would prove no edited value survives.
			Assert.Contains("Measurement.Bias.Source[1] = 0.3", edited);
			Assert.Equal(edited, again.ToString());
		}

		private static Exception Innermost(Exception x)
		{
			return x.InnerException == null ? x : Innermost(x.InnerException);
		}
	}
}
