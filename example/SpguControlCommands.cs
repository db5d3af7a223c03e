// The host example's SPGU command: runs a setup file as "run" does, then reads back what the instrument's SPGUs were
// programmed to and prints it.
using System;
using System.Globalization;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Example
{
	public static partial class Program
	{
		public static AnalysisSuite RunSpgu(StandardPrimitiveTestCatalog catalog, string file, TextWriter output, ScriptContext variables)
		{
			AnalysisSuite suite = RunSetup(catalog, file, output, variables);
			// The SPGU status is read after RunSetup has run, so it reflects what this run's setup
			// programmed.
			PrintSpgus(Setup.GlobalContext.Cuio.Spgus, output);
			return suite;
		}

		public static void PrintSpgus(SpguStatus spgus, TextWriter output)
		{
			foreach (SpguChannelStatus channel in spgus.Channels)
			{
				// ALWG channels print only the pattern bytes and the pulse switch. Every other
				// mode prints the pulse levels and timings instead.
				if (channel.Mode == "ALWG")
				{
					output.WriteLine("{0}: ALWG, pattern {1}, pulse switch {2}", channel.Unit, Bytes(channel.Patterns), channel.PulseSwitch);
				}
				else
				{
					output.WriteLine("{0}: {1} {2}, base {3} V, peak {4} V, delay {5} s, width {6} s, leading {7} s, trailing {8} s, load {9} ohm",
						channel.Unit, channel.Mode, channel.PulseType, Number(channel.Base), Number(channel.Peak), Number(channel.Delay),
						Number(channel.Width), Number(channel.Leading), Number(channel.Trailing), Number(channel.Load));
				}
			}
			output.WriteLine("SPGU: period {0} s, {1}{2}, ALWG sequence {3}, started {4} time(s)", Number(spgus.Period), spgus.RunMode,
				spgus.RunMode == "COUNT" ? " " + Number(spgus.Count) : spgus.RunMode == "DURATION" ? " " + Number(spgus.Duration) + " s" : "",
				Bytes(spgus.Sequence), spgus.Runs);
		}

		private static string Number(double value)
		{
			// Six significant digits in invariant culture, the same format Print uses for measured
			// values.
			return value.ToString("G6", CultureInfo.InvariantCulture);
		}

		private static string Bytes(byte[] bytes)
		{
			// Null prints as "none" and a zero-length array as "empty". Otherwise the bytes print
			// as dash-separated hex pairs, for example {1, 255} gives 01-FF.
			return bytes == null ? "none" : bytes.Length == 0 ? "empty" : BitConverter.ToString(bytes);
		}
	}
}
