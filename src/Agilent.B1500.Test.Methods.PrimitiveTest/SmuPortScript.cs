/*
 * Extends an SMU port setup so the unit and the output-voltage comparison can each be held as
 * script text when they cannot be read as a concrete value. Each string field is null while the
 * matching base property holds the value. Assigning the concrete property clears the script, and
 * assigning script text first tries to parse it into the concrete property. Evaluate later
 * resolves any remaining script through an IScriptContext. Pack and Unpack move the port's values
 * to and from a parameter package at an index, writing script text in place of a value when one is
 * held.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

using ArgumentException = System.ArgumentException;
using Attribute = System.Attribute;
using ArrayList = System.Collections.ArrayList;
using EventHandler = System.EventHandler;
using ApplicationException = System.ApplicationException;
using IComparable = System.IComparable;
using Type = System.Type;
using XmlRoot = System.Xml.Serialization.XmlRootAttribute;
using XmlInclude = System.Xml.Serialization.XmlIncludeAttribute;
using XmlIgnore = System.Xml.Serialization.XmlIgnoreAttribute;

using SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;

using ISmuPortScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISmuPortScript;
using IChannelUnitPortScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IChannelUnitPortScript;

using IParameterPack = Agilent.B1500.Transport.IParameterPack;
using Parameter = Agilent.B1500.Transport.Parameter;
using TranslationSet = Agilent.B1500.Transport.TranslationSet;

using IQualifiedDouble = Agilent.B1500.DataModels.IQualifiedDouble;
using IDescriptor = Agilent.B1500.DataModels.IDescriptor;
using FullScaleQualifiedDouble = Agilent.B1500.DataModels.FullScaleQualifiedDouble;

using Switch = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Switch;	

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	[XmlRoot ("SmuPortScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]

	public class SmuPortScript : SmuPortSetup, ISmuPortScript, IChannelUnitPortScript, IScript, ITranslatablePackableItem, IPackableItem {
		#region Data
		/// <summary>
		/// Unit text that SmuDescriptor.Parse rejected; null while SmuDscr holds the value.
		/// </summary>
		private string smuDscrScript;
		/// <summary>
		/// Comparison text other than the off value; null while OutputVoltageComparison holds the
		/// value.
		/// </summary>
		private string outputVoltageComparisonScript;
		#endregion

		// SmuPortScript
		public SmuPortScript (): this (new NullSetupContext (), SmuDescriptor.CreateVirtual ()) {
			}
	
		// ISetupContext, SmuDescriptor
		public SmuPortScript (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext context, SmuDescriptor smuDscr): base (context, smuDscr) {
			smuDscrScript = null;
			outputVoltageComparisonScript = null;
			}

		// SmuPortScript --> SmuPortScript
		protected SmuPortScript (SmuPortScript x): base (x) {
			smuDscrScript = x.smuDscrScript;
			outputVoltageComparisonScript = x.outputVoltageComparisonScript;
			}

		#region ISmuPortScript Members
		[XmlIgnore]  public override SmuDescriptor SmuDscr {
			get { return base.SmuDscr; }
			set {
				base.SmuDscr = value;
				// Setting a concrete descriptor discards any pending unit script, so Pack and
				// Evaluate then use the descriptor.
				smuDscrScript = null;
				}
			}

		public string SmuDscrScript {
			get { return smuDscrScript; }
			set	{
				// Null or blank text clears the script but leaves SmuDscr unchanged; other text is
				// trimmed before parsing.
				if  (value == null || (value = value.Trim ()).Length == 0) {
					smuDscrScript = null;
					return;
					}
				try {
					// On success, the SmuDscr setter also clears the script field; only text that
					// Parse rejects with ArgumentException is stored, already trimmed.
					SmuDscr = SmuDescriptor.Parse (value);
					}
				catch (ArgumentException) {
					smuDscrScript = value;
					}
				}
			}

		[XmlIgnore]  public override IQualifiedDouble OutputVoltageComparison {
			get { return base.OutputVoltageComparison; }
			set {
				base.OutputVoltageComparison = value;
				// Goes through the script setter: ParseAsOutputVoltageComparison(null) throws
				// ArgumentNullException, which is an ArgumentException, so the catch stores null
				// and the script is cleared.
				OutputVoltageComparisonScript = null;
				}
			}

		public string OutputVoltageComparisonScript {
			get { return outputVoltageComparisonScript; }
			set {
				try {
					// Only text equal to the off value's string after trimming becomes a concrete
					// value; any other text is stored untrimmed as script for later evaluation.
					OutputVoltageComparison = ParseAsOutputVoltageComparison (value);
					}
				catch (ArgumentException) {  outputVoltageComparisonScript = value;  }
				}
			}
		#endregion

		#region IClone Members
		// SmuPortScript
		public override object Clone () {
			return new SmuPortScript (this);
			}
		#endregion

		#region IScript Members
		// IScriptContext
		public void Evaluate (IScriptContext context) {
			Throw.ForNull (context);
			// ------------------------
			EvaluateSmuDscrScript (context);
			// The unit script is evaluated first; if it throws, the comparison script is not
			// evaluated.
			EvaluateOutputVoltageComparisonScript (context);
			}
		#endregion

		#region IPackableItem Members
		// IParameterPack, number
		public void Pack (Agilent.B1500.Transport.IParameterPack package, int index) {
			Throw.ForNull (package);
			// ------------------------
			package.AddParameter ("Measurement.Port.Unit", index, SmuDscrScript == null ? SmuDscr.ToString () : SmuDscrScript);
			package.AddParameter ("Measurement.Port.SeriesResistor", index, SeriesResistor.ToString ());
			package.AddParameter ("Measurement.Port.Filter", index, Filter.ToString());
			// A held script is written as text, otherwise the numeric Value is written, so this
			// parameter's type differs between the two cases.
			if  (OutputVoltageComparisonScript != null)
				package.AddParameter ("Measurement.Port.OutputVoltageComparison", index, OutputVoltageComparisonScript);
			else
				package.AddParameter ("Measurement.Port.OutputVoltageComparison", index, OutputVoltageComparison.Value);
			}

		// IParameterPack, number
		public void Unpack (IParameterPack package, int index) {
			// Delegates with a new TranslationSet, which the overload below uses to translate the
			// unit text.
			Unpack (package, index, new TranslationSet ());
			}
		#endregion

		#region ITranslatablePackableItem Members
		// IParameterPack, number, TranslationSet
		public void Unpack (IParameterPack package, int index, TranslationSet translations) {
			Throw.ForNull (package);
			// ------------------------
			Parameter decl;
			string str;	// may be null

			// A parameter missing from the package leaves its property unchanged; str is reset
			// before each read so text from an earlier parameter cannot carry over.
			decl = package.Parameters ["Measurement.Port.Unit", index];
			if  (decl != null) {
				str = null;
				decl.GetValue (ref str);
				try {
					// The translated text is parsed; if Parse throws ArgumentException, the
					// untranslated text goes through the SmuDscrScript setter, which trims it,
					// clears the script on blank text and parses it once more.
					SmuDscr = SmuDescriptor.Parse (translations ["Measurement.Port.Unit"].Translate (str));
					}
				catch (ArgumentException) {
					SmuDscrScript = str;  // may be null
					}
			}

			decl = package.Parameters ["Measurement.Port.SeriesResistor", index];
			if  (decl != null) {
				str = null;
				decl.GetValue (ref str);
				// A name not found in the resistor set leaves SeriesResistor as it was; the filter
				// below follows the same rule.
				IDescriptor resistor = SmuPortSetup.Resistor.FindInSet (str);
				if  (resistor != null)  SeriesResistor = resistor;
				}

			decl = package.Parameters ["Measurement.Port.Filter", index];
			if  (decl != null) {
				str = null;
				decl.GetValue (ref str);
				IDescriptor filter = Switch.FindInSet (str);
				if  (filter != null)  Filter = filter;
				}

			decl = package.Parameters ["Measurement.Port.OutputVoltageComparison", index];
			if  (decl != null) {
				str = null;
				decl.GetValue (ref str);
				// A string value goes through the script setter, so the off text becomes a
				// concrete value and other text stays script; a null string means the value is
				// read as a number instead.
				if  (str != null) {
					OutputVoltageComparisonScript = str;
					}
				else {
					// The current value seeds comparison before GetValue is called.
					double comparison = OutputVoltageComparison.Value;
					decl.GetValue (ref comparison);
					try {
						// If building the value throws, the number is kept as script text by
						// writing the field directly, and OutputVoltageComparison keeps its
						// previous value.
						OutputVoltageComparison = new FullScaleQualifiedDouble (comparison);
						}
					catch {
						outputVoltageComparisonScript = comparison.ToString ();
						}
					}
				}
			}
		#endregion

		#region Implementation
		// IScriptContext
		private void EvaluateSmuDscrScript (IScriptContext context) {
			if  (smuDscrScript == null)  return;
			// The old descriptor is kept so that its IName and VName can be copied onto the
			// evaluated one.
			SmuDescriptor old = SmuDscr;
			try {
				// Writing base.SmuDscr skips this class's setter, so smuDscrScript survives and
				// can be evaluated again later.
				base.SmuDscr = (SmuDescriptor) context.EvaluateAsDescriptor (smuDscrScript);
				SmuDscr.IName = old.IName;
				SmuDscr.VName = old.VName;
				}
			catch (Agilent.B1500.Test.Methods.ServiceInterface.NonDescriptorScriptException) {
				// A result that is not a descriptor, or not an SMU descriptor
				// (InvalidCastException on the cast), is reported as
				// NonSmuDescriptorScriptException carrying the script text.
				throw new Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.NonSmuDescriptorScriptException (smuDscrScript);
				}
			catch (System.InvalidCastException) {
				throw new Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.NonSmuDescriptorScriptException (smuDscrScript);
				}
			}

		private void EvaluateOutputVoltageComparisonScript (IScriptContext context) {
			if  (outputVoltageComparisonScript == null)  return;
			try {
				// The base setter is used so the script text is kept; a NonNumericScriptException
				// from the context passes to the caller unchanged.
				base.OutputVoltageComparison = context.EvaluateAsNumeric (outputVoltageComparisonScript);
				}
			catch (Agilent.B1500.Test.Methods.ServiceInterface.NonNumericScriptException) {
				throw;
				}
			}

		// string
		private static IQualifiedDouble ParseAsOutputVoltageComparison (string script) {
			if  (script == null)  throw new System.ArgumentNullException ();
			// ------------------
			IQualifiedDouble off = Instrumentation.Models.AgB1500A.Primitives.SetupIntrinsic.CreateOutputVoltageComparisonOff ();
			// For example, the off text with surrounding spaces matches after trimming and yields
			// the off value; any other text throws ArgumentException, which the
			// OutputVoltageComparisonScript setter catches to keep the text as script.
			if  (off.ToString () == script.Trim ())  return off;
			throw new ArgumentException ();
			}
		#endregion
		}
	}
