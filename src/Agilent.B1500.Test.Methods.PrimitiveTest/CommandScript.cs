/*
 * Holds a command setup whose arguments are script strings that Evaluate turns into typed
 * instruction parameters. Each argument is first tried as a resource: SMU, CMU or SPGU descriptor
 * text, or a script that yields a resource descriptor, mapped in the setup context to a channel
 * number. Otherwise the argument is evaluated as a number or text, according to the type the
 * instruction's parameter list expects next. Pack joins the arguments with tabs into one
 * parameter, next to the mnemonic and the enabled flag, and Unpack splits them back.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("CommandScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class CommandScript : CommandSetup, ICommandScript
	{
		/// <summary>
		/// A shared empty array lets argumentsScript stand for "no arguments" without ever being
		/// null.
		/// </summary>
		private static readonly string[] EmptyArgs = new string[0];

		private string[] argumentsScript;

		public CommandScript () : this (new NullSetupContext ())
		{}

		public CommandScript (ISetupContext context)
			: base (context)
		{
			this.argumentsScript = EmptyArgs;
		}

		protected CommandScript (CommandScript x) : base (x)
		{
			// The array is cloned so that a copy and its source never share element slots.
			this.argumentsScript = (string[]) x.argumentsScript.Clone ();
		}

		public string[] ArgumentsScript
		{
			get { return this.argumentsScript; }
			// Null becomes the empty array; an array with a null element throws
			// ArgumentNullException and leaves the current arguments unchanged.
			set { this.argumentsScript = value == null ? EmptyArgs : VerifyNotNull (value); }
		}

		public void Evaluate (IScriptContext context)
		{
			Throw.ForNull (context);

			// A disabled command skips verification and leaves the instruction's parameter list as
			// it was.
			if (false == this.Enabled)
			{
				return;
			}

			this.Verify ();
			this.EvaluateArgumentsScript (context);
		}

		public void Pack (IParameterPack package, int index)
		{
			Throw.ForNull (package);

			package.AddParameter ("Measurement.Procedure.Mnemonic", index, this.Mnemonic.ToString ());
			package.AddParameter ("Measurement.Procedure.Arguments", index, PackArguments (this.ArgumentsScript));
			package.AddParameter ("Measurement.Procedure.Enabled", index, Enabled);
		}

	    public void Unpack (IParameterPack package, int index)
	    {
	        Throw.ForNull (package);

	        var mnemonicParameter = package.Parameters["Measurement.Procedure.Mnemonic", index];
	        if (null != mnemonicParameter)
	        {
	            string mnemonicString = null;
	            mnemonicParameter.GetValue (ref mnemonicString);
	            // An unknown mnemonic leaves the current mnemonic in place.
	            var mnemonic = VersatileCommandSet.FindInSet (mnemonicString);
	            if (null != mnemonic)
	            {
	                base.Mnemonic = mnemonic;
	            }
	        }

	        var argsParameter = package.Parameters["Measurement.Procedure.Arguments", index];
	        if (null != argsParameter)
	        {
	            string args = null;
	            argsParameter.GetValue (ref args);
	            ArgumentsScript = UnpackArguments (args);
	        }

	        var enabledParameter = package.Parameters["Measurement.Procedure.Enabled", index];
	        if (null != enabledParameter)
	        {
				// Seeded with true before the read, then applied through the Enabled property.
				var enabled = true;
				enabledParameter.GetValue (ref enabled);
				Enabled = enabled;
	        }
	    }

	    public override object Clone ()
		{
			return new CommandScript (this);
		}

		private string PackArguments (string[] args)
		{
			if (0 == args.Length)
			{
				return string.Empty;
			}

			// For example, ["1", "2.5"] packs as "1\t2.5"; an argument containing a tab would come
			// back as two arguments.
			return string.Join ("\t", args);
		}

		private string[] UnpackArguments (string args)
		{
			if (null == args)
			{
				return EmptyArgs;
			}

			var split = args.Split ('\t');
			// Splitting an empty string yields one empty element, so empty packed text maps back
			// to no arguments, matching PackArguments.
			if (1 == split.Length && string.Empty == split[0])
			{
				return EmptyArgs;
			}

			return split;
		}

		private void EvaluateArgumentsScript (IScriptContext context)
		{
			var args = this.Instruction.Parameters;
			// The parameter list is rebuilt from scratch on every evaluation and sealed once all
			// arguments have been added.
			args.Clear ();

			for (int i = 0; i < this.argumentsScript.Length; i++)
			{
				var arg = this.argumentsScript[i];
				// A blank or whitespace-only argument is wrapped in double quotes before
				// evaluation, so " " becomes "\" \"".
				if (0 == arg.Trim ().Length)
				{
					arg = '"' + arg + '"';
				}

				// NextType is the type the instruction expects at this position, so the arguments
				// must be added in order.
				var entryParam = args.NextType;
				var resourceIndex = this.EvaluateAsResource (context, arg);
				// A positive channel number replaces the argument and is added in the expected
				// form; for example, channel 3 in a Real slot is added as 3.0.
				if (resourceIndex > 0)
				{
					switch (entryParam)
					{
					case ParameterList.ParameterType.Command:
						args.Add (resourceIndex.ToString ());
						break;
					case ParameterList.ParameterType.Descriptor:
						args.Add (resourceIndex.ToString ());
						break;
					case ParameterList.ParameterType.Integer:
						args.Add (resourceIndex);
						break;
					case ParameterList.ParameterType.Real:
						args.Add ((double) resourceIndex);
						break;
					default:
						throw new InvalidOperationException ();
					}

					continue;
				}
					
				switch (entryParam)
				{
				// A Command slot tries a numeric result first, formatted through QualifiedDouble,
				// then text, and finally the string form of the general script value.
				case ParameterList.ParameterType.Command:
					try
					{
						args.Add (new QualifiedDouble (context.EvaluateAsNumeric (arg)).ToString ());
					}
					catch (NonNumericScriptException)
					{
						try
						{
							args.Add (context.EvaluateAsString (arg));
						}
						catch (NonStringScriptException)
						{
							args.Add (context.EvaluateAsScriptDataType (arg).ToString ());
						}
					}
					break;
				case ParameterList.ParameterType.Descriptor:
					args.Add (context.EvaluateAsString (arg));
					break;
				case ParameterList.ParameterType.Integer:
					// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
					// becomes 2 and 3.5 becomes 4.
					args.Add (Convert.ToInt32 (context.EvaluateAsNumeric (arg).Value));
					break;
				case ParameterList.ParameterType.Real:
					args.Add (context.EvaluateAsNumeric (arg).Value);
					break;
				default:
					throw new InvalidOperationException ();
				}
			}

			args.Seal ();
		}

		/// <summary>
		/// Literal descriptor text is tried before script evaluation; -1 means the argument is not
		/// a mapped resource.
		/// </summary>
		private int EvaluateAsResource (IScriptContext context, string expression)
		{
			var channelNumber = this.EvaluateAsResourceDescriptorString (expression);
			if (channelNumber > 0)
			{
				return channelNumber;
			}

			channelNumber = this.EvaluateAsResourceDescriptor (context, expression);
			if (channelNumber > 0)
			{
				return channelNumber;
			}

			return -1;
		}

		/// <summary>
		/// A Parse that throws ArgumentException is skipped, and the next descriptor type is tried
		/// only while no channel has been found.
		/// </summary>
		private int EvaluateAsResourceDescriptorString (string expression)
		{
			var channelNumber = -1;

			try
			{
				channelNumber = this.GetChannelNumber (SmuDescriptor.Parse (expression));
			}
			catch (ArgumentException)
			{}

			if (channelNumber < 0)
			{
				try
				{
					channelNumber = this.GetChannelNumber (CmuDescriptor.Parse (expression));
				}
				catch (ArgumentException)
				{}
			}

			if (channelNumber < 0)
			{
				try
				{
					channelNumber = this.GetChannelNumber (SpguDescriptor.Parse (expression));
				}
				catch (ArgumentException)
				{}
			}

			return channelNumber;
		}

		private int EvaluateAsResourceDescriptor (IScriptContext context, string expression)
		{
			var channelNumber = -1;

			try
			{
				// A script that yields no ResourceDescriptor, or that raises NlsException, gives
				// -1.
				var resDscr = context.EvaluateAsDescriptor (expression) as ResourceDescriptor;
				if (null != resDscr)
				{
					channelNumber = this.GetChannelNumber (resDscr);
				}
			}
			catch (Nls.NlsException)
			{}

			return channelNumber;
		}
	
		private int GetChannelNumber (ResourceDescriptor resDscr)
		{
			var channelNumber = -1;

			try
			{
				var channelScr = base.MapInCtxt (resDscr);
			
				// Only mapped SMU, CMU or SPGU channels yield a number; if MapInCtxt throws
				// ArgumentOutOfRangeException, the result stays -1.
				if (channelScr is Smu || channelScr is Cmu || channelScr is Spgu)
				{
					channelNumber = channelScr.Channel.Number;
				}
			}
			catch (ArgumentOutOfRangeException)
			{}

			return channelNumber;
		}

		private static string[] VerifyNotNull (string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (null == args[i])
				{
					throw new ArgumentNullException ();
				}
			}

			return args;
		}
	}
}
