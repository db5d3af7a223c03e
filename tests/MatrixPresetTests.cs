/*
 * Exercises matrix presets: named sets of closed relays that Program stores, lists, copies,
 * recalls and applies to the switching matrix of the global context. Relays are given as
 * "input:output", and a preset's relays print as "{(input,output), ...}". The constructor points
 * PRIMITIVE_TEST_MODULES at a fresh temporary folder and resets MatrixPresetManager, and Dispose
 * resets it again. That environment variable and the matrix are process-wide, which is why the
 * collection runs alone.
 */
using System;
using System.IO;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	// The presets apply to and read the one matrix of the global context: no other test may switch it meanwhile.
	[CollectionDefinition("Matrix presets", DisableParallelization = true)]
	public class MatrixPresetCollection
	{
	}

	// Each test stores its presets in a fresh module store.
	[Collection("Matrix presets")]
	public class MatrixPresetTests : IDisposable
	{
		public MatrixPresetTests()
		{
			// GetRandomFileName gives a new folder for each test instance, so each test starts
			// with an empty store.
			string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(store);
			Environment.SetEnvironmentVariable("PRIMITIVE_TEST_MODULES", store);
			MatrixPresetManager.Reset();
		}

		public void Dispose()
		{
			MatrixPresetManager.Reset();
		}

		[Fact]
		public void AStoredPresetIsListedRecalledAndAppliedByTheNextRun()
		{
			StringWriter output = new StringWriter();

			// "1:3" then "2:3" both target output 3, and the stored preset keeps only (2,3), the
			// relay given last for that output.
			Assert.True(Program.RunPreset(new[] { "preset", "store", "P1", "1:3", "2:3" }, output));
			// Resetting between storing and the later commands means list and apply find P1 only
			// if it was kept in the store.
			MatrixPresetManager.Reset();
			Program.RunPreset(new[] { "preset", "list" }, output);
			Program.RunPreset(new[] { "preset", "apply", "P1" }, output);

			// There is one line per command, in order: the store report, the list entry as name,
			// tab, relays, and the apply report.
			Assert.Equal(new[] { "stored \"P1\": {(2,3)}", "P1\t{(2,3)}", "applied \"P1\": closed relays: {(2,3)}" }, Lines(output));
		}

		[Fact]
		public void AClickOnAClosedRelayOpensIt()
		{
			// A relay given twice toggles: (1,3) closes, (1,5) closes, then (1,3) opens again,
			// leaving {(1,5)}.
			Assert.Equal("{(1,5)}", Program.PresetRelays(Program.StorePreset("P1", new[] { "1:3", "1:5", "1:3" })));
		}

		[Fact]
		public void APresetNameHasOneToTwoHundredCharacters()
		{
			Assert.Throws<InvalidMatrixPresetNameException>(() => Program.StorePreset(" ", new[] { "1:3" }));
			Assert.Throws<TooLongMatrixPresetNameException>(() => Program.StorePreset(new string('P', 201), new[] { "1:3" }));
			// Neither refused name reaches the store, so the list stays empty.
			Assert.Empty(List());
		}

		[Fact]
		public void StoringUnderAStoredNameReplacesThePreset()
		{
			Program.StorePreset("P1", new[] { "1:3" });
			Program.StorePreset("P1", new[] { "2:5" });

			Assert.Equal(new[] { "P1\t{(2,5)}" }, List());
		}

		[Fact]
		public void ACopyNeedsANameTheListHasNot()
		{
			Program.StorePreset("P1", new[] { "1:3" });
			Program.CopyPreset("P1", "P2");

			// The second copy fails because P2 now exists, and the list still shows each preset
			// once.
			Assert.Throws<DuplicateMatrixPresetNameException>(() => Program.CopyPreset("P1", "P2"));
			Assert.Equal(new[] { "P1\t{(1,3)}", "P2\t{(1,3)}" }, List());
		}

		[Fact]
		public void AMatrixTestSetupSwitchesAnInputToFourOutputsAnInstruction()
		{
			Program.StorePreset("P1", new[] { "1:1", "1:2", "1:3", "1:4", "1:5", "2:7" });
			MatrixTestSetup setup = Program.RecallPreset("P1").CreateMatrixTestSetup();

			// Execute applies the setup's instructions to the global matrix. Afterwards the
			// profile carries the preset's name and all six relays read closed.
			Program.Execute(setup, TextWriter.Null, new ScriptContext());

			Assert.Equal("P1", setup.Profile.Name);
			Assert.Equal(4, setup.Sequence.Count);
			Assert.Equal("{(1,1), (1,2), (1,3), (1,4), (1,5), (2,7)}", Program.ReadClosedRelays(GlobalContext.Context.Matrix));
		}

		[Fact]
		public void ReadingTheMatrixTakesItsRelaysUnlessAnOutputHasTwoInputs()
		{
			using (MatrixManipulation manipulation = new MatrixManipulation())
			{
				SwitchMatrix(1, 3, 2, 5);
				// ReadSwitchSetup turns the matrix's closed relays into a preset whose profile
				// name is empty.
				manipulation.Fixture.ReadSwitchSetup();
				Assert.Equal("{(1,3), (2,5)}", Program.PresetRelays(manipulation.Fixture.Preset));
				Assert.Equal("", manipulation.Fixture.Preset.Profile.Name);

				// Output 5 now has inputs 1 and 2, which cannot form a preset, so reading fails.
				SwitchMatrix(1, 5, 2, 5);
				Assert.Throws<FailToReadSwitchSetupException>(() => manipulation.Fixture.ReadSwitchSetup());
			}
		}

		// Opens every relay of the matrix, then closes the relays given as input, output, input, output ...
		private static void SwitchMatrix(params int[] relays)
		{
			// The values pair up as input, output, so their count must be even. Each pair is
			// dispatched as its own BBM switch setup inside one matrix session, which is disposed
			// at the end.
			IMatrixSetupContext matrix = GlobalContext.Context.Matrix;
			using (matrix.OpenNewSession(1000))
			{
				new OpenAllSetup(matrix).Dispatch();
				for (int i = 0; i < relays.Length; i += 2)
				{
					new SwitchSetupSetup(matrix, new SwmInputDescriptor(relays[i]), new[] { relays[i + 1] }, SequenceRule.BBM).Dispatch();
				}
			}
		}

		private static string[] List()
		{
			StringWriter output = new StringWriter();
			Program.ListPresets(output);
			return Lines(output);
		}

		private static string[] Lines(StringWriter output)
		{
			// Empty entries are dropped, so a trailing newline adds no line.
			return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
