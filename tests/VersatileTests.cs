/*
 * Checks the "Direct Control" package, whose procedure is a list of instrument commands and whose
 * observables name the readings to take. Each command is a mnemonic with tab-separated arguments,
 * and the arguments may be scripts evaluated against the host's ScriptContext. The tests run the
 * procedure, refuse duplicate channels and wrongly typed script-named units, and round-trip the
 * procedure through export and import. They also exercise the CMU compensation functions inside
 * user functions and called directly. Run, Host and Export wrap Program with a given host context,
 * while Vector and Values build and unpack script function arguments.
 */
using System;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class VersatileTests
	{
		/// <summary>
		/// The second command forces "Vd" on SMU1, a name that only the host's context defines; Id
		/// reads SMU1's current.
		/// </summary>
		private const string Control = @"
Title = ""My Direct Control""
Package = ""Direct Control""
Channel.UnitType[0] = ""SMU""
Channel.Unit[0] = ""SMU1""
Channel.VName[0] = ""V1""
Channel.IName[0] = ""I1""
Channel.UnitType[1] = ""SMU""
Channel.Unit[1] = ""SMU2""
Channel.VName[1] = ""V2""
Channel.IName[1] = ""I2""
Measurement.Procedure.Mnemonic[0] = ""CN""
Measurement.Procedure.Arguments[0] = ""SMU1\tSMU2""
Measurement.Procedure.Mnemonic[1] = ""DV""
Measurement.Procedure.Arguments[1] = ""SMU1\t0\tVd""
Measurement.Procedure.Mnemonic[2] = ""DV""
Measurement.Procedure.Arguments[2] = ""SMU2\t0\t0""
Observable.Unit[0] = ""SMU1""
Observable.Type[0] = ""I""
Observable.Name[0] = ""Id""
";

		/// <summary>
		/// Reads Cp and G from CMU1 and then derives B, R, X and the compensated Rc and Xc, each
		/// function using ones defined before it.
		/// </summary>
		private const string Capacitor = @"
Title = ""My Capacitor""
Package = ""Direct Control""
Channel.UnitType[0] = ""CMU""
Channel.Unit[0] = ""CMU1""
Measurement.Procedure.Mnemonic[0] = ""CN""
Measurement.Procedure.Arguments[0] = ""CMU1""
Observable.Unit[0] = ""CMU1""
Observable.Type[0] = ""Cp""
Observable.Name[0] = ""Cp""
Observable.Unit[1] = ""CMU1""
Observable.Type[1] = ""G""
Observable.Name[1] = ""G""
Function.User.Name[0] = ""B""
Function.User.Definition[0] = ""6.283185307179586*1000000*Cp""
Function.User.Name[1] = ""R""
Function.User.Definition[1] = ""G/(G*G+B*B)""
Function.User.Name[2] = ""X""
Function.User.Definition[2] = ""0-B/(G*G+B*B)""
Function.User.Name[3] = ""Rc""
Function.User.Definition[3] = ""compenReZ(1000000, R, X)""
Function.User.Name[4] = ""Xc""
Function.User.Definition[4] = ""compenImZ(1000000, R, X)""
";

		[Fact]
		public void GivesTheCommandsAndReadsTheObservable()
		{
			string printed;
			// With Vd = 1.5 V, SMU1 reads 1.5/1000 = 0.0015 A.
			AnalysisSuite suite = Run(Control, Host("Vd", 1.5), out printed);

			Assert.Equal(0.0015, SetupFiles.Vector(suite, "Id")[0][0], 12);
			Assert.Contains("Id = 0.0015", printed);
		}

		[Fact]
		public void ChannelsSharingADataNameOrAUnitAreRefused()
		{
			string printed;
			Exception name = Assert.Throws<PackageImportFailureException>(
				() => Run(Control.Replace("Channel.VName[1] = \"V2\"", "Channel.VName[1] = \"V1\""), Host("Vd", 1.5), out printed));
			Exception unit = Assert.Throws<PackageImportFailureException>(
				() => Run(Control.Replace("Channel.Unit[1] = \"SMU2\"", "Channel.Unit[1] = \"SMU1\""), Host("Vd", 1.5), out printed));

			Assert.IsType<DuplicateChannelDataNameException>(Innermost(name));
			Assert.IsType<DuplicateChannelUnitException>(Innermost(unit));
		}

		[Fact]
		public void ExportThenImportGivesTheSameProcedure()
		{
			StandardPrimitiveTestCatalog catalog = new StandardPrimitiveTestCatalog();
			// Enabled[2] = false must survive both round trips, and the tab-escaped arguments are
			// written back unchanged.
			string first = Export(Program.Import(catalog, SetupFiles.Write(Control + "Measurement.Procedure.Enabled[2] = false\n")));
			string again = Export(Program.Import(catalog, SetupFiles.Write(first)));

			Assert.Equal(first, again);
			Assert.Contains("Measurement.Procedure.Mnemonic[1] = \"DV\"", first);
			Assert.Contains("Measurement.Procedure.Arguments[1] = \"SMU1\\t0\\tVd\"", first);
			Assert.Contains("Measurement.Procedure.Enabled[2] = false", first);
		}

		[Fact]
		public void DisabledCommandsAreNeitherEvaluatedNorGiven()
		{
			string printed;
			// The empty context has no Vd, yet the run succeeds because the disabled DV is
			// skipped, and SMU1 reads 0 A.
			AnalysisSuite suite = Run(Control + "Measurement.Procedure.Enabled[1] = false\n", new ScriptContext(), out printed);

			Assert.Equal(0.0, SetupFiles.Vector(suite, "Id")[0][0]);
		}

		[Fact]
		public void UnitsNamedByScriptAreTheHostsAndOfTheirChannelsKind()
		{
			string printed;
			// Channel 1's unit becomes the script "source", resolved from a constant that the host
			// adds.
			string byScript = Control.Replace("Channel.Unit[1] = \"SMU2\"", "Channel.Unit[1] = \"source\"");
			ScriptContext smu = Host("Vd", 1.5);
			smu.Add(new Constant("source", SmuDescriptor.Parse("SMU2")));
			ScriptContext cmu = Host("Vd", 1.5);
			cmu.Add(new Constant("source", CmuDescriptor.Parse("CMU1")));

			Assert.Equal(0.0015, SetupFiles.Vector(Run(byScript, smu, out printed), "Id")[0][0], 12);
			// A CMU descriptor given for an SMU channel is refused.
			Assert.Throws<NonSmuDescriptorScriptException>(() => Run(byScript, cmu, out printed));
		}

		[Fact]
		public void CompensationFunctionsAnswerInTheUserFunctions()
		{
			string printed;
			AnalysisSuite suite = Run(Capacitor, new ScriptContext(), out printed);

			double rs, xs;
			// The reference comes from the compensator applied to the suite's own R and X at 1e6,
			// so Rc and Xc must agree to six places.
			new CmuCompensation().GetCompensator().CompensateImpedance(
				1e6, SetupFiles.Vector(suite, "R")[0][0], SetupFiles.Vector(suite, "X")[0][0], out rs, out xs);
			Assert.Equal(rs, SetupFiles.Vector(suite, "Rc")[0][0], 6);
			Assert.Equal(xs, SetupFiles.Vector(suite, "Xc")[0][0], 6);
		}

		[Fact]
		public void CompensationPadsShortVectorsAndRefusesOtherArguments()
		{
			MatrixConfiguration configuration = new MatrixConfiguration();
			// r has two points and x has one.
			VectorDataType r = Vector(100.0, 200.0);
			VectorDataType x = Vector(-50.0);

			IQualifiedDouble[] byNumber = Values(new CompenReZImplementation(configuration).DoTypedEvaluation(
				new ScriptDataType[] { new NumericType(new QualifiedDouble(1e6)), r, x }));
			IQualifiedDouble[] byVector = Values(new CompenImZImplementation(configuration).DoTypedEvaluation(
				new ScriptDataType[] { Vector(1e6, 1e6, 1e6), r, x }));

			// The result is as long as the longest argument. The checked positions where x, or
			// both r and x, have no point come out NaN.
			Assert.Equal(2, byNumber.Length);
			Assert.True(double.IsNaN(byNumber[1].Value));
			Assert.Equal(3, byVector.Length);
			Assert.True(double.IsNaN(byVector[2].Value));
			// Leaving out an argument, or putting a vector first and the number second, does not
			// match the signature.
			Assert.Throws<FunctionSignatureMismatchException>(() => new CompenReYImplementation(configuration).DoTypedEvaluation(
				new ScriptDataType[] { new NumericType(new QualifiedDouble(1e6)), r }));
			Assert.Throws<FunctionSignatureMismatchException>(() => new CompenImYImplementation(configuration).DoTypedEvaluation(
				new ScriptDataType[] { r, new NumericType(new QualifiedDouble(1e6)), x }));
		}

		private static AnalysisSuite Run(string text, ScriptContext host, out string printed)
		{
			StringWriter output = new StringWriter();
			// Like SetupFiles.Run, but with the caller's host context instead of an empty one.
			AnalysisSuite suite = Program.RunSetup(new StandardPrimitiveTestCatalog(), SetupFiles.Write(text), output, host);
			printed = output.ToString();
			return suite;
		}

		private static ScriptContext Host(string name, double value)
		{
			ScriptContext host = new ScriptContext();
			host.Add(new Variable(name, new QualifiedDouble(value)));
			return host;
		}

		private static string Export(PrimitiveTestSetup setup)
		{
			Transport.TestSetup envelope;
			setup.Export(out envelope);
			StringWriter text = new StringWriter();
			envelope.Write(text);
			return text.ToString();
		}

		private static VectorDataType Vector(params double[] values)
		{
			IQualifiedDouble[] vector = new IQualifiedDouble[values.Length];
			for (int i = 0; i < values.Length; i++) vector[i] = new QualifiedDouble(values[i]);
			// Wraps the plain numbers as a collection holding a single vector.
			return new VectorDataType(new QualifiedDoubleVectorCollection(new IQualifiedDouble[][] { vector }));
		}

		private static IQualifiedDouble[] Values(ScriptDataType value)
		{
			// Takes the first vector of the function's result.
			return ((VectorDataType)value).Value[0];
		}

		private static Exception Innermost(Exception x)
		{
			return x.InnerException == null ? x : Innermost(x.InnerException);
		}
	}
}
