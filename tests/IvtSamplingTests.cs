/*
 * Tests the "I/V-t Sampling" package, where SMU1 holds 1 V and is sampled 10 times at 10 ms
 * intervals. The asserts expect 0.001 A in every sample and Time = 0.01 × k. A stop condition
 * appended to the setup ends sampling early, leaving NaN in the samples after it. A disabled or
 * never-met condition keeps every sample, and an unknown data name or event is refused. The tests
 * also cover an ALWG unit exchange and reading back an edited export of the default setup.
 */
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class IvtSamplingTests
	{
		private const string Sampling = @"
Title = ""My I/V-t""
Package = ""I/V-t Sampling""
Channel.UnitType[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.IName[0] = ""I1""
Channel.VName[0] = ""V1""
Channel.Mode[0] = ""V""
Measurement.Sampling.Scale[0] = ""LINEAR""
Measurement.Sampling.Interval[0] = 0.01
Measurement.Sampling.Count[0] = 10
Measurement.Bias.Source[0] = 1.0
Measurement.Bias.Compliance[0] = 0.1
";

		/// <summary>
		/// Stops on I1 above 0.5 mA. Every sample reads 1 mA, so each sample after the delay counts
		/// as an event.
		/// </summary>
		private const string StopCondition = @"
Measurement.Sampling.StopCondition.Enabled[0] = true
Measurement.Sampling.StopCondition.EnableDelay[0] = 0.05
Measurement.Sampling.StopCondition.Name[0] = ""I1""
Measurement.Sampling.StopCondition.Threshold[0] = 0.0005
Measurement.Sampling.StopCondition.Event[0] = ""Val > Th""
Measurement.Sampling.StopCondition.EventCount[0] = 1
";

		[Fact]
		public void SamplesTheLoadEveryInterval()
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sampling, out printed);

			double[] i1 = SetupFiles.Vector(suite, "I1")[0];
			double[] time = SetupFiles.Vector(suite, "Time")[0];
			Assert.Equal(10, i1.Length);
			for (int k = 0; k < 10; k++)
			{
				Assert.Equal(0.001, i1[k], 12);
				Assert.Equal(0.01 * k, time[k], 12);
			}
		}

		// The delay lets round(delay / interval) samples go by, then the events are counted; the sample of the last
		// event ends the sampling and the rest are NaN.
		[Theory]
		[InlineData("1", 6)]
		[InlineData("3", 8)]
		public void StopConditionEndsTheSamplingAtItsLastEventAfterTheDelay(string eventCount, int samples)
		{
			string printed;
			// Worked example: the delay is 0.05 / 0.01 = 5 samples (0–4). With one event, sample 5
			// ends the sampling, leaving 6 valid samples. With three events, samples 5, 6 and 7
			// count, leaving 8.
			AnalysisSuite suite = SetupFiles.Run(Sampling + StopCondition.Replace("EventCount[0] = 1", "EventCount[0] = " + eventCount), out printed);

			double[] i1 = SetupFiles.Vector(suite, "I1")[0];
			double[] time = SetupFiles.Vector(suite, "Time")[0];
			// The vectors keep all 10 entries even when sampling stops early; the tail is filled
			// with NaN.
			Assert.Equal(10, i1.Length);
			for (int k = 0; k < 10; k++)
			{
				Assert.Equal(k < samples ? 0.001 : double.NaN, i1[k], 12);
				Assert.Equal(k < samples ? 0.01 * k : double.NaN, time[k], 12);
			}
		}

		[Theory]
		[InlineData("Enabled[0] = true", "Enabled[0] = false")]
		[InlineData("\"Val > Th\"", "\"Val < Th\"")]
		public void StopConditionDisabledOrNeverMetLetsTheSamplingRun(string from, string to)
		{
			string printed;
			AnalysisSuite suite = SetupFiles.Run(Sampling + StopCondition.Replace(from, to), out printed);

			// "Val < Th" never holds, since 0.001 is above 0.0005, so no sample is cut off.
			Assert.All(SetupFiles.Vector(suite, "I1")[0], i => Assert.Equal(0.001, i, 12));
		}

		[Theory]
		[InlineData("Name[0] = \"I1\"", "Name[0] = \"I9\"", typeof(IvtSamplingStopConditionNameOutOfOptionsException))]
		[InlineData("\"Val > Th\"", "\"Val >= Th\"", typeof(IvtSamplingStopConditionEventOutOfOptionsException))]
		public void StopConditionOnUnknownDataOrEventIsRefused(string from, string to, System.Type error)
		{
			string printed;

			// These refusals are asserted as the thrown type itself, not as an inner exception of
			// a wrapper.
			Assert.Throws(error, () => SetupFiles.Run(Sampling + StopCondition.Replace(from, to), out printed));
		}

		[Fact]
		public void ExchangingTheUnitsOfTwoAlwgChannelsKeepsBothPatterns()
		{
			// With only one SMU channel, TwoAlwgSpgus(1) places the SPGUs at indices 1 and 2.
			IvtSamplingTestSetup setup = (IvtSamplingTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Sampling + SetupFiles.TwoAlwgSpgus(1)));
			IIvtSamplingChannelDefinition channels = ((IIvtSamplingTestSetup)setup).ChannelDefinition;

			SetupFiles.AssertExchangeKeepsPatterns(setup, () => setup.Function.Spgu.Alwg.Waveform.PatternSequenceList,
				(firstUnit, secondUnit) => { channels[1].Unit = firstUnit; channels[2].Unit = secondUnit; });
		}

		[Fact]
		public void ExportThenImportGivesTheSameSetup()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			string exported = Path.GetTempFileName();
			Program.Export(catalog, "I/V-t Sampling", exported);
			// Each Replace turns a default stop-condition line into a set value, so the round trip
			// carries non-default values.
			string edited = File.ReadAllText(exported)
				.Replace("StopCondition.Enabled[0] = false", "StopCondition.Enabled[0] = true")
				.Replace("StopCondition.EnableDelay[0] = 0.0", "StopCondition.EnableDelay[0] = 0.05")
				.Replace("StopCondition.Name[0] = \"\"", "StopCondition.Name[0] = \"I1\"")
				.Replace("StopCondition.Threshold[0] = 0.0", "StopCondition.Threshold[0] = 0.0005")
				.Replace("StopCondition.EventCount[0] = 1", "StopCondition.EventCount[0] = 3");

			// Importing the edited text and exporting it again must give the same text, character
			// for character.
			Assert.Equal(edited, Export(Program.Import(catalog, SetupFiles.Write(edited))));
		}

		private static string Export(PrimitiveTestSetup setup)
		{
			Transport.TestSetup envelope;
			setup.Export(out envelope);
			StringWriter text = new StringWriter();
			envelope.Write(text);
			return text.ToString();
		}
	}
}
