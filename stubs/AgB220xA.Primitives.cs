// Stand-in for the B2200A switching matrix's primitive setups (Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives and
// its ServiceInterface) and for the host's global context that holds the matrix (Agilent.B1500.Instrumentation.Models.Spa.Primitives).
// A fixed B2200A with 12 inputs and 24 outputs: inputs 1-4 are wired to SMU1-SMU4, 5 to CMU1, 6 and 7 to SPGU1 and SPGU2,
// 8-12 are free; the outputs are on two cards of 12, and no inputs share a path or form a Kelvin pair. The matrix keeps
// what its setups program: the relay table (input x output, closed or open), the connection sequence rule and the display;
// QueryStatusSetup reads the closed relays back. Setups are dispatched within a session (IMatrixSetupContext.OpenNewSession);
// a setup naming a port the matrix does not have is refused as a whole, and ThrowOnError raises SetupException for it.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface
{
	// An input port of the matrix.
	public interface ISwmInputDescriptor : IDescriptor
	{
	}

	public interface ISwmInputDescriptorSet
	{
	}

	// An input port as the matrix dialog shows it.
	public interface IInputPort
	{
		// The port number and the module wired to it: "1 (SMU1)", or "8" for a free port.
		string NameWithAssignedResouce { get; }
	}

	// An input port that no module is wired to.
	public class InputPortNotAssignedException : Agilent.B1500.Nls.NlsException
	{
		public InputPortNotAssignedException(int portNumber)
			: base(string.Format(CultureInfo.InvariantCulture, "No module is wired to the matrix input {0}.", portNumber))
		{
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives
{
	// The matrix a setup is made for.
	public interface IMatrixSetupContext
	{
		MatrixConfiguration Configuration { get; }

		// Opens a session on the matrix for the calling thread; disposing it closes it. TimeoutException when another
		// thread holds the matrix longer than timeout milliseconds.
		IDisposable OpenNewSession(int timeout);
	}

	public class MatrixSetupContext : IMatrixSetupContext
	{
		private readonly MatrixConfiguration configuration;

		public MatrixSetupContext(MatrixConfiguration configuration)
		{
			if (configuration == null) throw new ArgumentNullException("configuration");
			this.configuration = configuration;
		}

		public MatrixConfiguration Configuration
		{
			get { return configuration; }
		}

		public IDisposable OpenNewSession(int timeout)
		{
			return configuration.Mcio.OpenSession(timeout);
		}
	}

	// The B2200A as configured: its input ports with the modules wired to them, its model traits and its I/O.
	public class MatrixConfiguration
	{
		private const int InputCount = 12;
		private const int OutputCount = 24;
		private const int OutputCountPerBoard = 12;

		private readonly InputPortSet inputPorts;
		private readonly OutputPortSet outputPorts = new OutputPortSet(OutputCount, OutputCountPerBoard);
		private readonly MatrixTraits traits = new MatrixTraits(OutputCount, OutputCountPerBoard);
		private readonly MatrixIo mcio = new MatrixIo(InputCount, OutputCount);
		private readonly CmuCompensation cmuCompensation = new CmuCompensation();

		public MatrixConfiguration()
		{
			IResourceDescriptor[] wiring = new IResourceDescriptor[InputCount];
			for (int i = 0; i < 4; i++) wiring[i] = SmuDescriptor.Parse("SMU" + (i + 1).ToString(CultureInfo.InvariantCulture));
			wiring[4] = CmuDescriptor.Parse("CMU1");
			wiring[5] = SpguDescriptor.Parse("SPGU1");
			wiring[6] = SpguDescriptor.Parse("SPGU2");
			inputPorts = new InputPortSet(wiring);
		}

		public InputPortSet InputPorts
		{
			get { return inputPorts; }
		}

		public OutputPortSet OutputPorts
		{
			get { return outputPorts; }
		}

		// Raised when the mainframe the matrix is configured with changes; the fixed stand-in mainframe never does.
		public event EventHandler MainFrameChanged;

		public MatrixTraits Traits
		{
			get { return traits; }
		}

		// The I/O to the matrix.
		public MatrixIo Mcio
		{
			get { return mcio; }
		}

		// The compensation of the CMU's measurements through the matrix.
		public CmuCompensation CmuCompensation
		{
			get { return cmuCompensation; }
		}

		// The module wired to the input port; InputPortNotAssignedException for a port with none.
		public IResourceDescriptor SwmToModule(int portNumber)
		{
			IResourceDescriptor module = inputPorts.ModuleOf(portNumber);
			if (module == null) throw new InputPortNotAssignedException(portNumber);
			return module;
		}
	}

	public class MatrixTraits
	{
		private readonly int maxOutputPortCount;
		private readonly int outputCountPerBoard;

		internal MatrixTraits(int maxOutputPortCount, int outputCountPerBoard)
		{
			this.maxOutputPortCount = maxOutputPortCount;
			this.outputCountPerBoard = outputCountPerBoard;
		}

		public int MaxOutputPortCount
		{
			get { return maxOutputPortCount; }
		}

		// The outputs of one matrix card (board).
		public int OutputCountPerBoard
		{
			get { return outputCountPerBoard; }
		}
	}

	// The input ports, 1 to Count, and the modules wired to them.
	public class InputPortSet
	{
		private readonly IResourceDescriptor[] modules;

		internal InputPortSet(IResourceDescriptor[] modules)
		{
			this.modules = (IResourceDescriptor[])modules.Clone();
		}

		public int Count
		{
			get { return modules.Length; }
		}

		// Every input port, in a new set.
		public ISwmInputDescriptorSet CurrentDscrs
		{
			get
			{
				SwmInputDescriptorSet set = new SwmInputDescriptorSet();
				for (int i = 1; i <= modules.Length; i++) set.Add(new SwmInputDescriptor(i));
				return set;
			}
		}

		// The port named by text: its number ("1") or the name of the module wired to it ("SMU1").
		// ArgumentException for anything else.
		public SwmInputDescriptor Parse(string text)
		{
			for (int i = 1; i <= modules.Length; i++)
			{
				IResourceDescriptor module = modules[i - 1];
				if (text == i.ToString(CultureInfo.InvariantCulture) || (module != null && text == module.Name))
				{
					return new SwmInputDescriptor(i);
				}
			}
			throw new ArgumentException("Not an input of the matrix: " + (text ?? "(null)"), "text");
		}

		// The configured port the descriptor names; ArgumentException when the matrix has none.
		public SwmInputDescriptor VerifyDescriptor(ISwmInputDescriptor value)
		{
			if (value == null) throw new ArgumentNullException("value");
			return Parse(value.Name);
		}

		// The port at the index (0 for port 1); ArgumentOutOfRangeException past the ports.
		public IInputPort this[int index]
		{
			get
			{
				if (index < 0 || index >= modules.Length) throw new ArgumentOutOfRangeException("index");
				return new InputPort(index + 1, modules[index]);
			}
		}

		// The port the descriptor names; ArgumentException when the matrix has none.
		public IInputPort this[SwmInputDescriptor dscr]
		{
			get { return this[VerifyDescriptor(dscr).PortNumber - 1]; }
		}

		// The inputs that share the port's path to the outputs: none on the stand-in's cards.
		public SwmInputDescriptorSet GetSharedPaths(SwmInputDescriptor dscr)
		{
			VerifyDescriptor(dscr);
			return new SwmInputDescriptorSet();
		}

		// Whether the port is the master (force) or the slave (sense) of a Kelvin pair: the stand-in has no Kelvin pairs.
		public bool IsMaster(SwmInputDescriptor dscr)
		{
			VerifyDescriptor(dscr);
			return false;
		}

		public bool IsSlave(SwmInputDescriptor dscr)
		{
			VerifyDescriptor(dscr);
			return false;
		}

		internal IResourceDescriptor ModuleOf(int portNumber)
		{
			return portNumber >= 1 && portNumber <= modules.Length ? modules[portNumber - 1] : null;
		}
	}

	internal class InputPort : IInputPort
	{
		private readonly int portNumber;
		private readonly IResourceDescriptor module;

		public InputPort(int portNumber, IResourceDescriptor module)
		{
			this.portNumber = portNumber;
			this.module = module;
		}

		public string NameWithAssignedResouce
		{
			get
			{
				string number = portNumber.ToString(CultureInfo.InvariantCulture);
				return module == null ? number : number + " (" + module.Name + ")";
			}
		}
	}

	// The output ports, 1 to Count, on cards of CountPerBoard outputs each.
	public class OutputPortSet
	{
		private readonly int count;
		private readonly int countPerBoard;

		internal OutputPortSet(int count, int countPerBoard)
		{
			this.count = count;
			this.countPerBoard = countPerBoard;
		}

		public int Count
		{
			get { return count; }
		}

		// The matrix cards (boards).
		public int CardCount
		{
			get { return (count + countPerBoard - 1) / countPerBoard; }
		}

		public bool IsValidOutput(int output)
		{
			return output >= 1 && output <= count;
		}
	}

	// An input port, named by its number.
	public class SwmInputDescriptor : Descriptor, ISwmInputDescriptor, ICloneable
	{
		private readonly int portNumber;

		public SwmInputDescriptor(int portNumber)
			: base(portNumber.ToString(CultureInfo.InvariantCulture))
		{
			if (portNumber < 1) throw new ArgumentOutOfRangeException("portNumber");
			this.portNumber = portNumber;
		}

		public int PortNumber
		{
			get { return portNumber; }
		}

		public object Clone()
		{
			return new SwmInputDescriptor(portNumber);
		}
	}

	public class SwmInputDescriptorSet : ISwmInputDescriptorSet
	{
		private readonly List<SwmInputDescriptor> items = new List<SwmInputDescriptor>();

		public int Count
		{
			get { return items.Count; }
		}

		public SwmInputDescriptor this[int index]
		{
			get { return items[index]; }
		}

		internal void Add(SwmInputDescriptor item)
		{
			items.Add(item);
		}
	}

	// The connection sequence the matrix switches its relays in (break before make, make before break); the matrix
	// keeps the rule of the last setup that connected. The rules are fixed options: a clone is the option itself.
	public class SequenceRule : Descriptor, ICloneable
	{
		// Break before make.
		public static readonly SequenceRule BBM = new SequenceRule("BBM");
		// Make before break.
		public static readonly SequenceRule MBBR = new SequenceRule("MBBR");

		private SequenceRule(string name)
			: base(name)
		{
		}

		public static IDescriptorSet Rules
		{
			get
			{
				DescriptorSet set = new DescriptorSet();
				set.Add(BBM);
				set.Add(MBBR);
				return set;
			}
		}

		public object Clone()
		{
			return this;
		}
	}

	// The I/O to the B2200A and the instrument at its end: the relay table, the connection sequence rule, the display
	// and the session that setups are dispatched in.
	public class MatrixIo
	{
		private readonly bool[,] relays;
		private readonly object session = new object();
		private SequenceRule rule = SequenceRule.BBM;
		private bool display = true;

		internal MatrixIo(int inputCount, int outputCount)
		{
			relays = new bool[inputCount, outputCount];
		}

		internal int InputCount
		{
			get { return relays.GetLength(0); }
		}

		internal int OutputCount
		{
			get { return relays.GetLength(1); }
		}

		internal SequenceRule Rule
		{
			get { return rule; }
			set { rule = value ?? SequenceRule.BBM; }
		}

		internal bool Display
		{
			get { return display; }
			set { display = value; }
		}

		// The relay between input and output (both from 1).
		internal bool this[int input, int output]
		{
			get { return relays[input - 1, output - 1]; }
			set { relays[input - 1, output - 1] = value; }
		}

		internal IDisposable OpenSession(int timeout)
		{
			if (!Monitor.TryEnter(session, timeout))
			{
				throw new TimeoutException("The matrix is in another session.");
			}
			return new Session(session);
		}

		internal void AssertSession()
		{
			if (!Monitor.IsEntered(session))
			{
				throw new InvalidOperationException("A matrix setup is dispatched outside a session.");
			}
		}

		private sealed class Session : IDisposable
		{
			private object held;

			public Session(object held)
			{
				this.held = held;
			}

			public void Dispose()
			{
				if (held == null) return;
				Monitor.Exit(held);
				held = null;
			}
		}
	}

	// The base of the matrix's setups: dispatched to the matrix in a session; ports it does not have are refused.
	public abstract class MatrixSetup
	{
		private readonly MatrixIo mcio;
		private readonly List<string> errors = new List<string>();

		protected MatrixSetup(IMatrixSetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			mcio = context.Configuration.Mcio;
		}

		protected MatrixSetup(MatrixIo mcio)
		{
			if (mcio == null) throw new ArgumentNullException("mcio");
			this.mcio = mcio;
		}

		internal MatrixIo Mcio
		{
			get { return mcio; }
		}

		// Programs the matrix. InvalidOperationException outside a session.
		public void Dispatch()
		{
			mcio.AssertSession();
			errors.Clear();
			Execute(errors);
		}

		// The stand-in matrix completes a setup as it is dispatched.
		public void WaitForCompletion()
		{
		}

		// SetupException when the matrix refused some of the last dispatch.
		public void ThrowOnError()
		{
			if (errors.Count > 0) throw new SetupException(string.Join(" ", errors.ToArray()));
		}

		// Carries the setup out on the matrix, or adds why the matrix refuses it to errors.
		internal abstract void Execute(List<string> errors);

		internal bool IsInput(ISwmInputDescriptor input, List<string> errors)
		{
			SwmInputDescriptor port = input as SwmInputDescriptor;
			if (port != null && port.PortNumber <= mcio.InputCount) return true;
			errors.Add(string.Format(CultureInfo.InvariantCulture, "The matrix has no input {0} (1-{1}).",
				input == null ? "(null)" : input.Name, mcio.InputCount));
			return false;
		}

		// 0 stands for no output where zeroAllowed.
		internal bool IsOutput(int output, bool zeroAllowed, List<string> errors)
		{
			if ((output >= 1 && output <= mcio.OutputCount) || (zeroAllowed && output == 0)) return true;
			errors.Add(string.Format(CultureInfo.InvariantCulture, "The matrix has no output {0} (1-{1}).", output, mcio.OutputCount));
			return false;
		}

		internal bool IsRange(int from, int to, List<string> errors)
		{
			if (!IsOutput(from, false, errors) | !IsOutput(to, false, errors)) return false;
			if (from <= to) return true;
			errors.Add(string.Format(CultureInfo.InvariantCulture, "The output range {0} to {1} is empty.", from, to));
			return false;
		}

		internal void OpenOutput(int output)
		{
			for (int input = 1; input <= mcio.InputCount; input++) mcio[input, output] = false;
		}
	}

	// Setups dispatched in the order they are added.
	public class MatrixSetupCollection : MatrixSetup
	{
		private readonly List<MatrixSetup> items = new List<MatrixSetup>();

		public MatrixSetupCollection(IMatrixSetupContext context)
			: base(context)
		{
		}

		public void Add(MatrixSetup setup)
		{
			if (setup == null) throw new ArgumentNullException("setup");
			items.Add(setup);
		}

		internal override void Execute(List<string> errors)
		{
			foreach (MatrixSetup item in items) item.Execute(errors);
		}
	}

	// Connects the input to each of the outputs (0: none), in the connection sequence of the rule.
	public class SwitchSetupSetup : MatrixSetup
	{
		private readonly ISwmInputDescriptor input;
		private readonly int[] outputs;
		private readonly SequenceRule rule;

		public SwitchSetupSetup(IMatrixSetupContext context, ISwmInputDescriptor input, int[] outputs, SequenceRule rule)
			: base(context)
		{
			if (outputs == null) throw new ArgumentNullException("outputs");
			this.input = input;
			this.outputs = (int[])outputs.Clone();
			this.rule = rule;
		}

		internal override void Execute(List<string> errors)
		{
			bool valid = IsInput(input, errors);
			foreach (int output in outputs) valid &= IsOutput(output, true, errors);
			if (!valid) return;
			Mcio.Rule = rule;
			int port = ((SwmInputDescriptor)input).PortNumber;
			foreach (int output in outputs)
			{
				if (output != 0) Mcio[port, output] = true;
			}
		}
	}

	// Connects the input to every output from from to to, in the connection sequence of the rule.
	public class CloseRangeSetup : MatrixSetup
	{
		private readonly ISwmInputDescriptor input;
		private readonly int from;
		private readonly int to;
		private readonly SequenceRule rule;

		public CloseRangeSetup(IMatrixSetupContext context, ISwmInputDescriptor input, int from, int to, SequenceRule rule)
			: base(context)
		{
			this.input = input;
			this.from = from;
			this.to = to;
			this.rule = rule;
		}

		internal override void Execute(List<string> errors)
		{
			if (!IsInput(input, errors) | !IsRange(from, to, errors)) return;
			Mcio.Rule = rule;
			int port = ((SwmInputDescriptor)input).PortNumber;
			for (int output = from; output <= to; output++) Mcio[port, output] = true;
		}
	}

	// Opens every relay.
	public class OpenAllSetup : MatrixSetup
	{
		public OpenAllSetup(IMatrixSetupContext context)
			: base(context)
		{
		}

		internal override void Execute(List<string> errors)
		{
			for (int output = 1; output <= Mcio.OutputCount; output++) OpenOutput(output);
		}
	}

	// Opens every relay of the input.
	public class OpenInputSetup : MatrixSetup
	{
		private readonly ISwmInputDescriptor input;

		public OpenInputSetup(IMatrixSetupContext context, ISwmInputDescriptor input)
			: base(context)
		{
			this.input = input;
		}

		internal override void Execute(List<string> errors)
		{
			if (!IsInput(input, errors)) return;
			int port = ((SwmInputDescriptor)input).PortNumber;
			for (int output = 1; output <= Mcio.OutputCount; output++) Mcio[port, output] = false;
		}
	}

	// Opens every relay of each of the outputs (0: none).
	public class OpenOutputSetup : MatrixSetup
	{
		private readonly int[] outputs;

		public OpenOutputSetup(IMatrixSetupContext context, int[] outputs)
			: base(context)
		{
			if (outputs == null) throw new ArgumentNullException("outputs");
			this.outputs = (int[])outputs.Clone();
		}

		internal override void Execute(List<string> errors)
		{
			bool valid = true;
			foreach (int output in outputs) valid &= IsOutput(output, true, errors);
			if (!valid) return;
			foreach (int output in outputs)
			{
				if (output != 0) OpenOutput(output);
			}
		}
	}

	// Opens every relay of the outputs from from to to.
	public class OpenRangeSetup : MatrixSetup
	{
		private readonly int from;
		private readonly int to;

		public OpenRangeSetup(IMatrixSetupContext context, int from, int to)
			: base(context)
		{
			this.from = from;
			this.to = to;
		}

		internal override void Execute(List<string> errors)
		{
			if (!IsRange(from, to, errors)) return;
			for (int output = from; output <= to; output++) OpenOutput(output);
		}
	}

	// Turns the matrix's front panel display on.
	public class DisplayOnSetup : MatrixSetup
	{
		public DisplayOnSetup(IMatrixSetupContext context)
			: base(context)
		{
		}

		internal override void Execute(List<string> errors)
		{
			Mcio.Display = true;
		}
	}

	// Reads the closed relays, input by input, each input's outputs in order.
	public class QueryStatusSetup : MatrixSetup
	{
		private SwitchPairCollection result = new SwitchPairCollection();

		public QueryStatusSetup(MatrixIo mcio)
			: base(mcio)
		{
		}

		// The closed relays as of the last dispatch.
		public SwitchPairCollection Result
		{
			get { return result; }
		}

		internal override void Execute(List<string> errors)
		{
			SwitchPairCollection closed = new SwitchPairCollection();
			for (int input = 1; input <= Mcio.InputCount; input++)
			{
				for (int output = 1; output <= Mcio.OutputCount; output++)
				{
					if (Mcio[input, output]) closed.Add(new SwitchPair(new SwmInputDescriptor(input), output));
				}
			}
			result = closed;
		}
	}

	// A relay: an input and an output.
	public class SwitchPair
	{
		private readonly SwmInputDescriptor input;
		private readonly int output;

		public SwitchPair(SwmInputDescriptor input, int output)
		{
			if (input == null) throw new ArgumentNullException("input");
			this.input = input;
			this.output = output;
		}

		public SwmInputDescriptor Input
		{
			get { return input; }
		}

		public int Output
		{
			get { return output; }
		}
	}

	public class SwitchPairCollection
	{
		private readonly List<SwitchPair> items = new List<SwitchPair>();

		public int Count
		{
			get { return items.Count; }
		}

		public SwitchPair this[int index]
		{
			get { return items[index]; }
		}

		internal void Add(SwitchPair item)
		{
			items.Add(item);
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
	using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;

	// The host's instruments as configured: the switching matrix that the host's setups are made for.
	public class GlobalContext
	{
		private static readonly GlobalContext context = new GlobalContext(new MatrixSetupContext(new MatrixConfiguration()));
		private readonly IMatrixSetupContext matrix;

		private GlobalContext(IMatrixSetupContext matrix)
		{
			this.matrix = matrix;
		}

		public static GlobalContext Context
		{
			get { return context; }
		}

		public IMatrixSetupContext Matrix
		{
			get { return matrix; }
		}
	}
}
