/*
 * Keeps the two relay channel states of a selector either as fixed descriptors or as script text,
 * and a set script always overrides the stored descriptor. Assigning a descriptor through Channel1
 * or Channel3 discards that channel's script. Evaluate writes the resolved result to the base
 * property instead, so the script survives for the next evaluation. Pack sends either the script
 * or the descriptor name and skips channels at the default state. Unpack turns a received name
 * back into a descriptor when it belongs to the relay state set and keeps any other text as a
 * script.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Script-enabled implementation of <see cref="ISelectorSemiconductorRelaySetup"/>.
	/// </summary>
	[XmlRoot("SelectorSemiconductorRelayScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SelectorSemiconductorRelayScript : 
		SelectorSemiconductorRelaySetup, 
		ISelectorSemiconductorRelayScript
	{

		/// <summary>
		/// Script text for channel 1; while it is null, the descriptor held by the base class is
		/// used as is.
		/// </summary>
		string ch1Script;
		string ch3Script;

		/// <summary>
		/// Creates an instance.
		/// </summary>
		public SelectorSemiconductorRelayScript() : base(new NullSetupContext())
		{
			// XmlSerializer needs this public parameterless constructor; it starts with no
			// scripts, so both channels use the states the base class sets up.
			this.ch1Script = null;
			this.ch3Script = null;
		}

		/// <summary>
		/// With deep-copy construction support.
		/// </summary>
		/// <param name="x">Source object.</param>
		public SelectorSemiconductorRelayScript(SelectorSemiconductorRelayScript x) : base(x)
		{
			// Strings are immutable, so sharing the script references keeps the copy independent
			// of the source.
			this.ch1Script = x.ch1Script;
			this.ch3Script = x.ch3Script;
		}

		#region ISelectorSemiconductorRelaySetup implementation

		/// <summary>
		/// Gets and sets CH 1 state.
		/// </summary>
		[XmlIgnore()]
		public override IDescriptor Channel1
		{
			get { return base.Channel1; }
			// A fixed state replaces any script; if the script were not cleared, it would still
			// win at Pack and Evaluate.
			set { base.Channel1 = value; this.ch1Script = null; }
		}

		/// <summary>
		/// Gets and sets CH 1 state script.
		/// Always take precedence over inherited <see cref="Channel1"/>.
		/// </summary>
		public string Channel1Script
		{
			get { return this.ch1Script; }
			set { this.ch1Script = value; }
		}
		
		/// <summary>
		/// Gets and sets CH 3 state.
		/// </summary>
		[XmlIgnore()]
		public override IDescriptor Channel3
		{
			get { return base.Channel3; }
			set { base.Channel3 = value; this.ch3Script = null; }
		}

		/// <summary>
		/// Gets and sets CH 3 state script.
		/// Always takes precedence over inherited <see cref="Channel3"/>.
		/// </summary>
		public string Channel3Script
		{
			get { return this.ch3Script; }
			set { this.ch3Script = value; }
		}
		#endregion

		#region IClonable implementation

		public override object Clone()
		{
			return new SelectorSemiconductorRelayScript(this);
		}

		#endregion

		#region ISemiconductorRelayScript implementation

		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			// A disabled selector is left untouched, so its scripts are not run and cannot raise
			// errors.
			if (this.Enabled)
			{
				EvaluateChannel1Script(context);
				EvaluateChannel3Script(context);
			}
		}

		#endregion

		#region IPackablePrimitive implementation

		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			// A script is sent as is, even when its text is also a state name; Unpack later turns
			// such text into a descriptor.
			if (this.Channel1Script != null)
			{
				package.AddParameter("Measurement.Ag16440ASelector.SemiconductorRelay.Channel1", 0, this.Channel1Script);
			}
			// Do not send if value is default for optimization.
			else if (!this.Channel1.Equals(SemiconductorRelayState.Default))
			{
				package.AddParameter("Measurement.Ag16440ASelector.SemiconductorRelay.Channel1", 0, this.Channel1.ToString());
			}
			// Same order as channel 1: the script first, then a non-default state, and otherwise
			// nothing is added.
			if (this.Channel3Script != null)
			{
				package.AddParameter("Measurement.Ag16440ASelector.SemiconductorRelay.Channel3", 0, this.Channel3Script);
			}
			else if (!this.Channel3.Equals(SemiconductorRelayState.Default))
			{
				package.AddParameter("Measurement.Ag16440ASelector.SemiconductorRelay.Channel3", 0, this.Channel3.ToString());
			}
		}

		/// <summary>
		/// Unpacks the state of this setup from the specified parameter pack.
		/// </summary>
		/// <param name="package">Instance of a parameter pack.</param>
		/// <exception cref="ArgumentNullException"><list type="bullet">
		/// <item><paramref name="package"/> is a null reference.</item>
		/// </list></exception>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			Parameter parameterCh1 = package.Parameters["Measurement.Ag16440ASelector.SemiconductorRelay.Channel1"];
			// A missing parameter leaves the channel as it is, so a default state that Pack
			// omitted is only restored if this object already holds it.
			if (parameterCh1 != null)
			{
				string channel1Script = null;
				parameterCh1.GetValue(ref channel1Script);
				// Text naming a member of the state set becomes that descriptor and clears the
				// script through the Channel1 setter; text that FindInSet does not match is kept
				// as the script.
				IDescriptor channel1 = SemiconductorRelayState.FindInSet(channel1Script);
				if (channel1 != null)
				{
					this.Channel1 = channel1;
				}
				else
				{
					this.Channel1Script = channel1Script;
				}
			}
			Parameter parameterCh3 = package.Parameters["Measurement.Ag16440ASelector.SemiconductorRelay.Channel3"];
			if (parameterCh3 != null)
			{
				string channel3Script = null;
				parameterCh3.GetValue(ref channel3Script);
				IDescriptor channel3 = SemiconductorRelayState.FindInSet(channel3Script);
				if (channel3 != null)
				{
					this.Channel3 = channel3;
				}
				else
				{
					this.Channel3Script = channel3Script;
				}
			}
		}

		#endregion

		#region Implementation / backing methods / Evaluate()

		void EvaluateChannel1Script(IScriptContext context)
		{
			if (this.ch1Script != null)
			{
				try
				{
					// Writing to base.Channel1 skips this class's setter, which would otherwise
					// null ch1Script and make the script run only once.
					base.Channel1 = 
						DescriptorResolver.Resolve(context.EvaluateAsString(this.ch1Script), SemiconductorRelayState.Set);
				}
				catch (NonStringScriptException)
				{
					// Rethrown unchanged; only an unresolved descriptor is wrapped in the selector
					// exception below.
					throw;
				}
				catch (UnresolvedDescriptorException e)
				{
					// A result outside the relay state set is reported with the channel label, the
					// offending value and the allowed set.
					throw new SelectorSemiconductorRelayOutOfOptionsException(
						"CH 1", e.Value, SemiconductorRelayState.Set);
				}
			}
		}

		void EvaluateChannel3Script(IScriptContext context)
		{
			if (this.ch3Script != null)
			{
				try
				{
					// As for channel 1, the base setter keeps the script for later evaluations.
					base.Channel3 = 
						DescriptorResolver.Resolve(context.EvaluateAsString(this.ch3Script), SemiconductorRelayState.Set);
				}
				catch (NonStringScriptException)
				{
					throw;
				}
				catch (UnresolvedDescriptorException e)
				{
					// Same wrapping as channel 1, labelled with the channel 3 name.
					throw new SelectorSemiconductorRelayOutOfOptionsException(
						"CH 3", e.Value, SemiconductorRelayState.Set);
				}
			}
		}
		#endregion
	}
}
