/*
 * Extends the instrument's I/V sweep timing setup so that hold and delay times can each be given
 * as a number or as a script string that is evaluated later. A non-null script takes priority:
 * Pack writes the script instead of the number, and Evaluate replaces the number with the script's
 * numeric result through the base setters, so the script is kept. Assigning a number through the
 * public HoldTime or DelayTime setters clears the matching script. Unpack reads each key as a
 * string first and falls back to a number, and leaves the time unchanged when its key is absent.
 */
using System.Xml.Serialization;
using Ithildir = Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// IV sweep test is designed to handle scripted values for holdTime and delayTime
	/// </summary>
	/// 
    [XmlRoot(
        Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"
        )]
	public class IvSweepTimingScript :
		Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.IvSweepTimingSetup,
		ServiceInterface.IIvSweepTimingScript,
		IScript,
		IPackable
	{
		/// <summary>
		/// Null means the numeric time is used as is; otherwise the script takes priority until a
		/// number is assigned.
		/// </summary>
		private string		holdTimeScript;
		private string		delayTimeScript;


		public IvSweepTimingScript(): base(new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.NullSetupContext()) {

			holdTimeScript = null;
			delayTimeScript = null;
		}


		/// <summary>
		/// Copies the script strings along with the base state, so a clone packs and evaluates the
		/// same way as the original.
		/// </summary>
		protected IvSweepTimingScript(IvSweepTimingScript x): base(x) {

			holdTimeScript = x.holdTimeScript;
			delayTimeScript = x.delayTimeScript;
		}


        #region IIvSweepTimingScript implementation
		[XmlIgnore()]
		public override Agilent.B1500.DataModels.IQualifiedDouble HoldTime {
			
			get { 
				
				return base.HoldTime;
			}
			
			// Clearing the script here lets a directly set number win; code that must keep the
			// script calls base.HoldTime instead.
			set {
				base.HoldTime = value;
				holdTimeScript = null;
			}
		}

		public string HoldTimeScript {

			get {

				return holdTimeScript;
			}
			
			set {
				holdTimeScript = value;
			}
		}

		[XmlIgnore()]
		public override Agilent.B1500.DataModels.IQualifiedDouble DelayTime {

			get {

				return base.DelayTime;
			}

			set {
				base.DelayTime = value;
				delayTimeScript = null;
			}
		}

		public string DelayTimeScript {

			get {

				return delayTimeScript;
			}

			set {
				delayTimeScript = value;
			}
		}

		#endregion


		public override object Clone() {

			return new IvSweepTimingScript(this);
		}


		public void Evaluate(IScriptContext context) {

			Throw.ForNull(context);

			// Hold is evaluated before delay, so an exception from the hold script leaves the
			// delay time unevaluated.
			EvaluateHoldTimeScript(context);
			EvaluateDelayTimeScript(context);
		}


		public void Pack(Agilent.B1500.Transport.IParameterPack package) {

			Throw.ForNull(package);

			if(HoldTimeScript != null) {

				package.AddParameter(IvSweepTestSetupTransportTraits.Measurement.Timing.Hold, 0, HoldTimeScript);
			}
			else {

				package.AddParameter(IvSweepTestSetupTransportTraits.Measurement.Timing.Hold, 0, HoldTime.Value);
			}

			if(DelayTimeScript != null) {

				package.AddParameter(IvSweepTestSetupTransportTraits.Measurement.Timing.Delay, 0, DelayTimeScript);
			}
			else {

				package.AddParameter(IvSweepTestSetupTransportTraits.Measurement.Timing.Delay, 0, DelayTime.Value);
			}
		}
		
		
		public void Unpack(Agilent.B1500.Transport.IParameterPack package) {

			Throw.ForNull(package);

			Agilent.B1500.Transport.Parameter p = package.Parameters[IvSweepTestSetupTransportTraits.Measurement.Timing.Hold];

			if(p != null) {

				string s = null;

				p.GetValue(ref s);

				if(s != null) {

					HoldTimeScript = s;
				}
				else {

					// v starts from the current hold time and is passed by ref, so GetValue's
					// result replaces it; assigning it through the HoldTime setter also clears any
					// script.
					double v = HoldTime.Value;

					p.GetValue(ref v);

					HoldTime = new Agilent.B1500.DataModels.FullScaleQualifiedDouble(v);
				}
			}

			p = package.Parameters[IvSweepTestSetupTransportTraits.Measurement.Timing.Delay];

			if(p != null) {

				string s = null;

				p.GetValue(ref s);

				if(s != null) {

					DelayTimeScript = s;
				}
				else {

					double v = DelayTime.Value;

					p.GetValue(ref v);

					DelayTime = new Agilent.B1500.DataModels.FullScaleQualifiedDouble(v);
				}
			}
		}

		private void EvaluateHoldTimeScript(IScriptContext context) {

			if(holdTimeScript == null) return;

			try {

				// The base setter is used so that the override does not null holdTimeScript, which
				// keeps the script for the next Evaluate or Pack.
				base.HoldTime = context.EvaluateAsNumeric(holdTimeScript);
			}
			catch(Agilent.B1500.Test.Methods.ServiceInterface.NonNumericScriptException) {
				/*
				 * Make no attempt to do anything intelligent here. Simply
				 * amend this primitive method to support string data types.
				 */
				throw;
			}
		}

		private void EvaluateDelayTimeScript(IScriptContext context) {

			if(delayTimeScript == null) return;

			try {

				base.DelayTime = context.EvaluateAsNumeric(delayTimeScript);
			}
			catch(Agilent.B1500.Test.Methods.ServiceInterface.NonNumericScriptException) {
				/*
				 * Make no attempt to do anything intelligent here. Simply
				 * amend this primitive method to support string data types.
				 */
				throw;
			}
		}
	}		// class IvSweepTimingScript
}
