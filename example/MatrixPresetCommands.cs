// The host example's matrix preset commands, as the host's matrix dialog does them: closes relays on the dialog's
// preset, names it and stores it in the module store; lists the stored presets; recalls one and applies it to the
// matrix; copies one under another name; turns one into a Switching Matrix Control setup and runs it.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Example
{
	public static partial class Program
	{
		// preset store <name> <input>:<output> ... | list | apply <name> | copy <name> <new name> | run <name>;
		// false when the arguments are none of these.
		public static bool RunPreset(string[] args, TextWriter output)
		{
			string command = args.Length > 1 ? args[1] : "";
			switch (command)
			{
				case "store":
					if (args.Length < 3) return false;
					string[] relays = new string[args.Length - 3];
					Array.Copy(args, 3, relays, 0, relays.Length);
					output.WriteLine("stored \"{0}\": {1}", args[2], PresetRelays(StorePreset(args[2], relays)));
					return true;
				case "list":
					if (args.Length != 2) return false;
					ListPresets(output);
					return true;
				case "apply":
					if (args.Length != 3) return false;
					ApplyPreset(args[2]);
					output.WriteLine("applied \"{0}\": closed relays: {1}", args[2], ReadClosedRelays(GlobalContext.Context.Matrix));
					return true;
				case "copy":
					if (args.Length != 4) return false;
					CopyPreset(args[2], args[3]);
					output.WriteLine("copied \"{0}\" to \"{1}\"", args[2], args[3]);
					return true;
				case "run":
					if (args.Length != 3) return false;
					MatrixTestSetup setup = RecallPreset(args[2]).CreateMatrixTestSetup();
					Execute(setup, output, new ScriptContext());
					output.WriteLine("ran \"{0}\" ({1} instructions): closed relays: {2}", setup.Profile.Name, setup.Sequence.Count,
						ReadClosedRelays(GlobalContext.Context.Matrix));
					return true;
			}
			return false;
		}

		// Clicks each relay (input:output) on the dialog's preset, as the dialog's matrix grid does (a click closes an open
		// relay and opens a closed one; closing an output takes it from the input that had it), names the preset and
		// stores it in the effective preset list, replacing a preset of the same name.
		public static MatrixPreset StorePreset(string name, string[] relays)
		{
			using (MatrixManipulation manipulation = new MatrixManipulation())
			{
				MatrixPreset preset = manipulation.Fixture.Preset;
				foreach (string relay in relays)
				{
					int input, output;
					ParseRelay(relay, out input, out output);
					if (input < 1 || input > preset.Inputs.Count || output < 1 || output > preset.Inputs.OutputCount)
					{
						throw new ArgumentException("The matrix has no relay " + relay);
					}
					preset.Inputs.SwitchOutput(preset.Inputs[input - 1], output);
				}
				((IMatrixPresetProfile)preset.Profile).Name = name;
				manipulation.AssertProfileValidity();
				manipulation.StoreAsPreset();
				return preset;
			}
		}

		public static void ListPresets(TextWriter output)
		{
			foreach (MatrixPresetSequenceItem item in MatrixPresetManager.Presets.EffectiveList.Sequence.ToArray())
			{
				output.WriteLine("{0}\t{1}", item.Profile.Name, PresetRelays(item.RecallSetup()));
			}
		}

		// Recalls the stored preset onto the dialog's fixture and applies its switch setup to the matrix.
		public static void ApplyPreset(string name)
		{
			using (MatrixManipulation manipulation = new MatrixManipulation())
			{
				manipulation.Recall(FindPreset(name));
				manipulation.Fixture.ApplySwitchSetup();
			}
		}

		public static void CopyPreset(string name, string copy)
		{
			MatrixPresetList list = MatrixPresetManager.Presets.EffectiveList;
			list.CopyPreset(FindPreset(name).Profile, copy);
		}

		public static MatrixPreset RecallPreset(string name)
		{
			return FindPreset(name).RecallSetup();
		}

		// The preset's closed relays as {(input,output), ...}.
		public static string PresetRelays(MatrixPreset preset)
		{
			StringBuilder text = new StringBuilder("{");
			for (int i = 0; i < preset.Inputs.Count; i++)
			{
				foreach (int output in preset.Inputs[i].Outputs)
				{
					text.Append(text.Length == 1 ? "" : ", ").AppendFormat(CultureInfo.InvariantCulture, "({0},{1})", preset.Inputs[i].PortNumber, output);
				}
			}
			return text.Append('}').ToString();
		}

		private static MatrixPresetSequenceItem FindPreset(string name)
		{
			MatrixPresetSequence sequence = MatrixPresetManager.Presets.EffectiveList.Sequence;
			int index = sequence.IndexOf(name);
			if (index < 0)
			{
				throw new ArgumentException("No preset named \"" + name + "\" is stored");
			}
			return sequence[index];
		}

		private static void ParseRelay(string text, out int input, out int output)
		{
			string[] ports = text.Split(':');
			if (ports.Length != 2 || !int.TryParse(ports[0], NumberStyles.None, CultureInfo.InvariantCulture, out input)
				|| !int.TryParse(ports[1], NumberStyles.None, CultureInfo.InvariantCulture, out output))
			{
				throw new ArgumentException("Not a relay (input:output): " + text);
			}
		}
	}
}
