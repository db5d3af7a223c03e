/*
 * Script-capable form of the SPGU continuous run-mode setup, which has no scriptable value of its
 * own. Evaluate, Pack and Unpack only reject a null argument. Clone builds the copy through the
 * protected copy constructor.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using Agilent.B1500;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Nls;
	using Agilent.B1500.Scripting;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Transport;
	public class SpguContinuousRunModeScript : SpguContinuousRunModeSetup, ISpguContinuousRunModeScript
	{
		public SpguContinuousRunModeScript()
		: this(new NullSetupContext()) {
			;
		}
		public SpguContinuousRunModeScript(ISetupContext context)
		: base(context) {
			;
		}
		protected SpguContinuousRunModeScript(SpguContinuousRunModeScript x)
		: base(x) {
			;
		}
		public override object Clone() {
			return new SpguContinuousRunModeScript(this);
		}
		public void Evaluate(IScriptContext context) {
			Throw.ForNull(context);
			;
		}
		/// <summary>
		/// Nothing is written to the pack, so Unpack has nothing of its own to read back.
		/// </summary>
		public void Pack(IParameterPack package) {
			Throw.ForNull(package);
			;
		}
		public void Unpack(IParameterPack package) {
			Throw.ForNull(package);
			;
		}
	}
}
