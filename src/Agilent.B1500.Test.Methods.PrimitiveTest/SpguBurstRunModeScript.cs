/*
 * Adds script support to the SPGU burst run-mode setup, so the burst count can be held either as
 * the numeric Count or as script text in countScript. Assigning Count drops any script. Evaluate
 * turns the script into a number through the script context. Pack and Unpack save and restore
 * whichever form is active under a single parameter name, and script text takes precedence when
 * present.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using Agilent.B1500;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.InterOpModels;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Nls;
	using Agilent.B1500.Scripting;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Test.Methods.ServiceInterface;
	using Agilent.B1500.Transport;
	public class SpguBurstRunModeScript : SpguBurstRunModeSetup, ISpguBurstRunModeScript
	{
		/// <summary>
		/// Script text for the burst count; null means the numeric Count is the value in force.
		/// </summary>
		private string
			countScript;
		public SpguBurstRunModeScript()
		: this(new NullSetupContext()) {
			;
		}
		public SpguBurstRunModeScript(ISetupContext context)
		: base(context) {
			countScript = null;
		}
		public SpguBurstRunModeScript(SpguBurstRunModeScript x)
		: base(x) {
			countScript = x.countScript;
		}
		public override IQualifiedDouble  Count 
		{
			get {
				return base.Count;
			}
			// Assigning a number discards the script, so Pack then writes this number instead of
			// stale script text.
			set {
				base.Count = value;
				countScript = null;
			}
		}
		public string CountScript
		{
			get {
				return countScript;
			}
			set {
				countScript = value;
			}
		}
		public override object Clone() {
			return new SpguBurstRunModeScript(this);
		}
		public void Evaluate(IScriptContext context) {
			Throw.ForNull(context);
			EvaluateCountScript(context);
		}
		public void Pack(IParameterPack package) {
			Throw.ForNull(package);
			// When script text is present, such as "n*2", the pack gets that string; otherwise it
			// gets Count.Value, under the same parameter name.
			if (CountScript != null) {
				package.AddParameter("Measurement.Spgu.RunControl.Count", 0, CountScript);
			}
			else {
				package.AddParameter("Measurement.Spgu.RunControl.Count", 0, Count.Value);
			}
		}
		public void Unpack(IParameterPack package) {
			Throw.ForNull(package);
			Parameter
				parameter = package.Parameters["Measurement.Spgu.RunControl.Count"];
			if (parameter != null) {
				{
					string
						s = null;
					parameter.GetValue(ref  s);
					// A string value means the count was saved as script text, so the unpack ends
					// here and the numeric count is left as it is.
					if (s != null) {
						CountScript = s;
						return;
					}
				}
				{
					// d starts at the current count, so it holds a defined value before GetValue
					// is called.
					double
						d = Count.Value;
					parameter.GetValue(ref  d);
					try {
						base.SetCount(new FullScaleQualifiedDouble(d));
					}
					catch (Agilent.B1500.Instrumentation.Models.Spa.Primitives.
					       ServiceInterface.SetupException
					) {
						// A number that SetCount rejects with SetupException is kept as its text
						// in CountScript instead of being lost.
						CountScript = d.ToString();
					}
				}
			}
		}
		private void EvaluateCountScript(IScriptContext context) {
			// Without a script there is nothing to evaluate, and the current numeric count stays.
			if (countScript == null) {
				return;
			}
			try {
				// Goes through base.SetCount rather than the overridden Count setter, which would
				// clear countScript.
				base.SetCount(context.EvaluateAsNumeric(countScript));
			}
			catch (Agilent.B1500.Test.Methods.ServiceInterface.NonNumericScriptException
			) {
				throw;
			}
		}
	}
}
