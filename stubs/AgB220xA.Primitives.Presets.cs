// Stand-in for the B2200A switching matrix's setups that the matrix presets dispatch
// (Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives): closing a list of relays, the front panel display off,
// and the matrix's default condition. Like the other matrix setups they program the stand-in matrix of
// AgB220xA.Primitives.cs, within a session. Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives
{
	// Closes each relay added, leaving the others as they are; a relay the matrix does not have refuses the whole setup.
	public class PrimitiveCloseSetup : MatrixSetup
	{
		private readonly List<SwitchPair> relays = new List<SwitchPair>();

		public PrimitiveCloseSetup(MatrixIo mcio)
			: base(mcio)
		{
		}

		public void Add(SwitchPair relay)
		{
			if (relay == null) throw new ArgumentNullException("relay");
			relays.Add(relay);
		}

		internal override void Execute(List<string> errors)
		{
			bool valid = true;
			foreach (SwitchPair relay in relays) valid &= IsInput(relay.Input, errors) & IsOutput(relay.Output, false, errors);
			if (!valid) return;
			foreach (SwitchPair relay in relays) Mcio[relay.Input.PortNumber, relay.Output] = true;
		}
	}

	// Turns the matrix's front panel display off.
	public class DisplayOffSetup : MatrixSetup
	{
		public DisplayOffSetup(IMatrixSetupContext context)
			: base(context)
		{
		}

		internal override void Execute(List<string> errors)
		{
			Mcio.Display = false;
		}
	}

	// Puts the matrix in its default condition: every relay open, the connection sequence break before make.
	public class DefaultConditionSetup : MatrixSetup
	{
		public DefaultConditionSetup(IMatrixSetupContext context)
			: base(context)
		{
		}

		internal override void Execute(List<string> errors)
		{
			for (int output = 1; output <= Mcio.OutputCount; output++) OpenOutput(output);
			Mcio.Rule = SequenceRule.BBM;
		}
	}
}
