/*
 * Runs "Switching Matrix Control" setups: numbered instructions (OpenAll, SwitchSetup, CloseRange,
 * OpenOutput) applied in order to the matrix of the global context. Inputs and outputs may be
 * numbers, module names or scripts evaluated against a ScriptContext. The tests check the
 * resulting closed relays, how bad ports are refused, and how import and export keep, normalise or
 * drop instructions.
 */
using System;
using System.IO;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class MatrixTests
	{
		/// <summary>
		/// Instruction 3 opens output "a+2", a script that resolves only when the host supplies a
		/// variable a.
		/// </summary>
		private const string Instructions = @"
Title = ""My matrix""
Package = ""Switching Matrix Control""
Instruction.Name[0] = ""OpenAll""
Instruction.Name[1] = ""SwitchSetup""
Instruction.Input[1] = ""1""
Instruction.Rule[1] = ""BBM""
Instruction.Outputs[1] = ""3\t5""
Instruction.Name[2] = ""CloseRange""
Instruction.Input[2] = ""2""
Instruction.From[2] = ""10""
Instruction.To[2] = ""12""
Instruction.Name[3] = ""OpenOutput""
Instruction.Outputs[3] = ""a+2""
";

		private const string Switch = @"
Title = ""My matrix""
Package = ""Switching Matrix Control""
Instruction.Name[0] = ""OpenAll""
Instruction.Name[1] = ""SwitchSetup""
Instruction.Input[1] = ""SMU2""
Instruction.Outputs[1] = ""7""
";

		[Fact]
		public void RunsTheInstructionsInOrderOnTheMatrix()
		{
			StringWriter output = new StringWriter();
			// With a = 3, OpenAll clears the matrix and SwitchSetup closes (1,3) and (1,5).
			// CloseRange closes (2,10) to (2,12), and OpenOutput opens 3 + 2 = 5, leaving {(1,3),
			// (2,10), (2,11), (2,12)}.
			Program.RunMatrixSetup(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Instructions), output, Variables(3));

			Assert.Contains("closed relays: {(1,3), (2,10), (2,11), (2,12)}", output.ToString());
		}

		[Fact]
		public void AnOutputScriptThatIsNoNumberIsRefused()
		{
			// With an empty ScriptContext the variable a is unknown, so the output script cannot
			// resolve.
			Assert.Throws<MatrixOutputPortResolveFailException>(
				() => Program.RunMatrixSetup(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Instructions), TextWriter.Null, new ScriptContext()));
		}

		[Fact]
		public void AnOutputPastTheMatrixIsRefused()
		{
			MatrixOutputParameter output = new MatrixOutputParameter(GlobalContext.Context.Matrix);

			// Setting Value checks the port against the matrix, so the assignment itself throws.
			Assert.Throws<OutputPortOutOfRangeException>(() => output.Value = new QualifiedDouble(25));
		}

		[Fact]
		public void AnInputIsItsNumberOrTheModuleWiredToIt()
		{
			// "SMU2" resolves to the input wired to SMU2, which closes (2,7) after OpenAll; the
			// number "13" in its place is refused.
			Assert.Equal("{(2,7)}", Run(Switch));
			Assert.Throws<NonSwmDescriptorScriptException>(() => Run(Switch.Replace("\"SMU2\"", "\"13\"")));
		}

		[Fact]
		public void ExportThenImportGivesTheSameInstructions()
		{
			string first = Export(Instructions);

			// A second round trip must give the same text. Outputs are written as four
			// tab-separated slots, so "a+2" gains three empty ones.
			Assert.Equal(first, Export(first));
			Assert.Contains("Instruction.Name[2] = \"CloseRange\"", first);
			Assert.Contains("Instruction.Outputs[3] = \"a+2\\t\\t\\t\"", first);
		}

		[Fact]
		public void ARuleOtherThanBbmOrMbbrIsBbm()
		{
			// Rule[2] is appended after the constant's trailing newline and gives CloseRange an
			// unknown rule. MBBR survives, while XYZ is exported as BBM.
			string exported = Export(Instructions.Replace("\"BBM\"", "\"MBBR\"") + "Instruction.Rule[2] = \"XYZ\"\n");

			Assert.Contains("Instruction.Rule[1] = \"MBBR\"", exported);
			Assert.Contains("Instruction.Rule[2] = \"BBM\"", exported);
		}

		[Fact]
		public void AnUnknownInstructionIsLeftOut()
		{
			MatrixTestSetup setup = (MatrixTestSetup)Program.Import(
				new StandardPrimitiveTestCatalog(), SetupFiles.Write(Instructions.Replace("\"CloseRange\"", "\"CloseAll\"")));

			// CloseAll is not a known instruction, so only three remain and OpenOutput moves up to
			// index 2.
			Assert.Equal(3, setup.Sequence.Count);
			Assert.Equal(MatrixInstructionDescriptor.OpenOutput, setup.Sequence[2].Definition.Instruction);
		}

		[Fact]
		public void MovingAnInstructionWrapsAroundTheSequence()
		{
			MatrixTestSetup setup = (MatrixTestSetup)Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(Instructions));
			MatrixInstruction first = setup.Sequence[0];

			// Moving the first instruction one place back wraps it to the end, and Move returns
			// its new index, 3 of the four.
			Assert.Equal(3, setup.Sequence.Move(first, -1));
			Assert.Same(first, setup.Sequence[3]);
			// A fresh instruction is not in the sequence, so moving it is refused.
			Assert.Throws<ArgumentException>(() => setup.Sequence.Move(new MatrixInstruction(GlobalContext.Context.Matrix), 1));
		}

		[Fact]
		public void SwmToModuleGivesTheModuleWiredToAPort()
		{
			SwmToModuleImplementation swmToModule = new SwmToModuleImplementation(GlobalContext.Context.Matrix.Configuration);

			// Program.SwmToModule names the module wired to port 3. The function called directly
			// with a single descriptor argument does not match its signature.
			Assert.Equal("SMU3", Program.SwmToModule(GlobalContext.Context.Matrix, "3"));
			Assert.Throws<FunctionSignatureMismatchException>(
				() => swmToModule.DoTypedEvaluation(new ScriptDataType[] { new DescriptorType(new Descriptor("3")) }));
		}

		private static string Run(string text)
		{
			// Runs with an empty script context, then reports the closed relays left on the
			// matrix.
			Program.RunSetup(new StandardPrimitiveTestCatalog(), SetupFiles.Write(text), TextWriter.Null, new ScriptContext());
			return Program.ReadClosedRelays(GlobalContext.Context.Matrix);
		}

		private static string Export(string text)
		{
			Transport.TestSetup envelope;
			// Imports the text, exports it through a Transport.TestSetup envelope and returns what
			// the envelope writes.
			Program.Import(new StandardPrimitiveTestCatalog(), SetupFiles.Write(text)).Export(out envelope);
			StringWriter exported = new StringWriter();
			envelope.Write(exported);
			return exported.ToString();
		}

		private static ScriptContext Variables(double a)
		{
			ScriptContext variables = new ScriptContext();
			variables.Add(new Variable("a", new QualifiedDouble(a)));
			return variables;
		}
	}
}
