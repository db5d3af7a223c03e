/*
 * Tests the "SPGU Control" package through Program.RunSpgu and SetupFiles.Run. The tests inspect
 * both the returned vectors and the per-SPGU state kept by Setup.GlobalContext.Cuio. Cuio is one
 * shared object, so what it holds reflects earlier runs too. The ALWG test clears it first, so
 * that Written lists only that run's commands. The tests cover a pulse burst with progress
 * vectors, ALWG command order, separate pulses per channel, rule refusals, a setup with no
 * channels, progress turned off, a bad bias retention value, a unit exchange and a round trip.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class SpguControlTests
	{
		/// <summary>
		/// 1000 pulses of 1 µs period make a 1 ms burst. Each pulse is 500 ns wide, from base 0 V
		/// to peak 1 V.
		/// </summary>
		private const string Burst = @"
Title = ""Pulse burst""
Package = ""SPGU Control""
Channel.Unit[0] = ""SPGU1""
Channel.Mode[0] = ""VPULSE""
Measurement.Spgu.RunControl.Type[0] = ""COUNT""
Measurement.Spgu.RunControl.Count[0] = 1000
Measurement.Spgu.Pulse.Period[0] = 1E-06
Measurement.Spgu.Pulse.PulseUnit.PulseType[0] = ""2LEVEL""
Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Base[0] = 0.0
Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak[0] = 1.0
Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Width[0] = 500E-9
Measurement.Progress.Graph[0] = true
Measurement.Progress.List[0] = true
";

		private const string Alwg = @"
Title = ""ALWG""
Package = ""SPGU Control""
Channel.Unit[0] = ""SPGU1""
Channel.Mode[0] = ""ALWG""
Measurement.Spgu.Alwg.Source.Channel[0] = ""SPGU1""
";

		private const string Two = @"
Title = ""Two""
Package = ""SPGU Control""
Channel.Unit[0] = ""SPGU1""
Channel.VName[0] = ""Out1""
Channel.Unit[1] = ""SPGU2""
Channel.VName[1] = ""Out2""
Measurement.Spgu.Pulse.PulseUnit.PulseType[0] = ""2LEVEL""
Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak[0] = 2.0
Measurement.Spgu.Pulse.PulseUnit.PulseType[1] = ""2LEVEL""
Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak[1] = 3.0
";

		[Fact]
		public void BurstReachesTheSpguAndProgressRunsOverItsDuration()
		{
			StringWriter output = new StringWriter();
			AnalysisSuite suite = Program.RunSpgu(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Burst), output, new ScriptContext());

			double[] time = SetupFiles.Vector(suite, "Time")[0];
			double[] progress = SetupFiles.Vector(suite, "Progress")[0];
			// Time has 11 points from 0 to 1 ms, so each step is 0.1 ms and progress rises 10 %
			// per step. That puts point 5 at 50 %.
			Assert.Equal(11, time.Length);
			Assert.Equal(0.001, time[10], 12);
			Assert.Equal(0.0, progress[0], 9);
			Assert.Equal(50.0, progress[5], 9);
			Assert.Equal(100.0, progress[10], 9);
			// Peak, width and run mode are read back from the state the command I/O kept, not from
			// the returned suite.
			SpguStatus spgus = Setup.GlobalContext.Cuio.Spgus;
			Assert.Equal(1.0, spgus["SPGU1"].Peak);
			Assert.Equal(5e-7, spgus["SPGU1"].Width);
			Assert.Equal("COUNT", spgus.RunMode);
			// The width is printed in E notation, 5E-07, just as the value was given in the setup.
			Assert.Contains("SPGU1: VPULSE 2LEVEL, base 0 V, peak 1 V, delay 0 s, width 5E-07 s", output.ToString());
			Assert.Contains("SPGU: period 1E-06 s, COUNT 1000", output.ToString());
		}

		[Fact]
		public void AlwgSetupSendsItsPatternAndSequence()
		{
			CommandIo cuio = Setup.GlobalContext.Cuio;
			// Cleared first so that Written holds only this run's commands.
			cuio.Clear();
			string printed;
			SetupFiles.Run(Alwg, out printed);

			object[] written = cuio.Written;
			// Exactly three commands, in this order: Alw, Odsw, then Als with sequence {0}, each
			// addressed to SPGU1.
			Assert.Equal(3, written.Length);
			Assert.Equal("SPGU1", ((Alw)written[0]).Channel.ToString());
			Assert.Equal("SPGU1", ((Odsw)written[1]).Channel.ToString());
			Assert.Equal(new byte[] { 0 }, ((Als)written[2]).Sequence);
			Assert.Equal("ALWG", cuio.Spgus["SPGU1"].Mode);
			// Assert.Same requires the kept pattern to be the very object passed in the Alw
			// command.
			Assert.Same(((Alw)written[0]).Patterns, cuio.Spgus["SPGU1"].Patterns);
		}

		[Fact]
		public void ExchangingTheUnitsOfTwoAlwgChannelsKeepsBothPatterns()
		{
			// The setup holds only the package line and two ALWG SPGUs at indices 0 and 1, with no
			// title.
			SpguControlTestSetup setup = (SpguControlTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write("Package = \"SPGU Control\"\n" + SetupFiles.TwoAlwgSpgus(0)));
			ISpguControlChannelDefinition channels = ((ISpguControlTestSetup)setup).ChannelDefinition;

			SetupFiles.AssertExchangeKeepsPatterns(setup, () => setup.Function.Spgu.Alwg.Waveform.PatternSequenceList,
				(firstUnit, secondUnit) => { channels[0].Unit = firstUnit; channels[1].Unit = secondUnit; });
		}

		[Fact]
		public void ExportThenImportGivesTheSameSetup()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			string first = Path.GetTempFileName();
			Program.Export(catalog, "SPGU Control", first);
			// The default Peak 0.1 and Width 1E-07 are replaced and written back to the same file.
			// The re-import must reproduce them, and Width 5E-07 proves the change survived.
			File.WriteAllText(first, File.ReadAllText(first)
				.Replace("PrimaryPulseSource.Peak[0] = 0.1", "PrimaryPulseSource.Peak[0] = 1.0")
				.Replace("PrimaryPulseSource.Width[0] = 1E-07", "PrimaryPulseSource.Width[0] = 5E-07"));

			Transport.TestSetup envelope;
			Program.Import(catalog, first).Export(out envelope);
			StringWriter again = new StringWriter();
			envelope.Write(again);

			Assert.Equal(File.ReadAllText(first), again.ToString());
			Assert.Contains("PrimaryPulseSource.Width[0] = 5E-07", again.ToString());
		}

		[Fact]
		public void EachChannelKeepsItsOwnPulse()
		{
			string printed;
			// Each channel has its own pulse at its index, so SPGU1 keeps 2 V and SPGU2 keeps 3 V.
			SetupFiles.Run(Two, out printed);

			Assert.Equal(2.0, Setup.GlobalContext.Cuio.Spgus["SPGU1"].Peak);
			Assert.Equal(3.0, Setup.GlobalContext.Cuio.Spgus["SPGU2"].Peak);
		}

		/// <summary>
		/// The rows, in order: SPGU2 is set to ALWG while SPGU1 keeps the mode it has without a
		/// Mode line; both channels are on SPGU1; both channels are named Out1.
		/// </summary>
		[Theory]
		[InlineData("Channel.VName[1] = \"Out2\"", "Channel.VName[1] = \"Out2\"\nChannel.Mode[1] = \"ALWG\"", typeof(SpguModeInconsistencyException))]
		[InlineData("Channel.Unit[1] = \"SPGU2\"", "Channel.Unit[1] = \"SPGU1\"", typeof(DuplicateChannelUnitException))]
		[InlineData("Channel.VName[1] = \"Out2\"", "Channel.VName[1] = \"Out1\"", typeof(DuplicateChannelDataNameException))]
		public void ChannelDefinitionsThatCannotBeAssignedAreRefused(string line, string replacement, Type refusal)
		{
			string printed;
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(
				() => SetupFiles.Run(Two.Replace(line, replacement), out printed));

			Assert.IsType(refusal, Innermost(x));
		}

		[Fact]
		public void SetupWithoutChannelsIsRefused()
		{
			string printed;
			PackageImportFailureException x = Assert.Throws<PackageImportFailureException>(
				() => SetupFiles.Run("Title = \"None\"\nPackage = \"SPGU Control\"\n", out printed));

			Assert.IsType<SpguControlNoSpguAssignedException>(Innermost(x));
		}

		[Fact]
		public void ProgressIsLeftOutWithTheGraphOff()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Burst.Replace("Measurement.Progress.Graph[0] = true", "Measurement.Progress.Graph[0] = false"), out printed);

			// Time still has its 11 points, but no Progress vector is produced, so Vector returns
			// null.
			Assert.Equal(11, SetupFiles.Vector(suite, "Time")[0].Length);
			Assert.Null(SetupFiles.Vector(suite, "Progress"));
		}

		[Fact]
		public void BiasRetentionOutsideItsOptionsIsRefused()
		{
			string printed;
			// This refusal is thrown directly and is not wrapped in PackageImportFailureException.
			Assert.Throws<BiasRetentionOutOfOptionsException>(
				() => SetupFiles.Run(Burst + "Measurement.PostOutput.Retention[0] = \"MAYBE\"\n", out printed));
		}

		private static Exception Innermost(Exception x)
		{
			// Follows InnerException until it is null and returns the last exception in the chain.
			return x.InnerException == null ? x : Innermost(x.InnerException);
		}
	}
}
