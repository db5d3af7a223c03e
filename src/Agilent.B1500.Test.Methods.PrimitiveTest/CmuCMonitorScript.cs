/*
 * Lets a CMU C-monitor setup hold its ranging mode and range boundary either as concrete values or
 * as script text that is resolved later against a script context. Assigning a concrete value
 * through the overriding properties drops any pending script, while Evaluate writes resolved
 * values through the base properties so the script text survives. Pack writes the script text when
 * one is held and the concrete value otherwise, and Unpack decides which of the two a stored
 * parameter is. Evaluate resolves the ranging mode before the range boundary, because it skips the
 * boundary when the resolved mode is Auto. Monitor symbol names are trimmed and checked as
 * user-defined labels whenever they are assigned or unpacked.
 */
using System;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot(Namespace=ScriptNamespace.PrimitiveTest)]
	public class CmuCMonitorScript : CmuCMonitorSetup, ICmuCMonitorScript, IScript
	{
		public CmuCMonitorScript()
			: this(new NullSetupContext(), CmuDescriptor.CreateVirtual())
		{}

		/// <summary>
		/// Uses a fresh impedance-mode setting and Fallback as the frequency source, so the
		/// frequency reads as 0 unless another delegate is supplied.
		/// </summary>
		public CmuCMonitorScript(ISetupContext context, CmuDescriptor cmuDscr)
			: this(context, cmuDscr, new CmuImpedanceModeSetting(), new CmuCmDataConverter .GetFrequency (Fallback))
		{}

		public CmuCMonitorScript(ISetupContext context, CmuDescriptor cmuDscr, CmuImpedanceModeSetting setting, CmuCmDataConverter .GetFrequency getFrequency)
			: base (context, cmuDscr, setting, getFrequency)
		{
			rangingModeScript = null;
			rangeBoundaryScript = null;
		}

		protected CmuCMonitorScript(CmuCMonitorScript x)
			: base (x)
		{
			rangingModeScript = x.rangingModeScript;
			rangeBoundaryScript = x.rangeBoundaryScript;
		}

		/// <summary>
		/// Hidden from XML because RangingModeScript is the serialized form; assigning here drops
		/// the pending script so that Pack and Evaluate keep the new descriptor.
		/// </summary>
		[XmlIgnore]
		public override IDescriptor RangingMode
		{
			get { return base.RangingMode; }
			set
			{
				base.RangingMode = value;
				rangingModeScript = null;
			}
		}

		public string RangingModeScript
		{
			get { return rangingModeScript; }
			set { rangingModeScript = value; }
		}

		/// <summary>
		/// Hidden from XML for the same reason as RangingMode; a direct assignment drops the script
		/// so a later Evaluate cannot overwrite it.
		/// </summary>
		[XmlIgnore]
		public override IQualifiedDouble RangeBoundary
		{
			get { return base.RangeBoundary; }
			set
			{
				base.RangeBoundary = value;
				rangeBoundaryScript = null;
			}
		}

		public string RangeBoundaryScript
		{
			get { return rangeBoundaryScript; }
			set { rangeBoundaryScript = value; }
		}

		[XmlIgnore]
		public string AcMonitorSymbol
		{
			get { return base.AcMonitorName; }
			// VerifySymbol turns null or blank input into an empty string and throws
			// InvalidDatumNameException for a name that is not a valid label, so an invalid name
			// is never stored.
			set { base.AcMonitorName = VerifySymbol(value); }
		}

		[XmlIgnore]
		public string DcMonitorSymbol
		{
			get { return base.DcMonitorName; }
			set { base.DcMonitorName = VerifySymbol(value); }
		}

		#region ICloneable メンバ

		public override object Clone()
		{
			return new CmuCMonitorScript(this);
		}

		#endregion

		#region IPackable メンバ

		public void Pack(IParameterPack package, int index)
		{
			// Keys are "Measurement.Monitor.*" at the caller's index; the ranging mode is written
			// as the script text if present, else as the descriptor's ToString().
			Throw.ForNull(package);

			/* calling package.AddParameter() */
			package.AddParameter("Measurement.Monitor.RangingMode", index, (rangingModeScript == null) ? RangingMode.ToString() : rangingModeScript);

			// A boundary script takes precedence; without one the integer RangeBoundaryValue is
			// written, which Unpack reads back through its numeric branch.
			if (RangeBoundaryScript != null) {
				package.AddParameter("Measurement.Monitor.RangeBoundary", index, RangeBoundaryScript);
			}
			else {
				package.AddParameter("Measurement.Monitor.RangeBoundary", index, RangeBoundaryValue);
			}

			package.AddParameter("Measurement.Monitor.AcMonitorSymbol", index, AcMonitorName);
			package.AddParameter("Measurement.Monitor.DcMonitorSymbol", index, DcMonitorName);
		}

		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			Parameter rangingModeParameter = package.Parameters["Measurement.Monitor.RangingMode", index];
			if (rangingModeParameter != null) {
				string rangingModeValueScript = null;
				rangingModeParameter.GetValue(ref rangingModeValueScript);

				// Text that names a known mode is applied through the property, which also clears
				// any script; unknown text such as an expression is kept in the field as a script,
				// leaving the current mode untouched until Evaluate.
				IDescriptor rangingMode = CmuRanging.Mode.FindInSet(rangingModeValueScript);
				if (rangingMode != null) {

					RangingMode = rangingMode;

				}
				else {

					rangingModeScript = rangingModeValueScript;

				}
			}

			Parameter rangeBoundaryParameter = package.Parameters["Measurement.Monitor.RangeBoundary", index];
			if (rangeBoundaryParameter != null) {
				string rangeBoundaryValueScript = null;
				rangeBoundaryParameter.GetValue(ref rangeBoundaryValueScript);

				// A parameter that yields a string is kept as boundary script text; otherwise it
				// is read as an integer, seeded with the current RangeBoundaryValue.
				if (rangeBoundaryValueScript != null) {

					RangeBoundaryScript = rangeBoundaryValueScript;

				}
				else {

					int rangeBoundaryValue = RangeBoundaryValue;
					rangeBoundaryParameter.GetValue(ref rangeBoundaryValue);

					RangeBoundaryValue = rangeBoundaryValue;
					// Drops any earlier script so Pack writes the number just read instead of
					// stale script text.
					rangeBoundaryScript = null;

				}
			}

			Parameter acNameParameter = package.Parameters["Measurement.Monitor.AcMonitorSymbol", index];
			if (acNameParameter != null) {
				string acMonitorName = null;
				acNameParameter.GetValue(ref acMonitorName);

				// A missing or null name leaves the current monitor name unchanged; a present one
				// is validated exactly as through AcMonitorSymbol.
				if (acMonitorName != null) {

					base.AcMonitorName = VerifySymbol(acMonitorName);

				}
			}

			Parameter dcNameParameter = package.Parameters["Measurement.Monitor.DcMonitorSymbol", index];
			if (dcNameParameter != null) {
				string dcMonitorName = null;
				dcNameParameter.GetValue(ref dcMonitorName);

				if (dcMonitorName != null) {

					base.DcMonitorName = VerifySymbol(dcMonitorName);

				}
			}
		}

		#endregion

		#region IScript メンバ

		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);

			EvaluateRangingModeScript(context);
			// The ranging mode must be resolved first because this check uses the result; in Auto
			// the boundary script is not evaluated but stays stored.
			if (RangingMode != CmuRanging.Mode.Auto) {// AUTO 以外のときのみ
				EvaluateRangeBoundaryScript(context);
			}
		}

		#endregion

		private void EvaluateRangingModeScript(IScriptContext context)
		{
			if (rangingModeScript == null) {
				return;
			}

			try {

				// Assigns through base so the override does not clear rangingModeScript, which
				// leaves Evaluate repeatable against another context.
				base.RangingMode = DescriptorResolver.Resolve(context.EvaluateAsString(rangingModeScript), RangingModes);

			}
			catch (NonStringScriptException) {

				throw;

			}
			catch (UnresolvedDescriptorException e) {

				// A result that matches none of RangingModes becomes an exception that names this
				// unit, the offending value and the allowed modes.
				throw new CmuRangingModeOutOfOptionsException(CmuDscr.ToString(), e.Value, RangingModes);

			}
		}

		private void EvaluateRangeBoundaryScript(IScriptContext context)
		{
			if (rangeBoundaryScript == null) {
				return;
			}

			try {

				// Written through base for the same reason as the ranging mode, so the boundary
				// script is kept after evaluation.
				base.RangeBoundary = context.EvaluateAsNumeric(rangeBoundaryScript);

			}
			catch (NonNumericScriptException) {

				throw;

			}
		}

		private static string VerifySymbol(string symbol)
		{
			// Trimming happens inside the condition, so "  Vac  " is stored as "Vac" and
			// whitespace-only input yields an empty string, which skips the label check.
			if (symbol == null || (symbol = symbol.Trim()).Length == 0) {
				return string.Empty;
			}

			try {

				IdentifiableScriptObject.AssertLabelAsUserDefinedObject(symbol);

				return symbol;

			}
			catch (InvalidLabelAsUserDefinedObjectException e) {

				throw new InvalidDatumNameException(symbol, e);

			}
		}

		/// <summary>
		/// Frequency source for the shorter constructors; it always reports 0.
		/// </summary>
		private static double Fallback()
		{
			return 0d;
		}

		#region フィールド

		private string rangingModeScript;
		private string rangeBoundaryScript;

		#endregion
	}

	/// <summary>
	/// Makes the C-monitor setup factory produce scriptable instances in place of plain setups.
	/// </summary>
	public class CmuCMonitorScriptProvider : CmuCMonitorSetupProvider
	{
		protected override ChannelUnitMonitorSetup Create(ISetupContext context, CmuDescriptor cmuDscr)
		{
			return new CmuCMonitorScript(context, cmuDscr);
		}
	}
}
