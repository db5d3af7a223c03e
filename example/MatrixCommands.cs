// The host example's Switching Matrix Control commands: runs a matrix setup file and reads the matrix's closed relays
// back, and answers the matrix's script function swmToModule for a port, as the host's scripts call it.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Example
{
	public static partial class Program
	{
		private const int MatrixSessionTimeout = 5 * 1000;

		// Runs the setup file, then prints the relays the matrix has closed.
		public static void RunMatrixSetup(StandardPrimitiveTestCatalog catalog, string file, TextWriter output, ScriptContext variables)
		{
			RunSetup(catalog, file, output, variables);
			output.WriteLine("closed relays: " + ReadClosedRelays(GlobalContext.Context.Matrix));
		}

		// The matrix's closed relays as {(input,output), ...}.
		public static string ReadClosedRelays(IMatrixSetupContext matrix)
		{
			QueryStatusSetup query = new QueryStatusSetup(matrix.Configuration.Mcio);
			using (matrix.OpenNewSession(MatrixSessionTimeout))
			{
				query.Dispatch();
			}
			query.ThrowOnError();
			StringBuilder text = new StringBuilder("{");
			for (int i = 0; i < query.Result.Count; i++)
			{
				SwitchPair relay = query.Result[i];
				text.Append(i == 0 ? "" : ", ").AppendFormat(CultureInfo.InvariantCulture, "({0},{1})", relay.Input.PortNumber, relay.Output);
			}
			return text.Append('}').ToString();
		}

		public static void PrintSwmToModule(string port, TextWriter output)
		{
			output.WriteLine("{0}({1}) = {2}", MatrixFunctionProvider.Label.SwmToModule, port, SwmToModule(GlobalContext.Context.Matrix, port));
		}

		// The module that swmToModule(port) gives in a script context holding the matrix's script functions.
		public static string SwmToModule(IMatrixSetupContext matrix, string port)
		{
			ScriptContext context = new ScriptContext();
			foreach (Function function in MatrixFunctionProvider.CreateMatrixFunctionSet(matrix))
			{
				context.Add(function);
			}
			return context.EvaluateAsDescriptor(MatrixFunctionProvider.Label.SwmToModule + "(" + port + ")").Name;
		}
	}
}
