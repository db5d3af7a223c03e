/*
 * Wraps an SMU sweep-range setup that holds one current-sweep and one voltage-sweep script child,
 * and adds script evaluation and per-step parameter packing. The base keeps the active child in
 * Sweep. Evaluate runs that child's script if it has one. Pack and Unpack pass the package and
 * step index to whichever child Sweep is by reference. Unlike the pulse script, none of these
 * check an enabled flag. The inherited *IO properties are hidden and return null, so XML
 * serialization goes through the Scriptable*IO ones.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

using ArgumentException = System.ArgumentException;
using Attribute = System.Attribute;
using ArrayList = System.Collections.ArrayList;
using EventHandler = System.EventHandler;
using ApplicationException = System.ApplicationException;
using IComparable = System.IComparable;
using Type = System.Type;
using InvalidOperationException = System.InvalidOperationException;
using XmlRoot = System.Xml.Serialization.XmlRootAttribute;
using XmlInclude = System.Xml.Serialization.XmlIncludeAttribute;
using XmlIgnore = System.Xml.Serialization.XmlIgnoreAttribute;

using SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;

using IParameterPack = Agilent.B1500.Transport.IParameterPack;

using ISmuISweepRangeScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuISweepRangeScript;
using ISmuVSweepRangeScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuVSweepRangeScript;
using ISmuIvSweepRangeScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuIvSweepRangeScript;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	[XmlRoot ("SmuIvSweepRangeScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]

	public class SmuIvSweepRangeScript : SmuIvSweepRangeSetup, ISmuIvSweepRangeScript, IScript, IPackableItem {
		// SmuIvSweepRangeScript
		// NullSetupContext, VirtualSmu, SmuISweepRangeScript, SmuVSweepRangeScript
		public SmuIvSweepRangeScript (): base (new NullSetupContext (), SmuDescriptor.CreateVirtual (), new SmuISweepRangeScript (), new SmuVSweepRangeScript ()) {
			}

		// ISetupContext, SmuDescriptor
		public SmuIvSweepRangeScript (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext context, SmuDescriptor smuDscr): base (context, smuDscr, new SmuISweepRangeScript (), new SmuVSweepRangeScript ()) {
			}

		// SmuIvSweepRangeScript --> SmuIvSweepRangeScript
		protected SmuIvSweepRangeScript (SmuIvSweepRangeScript x): base (x) {
			}

		#region ISmuIvSweepRangeScript Members
		[XmlIgnore]  ISmuISweepRangeScript ISmuIvSweepRangeScript.ISweep {
			// Returns the typed ISweep below, whose cast relies on both public constructors
			// supplying a SmuISweepRangeScript.
			get { return ISweep; }
			}

		[XmlIgnore]  ISmuVSweepRangeScript ISmuIvSweepRangeScript.VSweep {
			get { return VSweep; }
			}
		#endregion

		#region ISmuIvSweepRangeSetup Members
		[XmlIgnore]  public new SmuISweepRangeScript  ISweep {
			// Throws InvalidCastException if the base holds anything other than a
			// SmuISweepRangeScript.
			get	{ return (SmuISweepRangeScript) base.ISweep; }
			}

		/// <summary>
		/// Returns null and ignores writes, so code reading ISweepIO through the setup type sees
		/// null; the actual base value is read and written through ScriptableISweepIO.
		/// </summary>
		[XmlIgnore]  public override SmuISweepRangeSetup ISweepIO {
			get { return null; }
			set { }
			}

		public virtual SmuISweepRangeScript ScriptableISweepIO {
			get { return (SmuISweepRangeScript) base.ISweepIO; }
			set { base.ISweepIO = value; }
			}

		[XmlIgnore]  public new SmuVSweepRangeScript VSweep {
			get { return (SmuVSweepRangeScript) base.VSweep; }
			}

		[XmlIgnore]  public override SmuVSweepRangeSetup VSweepIO {
			get { return null; }
			set { }
			}

		public virtual SmuVSweepRangeScript ScriptableVSweepIO {
			get { return (SmuVSweepRangeScript) base.VSweepIO; }
			set { base.VSweepIO = value; }
			}
		#endregion

		#region IScript Members
		// SmuIvSweepRangeScript
		public override object Clone () {
			return new SmuIvSweepRangeScript (this);
			}

		// IScriptContext
		public void Evaluate (IScriptContext context) {
			Throw.ForNull (context);
			// ------------------------
			EvaluateSweep (context);
			}
		#endregion

		#region IPackableItem Members
		// IParameterPack, stepIndex
		public void Pack (IParameterPack package, int index) {
			// Comparing through object checks identity and ignores any overloaded ==; if Sweep is
			// neither child, the call does nothing, and index picks the step entry in the package.
			if  ((object) Sweep == (object) ISweep) {
				ISweep.Pack (package, index);
				return;
				}
			if  ((object) Sweep == (object) VSweep) {
				VSweep.Pack (package, index);
				return;
				}
			}

		// IParameterPack, stepIndex
		public void Unpack (IParameterPack package, int index) {
			// Unpacks only into the active child, so the inactive sweep keeps its values for that
			// step.
			if  ((object) Sweep == (object) ISweep) {
				ISweep.Unpack (package, index);
				return;
				}
			if  ((object) Sweep == (object) VSweep) {
				VSweep.Unpack (package, index);
				return;
				}
			}
		#endregion

		#region Implementation
		// IScriptContext
		private void EvaluateSweep (IScriptContext context) {
			// A Sweep without IScript is skipped, leaving the setup unchanged.
			IScript script = Sweep as IScript;
			if  (script != null)  script.Evaluate (context);
			}
		#endregion
		}
	}
