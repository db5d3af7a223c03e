/*
 * Wraps an SMU pulse setup that holds one current-pulse and one voltage-pulse script child, and
 * adds script evaluation and parameter packing. The base keeps the active child in Pulse.
 * Evaluate, Pack and Unpack do nothing while Pulse is disabled. Otherwise Evaluate runs Pulse's
 * own script, and Pack and Unpack hand the package to whichever child Pulse is by reference. XML
 * serialization reaches the children through the Scriptable*IO properties, because the inherited
 * *IO properties are hidden and return null here.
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
using Parameter = Agilent.B1500.Transport.Parameter;

using ISmuIPulseScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuIPulseScript;
using ISmuVPulseScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuVPulseScript;
using ISmuIvPulseScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuIvPulseScript;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	[XmlRoot ("SmuIvPulseScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]

	public class SmuIvPulseScript : SmuIvPulseSetup, ISmuIvPulseScript, IScript, IPackable {
		// SmuIvPulseScript
		// NullSetupContext, VirtualSmu, SmuIPulseScript, SmuVPulseScript
		public SmuIvPulseScript (): base (new NullSetupContext (), SmuDescriptor.CreateVirtual (), new SmuIPulseScript (), new SmuVPulseScript ()) {
			}

		// ISetupContext, SmuDescriptor
		public SmuIvPulseScript (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext context, SmuDescriptor smuDscr): base (context, smuDscr, new SmuIPulseScript (), new SmuVPulseScript ()) {
			}

		// SmuIvPulseScript --> SmuIvPulseScript
		protected SmuIvPulseScript (SmuIvPulseScript x): base (x) {
			}

		#region ISmuIvPulseScript Members
		[XmlIgnore]  ISmuIPulseScript ISmuIvPulseScript.IPulse {
			// The cast holds because both public constructors give the base a SmuIPulseScript; any
			// other object in base.IPulse makes it throw InvalidCastException.
			get { return (ISmuIPulseScript) base.IPulse; }
			}

		[XmlIgnore]  ISmuVPulseScript ISmuIvPulseScript.VPulse {
			get { return (ISmuVPulseScript) base.VPulse; }
			}
		#endregion

		#region ISmuIvPulseSetup Members
		[XmlIgnore]  public new SmuIPulseScript IPulse {
			get { return (SmuIPulseScript) base.IPulse; }
			}

		/// <summary>
		/// Returns null and drops writes, so code reading IPulseIO through the setup type sees
		/// null; the real base value is read and written through ScriptableIPulseIO.
		/// </summary>
		[XmlIgnore]  public override SmuIPulseSetup IPulseIO {
			get { return null; }
			set { }
			}

		public virtual SmuIPulseScript ScriptableIPulseIO {
			get { return (SmuIPulseScript) base.IPulseIO; }
			set { base.IPulseIO = value; }
			}

		[XmlIgnore]  public new SmuVPulseScript VPulse {
			get { return (SmuVPulseScript) base.VPulse; }
			}

		[XmlIgnore]  public override SmuVPulseSetup VPulseIO {
			get { return null; }
			set { }
			}

		public virtual SmuVPulseScript ScriptableVPulseIO {
			get { return (SmuVPulseScript) base.VPulseIO; }
			set { base.VPulseIO = value; }
			}
		#endregion

		#region IScript Members
		// SmuIvPulseScript
		public override object Clone () {
			return new SmuIvPulseScript (this);
			}

		// IScriptContext
		public void Evaluate (IScriptContext context) {
			Throw.ForNull (context);
			// ------------------------
			if  (!Pulse.Enabled)  return;
			EvaluatePulseScript (context);
			}
		#endregion

		#region IPackableItem Members
		public void Pack (IParameterPack package) {
			Throw.ForNull (package);
			// ------------------------
			if  (!Pulse.Enabled)  return;
			// Casting both sides to object forces a reference comparison, so an overloaded == on
			// the setup types cannot match a different child; when Pulse is neither child, nothing
			// is packed.
			if  ((object) Pulse == (object) IPulse) {
				IPulse.Pack (package);
				return;
				}
			if  ((object) Pulse == (object) VPulse) {
				VPulse.Pack (package);
				return;
				}
			}

		public void Unpack (IParameterPack package) {
			Throw.ForNull (package);
			// ------------------------
			if  (!Pulse.Enabled)  return;
			// Mirrors Pack: only the active child is unpacked, and the inactive child keeps its
			// values.
			if  ((object) Pulse == (object) IPulse) {
				IPulse.Unpack (package);
				return;
				}
			if  ((object) Pulse == (object) VPulse) {
				VPulse.Unpack (package);
				return;
				}
			}
		#endregion

		#region Implementation
		// IScriptContext
		private void EvaluatePulseScript (IScriptContext context) {
			// A Pulse that does not implement IScript is skipped, so evaluation then changes
			// nothing.
			IScript script = Pulse as IScript;
			if  (script != null)  script.Evaluate (context);
			}
		#endregion
		}
	}
