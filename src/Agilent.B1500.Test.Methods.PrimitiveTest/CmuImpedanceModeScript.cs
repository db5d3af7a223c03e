/*
 * Impedance-mode setup whose measured datum names must pass the user-defined label check before
 * they are stored. Pack writes the model and eleven parameter names at the fixed index 0, and
 * Unpack reads each one back, leaving the current value in place when a key is absent or reads as
 * null. The model is applied only when its symbol names a known impedance mode. There is no script
 * text here, so Evaluate only rejects a null context.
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
	public class CmuImpedanceModeScript : CmuImpedanceModeSetup, ICmuImpedanceModeScript
	{
		/// <summary>
		/// Starts with a NullSetupContext because XML deserialization needs a parameterless
		/// constructor.
		/// </summary>
		public CmuImpedanceModeScript()
			: base (new NullSetupContext())
		{}

		protected CmuImpedanceModeScript(CmuImpedanceModeScript x)
			: base (x)
		{}

		[XmlIgnore]
		public override string MeasDatumNameA
		{
			get { return base.MeasDatumNameA; }
			set
			{
				// The label check runs before the assignment, so a name it rejects throws and
				// never reaches the base setup.
				IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);

				base.MeasDatumNameA = value;
			}
		}

		[XmlIgnore]
		public override string MeasDatumNameB
		{
			get { return base.MeasDatumNameB; }
			set
			{
				IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);

				base.MeasDatumNameB = value;
			}
		}

		#region ICloneable メンバ

		public override object Clone()
		{
			return new CmuImpedanceModeScript(this);
		}

		#endregion

		#region IPackable メンバ

		/// <summary>
		/// Always uses index 0, unlike the indexed Pack of the monitor and frequency scripts, so a
		/// package holds one impedance-mode entry.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);

			package.AddParameter("Measurement.ImpedanceMode.Model", 0, Model.ToString());
			package.AddParameter("Measurement.ImpedanceMode.CName", 0, Setting.CName);
			package.AddParameter("Measurement.ImpedanceMode.LName", 0, Setting.LName);
			package.AddParameter("Measurement.ImpedanceMode.GName", 0, Setting.GName);
			package.AddParameter("Measurement.ImpedanceMode.RName", 0, Setting.RName);
			package.AddParameter("Measurement.ImpedanceMode.QName", 0, Setting.QName);
			package.AddParameter("Measurement.ImpedanceMode.DName", 0, Setting.DName);
			package.AddParameter("Measurement.ImpedanceMode.YName", 0, Setting.YName);
			package.AddParameter("Measurement.ImpedanceMode.ZName", 0, Setting.ZName);
			package.AddParameter("Measurement.ImpedanceMode.ThName", 0, Setting.ThName);
			package.AddParameter("Measurement.ImpedanceMode.BName", 0, Setting.BName);
			package.AddParameter("Measurement.ImpedanceMode.XName", 0, Setting.XName);
		}

		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);

			Parameter modelParameter = package.Parameters["Measurement.ImpedanceMode.Model"];
			if (modelParameter != null) {
				string modelSymbol = null;
				modelParameter.GetValue(ref modelSymbol);

				if (modelSymbol != null) {

					// An unknown symbol leaves the current Model unchanged; a known one is looked
					// up a second time to obtain its descriptor.
					if (ImpedanceMode.FindImpedanceMode(modelSymbol) != null) {

						Model = ImpedanceMode.FindImpedanceMode(modelSymbol).Descriptor;

					}
				}
			}

			// Each name is read as a string and assigned to Setting as read, without the label
			// check that the datum-name setters apply.
			Parameter cNameParameter = package.Parameters["Measurement.ImpedanceMode.CName"];
			if (cNameParameter != null) {
				string cName = null;
				cNameParameter.GetValue(ref cName);

				if (cName != null) {

					Setting.CName = cName;

				}
			}

			Parameter lNameParameter = package.Parameters["Measurement.ImpedanceMode.LName"];
			if (lNameParameter != null) {
				string lName = null;
				lNameParameter.GetValue(ref lName);

				if (lName != null) {

					Setting.LName = lName;

				}
			}

			Parameter gNameParameter = package.Parameters["Measurement.ImpedanceMode.GName"];
			if (gNameParameter != null) {
				string gName = null;
				gNameParameter.GetValue(ref gName);

				if (gName != null) {

					Setting.GName = gName;

				}
			}

			Parameter rNameParameter = package.Parameters["Measurement.ImpedanceMode.RName"];
			if (rNameParameter != null) {
				string rName = null;
				rNameParameter.GetValue(ref rName);

				if (rName != null) {

					Setting.RName = rName;

				}
			}

			Parameter qNameParameter = package.Parameters["Measurement.ImpedanceMode.QName"];
			if (qNameParameter != null) {
				string qName = null;
				qNameParameter.GetValue(ref qName);

				if (qName != null) {

					Setting.QName = qName;

				}
			}

			Parameter dNameParameter = package.Parameters["Measurement.ImpedanceMode.DName"];
			if (dNameParameter != null) {
				string dName = null;
				dNameParameter.GetValue(ref dName);

				if (dName != null) {

					Setting.DName = dName;

				}
			}

			Parameter yNameParameter = package.Parameters["Measurement.ImpedanceMode.YName"];
			if (yNameParameter != null) {
				string yName = null;
				yNameParameter.GetValue(ref yName);

				if (yName != null) {

					Setting.YName = yName;

				}
			}

			Parameter zNameParameter = package.Parameters["Measurement.ImpedanceMode.ZName"];
			if (zNameParameter != null) {
				string zName = null;
				zNameParameter.GetValue(ref zName);

				if (zName != null) {

					Setting.ZName = zName;

				}
			}

			Parameter thNameParameter = package.Parameters["Measurement.ImpedanceMode.ThName"];
			if (thNameParameter != null) {
				string thName = null;
				thNameParameter.GetValue(ref thName);

				if (thName != null) {

					Setting.ThName = thName;

				}
			}

			Parameter bNameParameter = package.Parameters["Measurement.ImpedanceMode.BName"];
			if (bNameParameter != null) {
				string bName = null;
				bNameParameter.GetValue(ref bName);

				if (bName != null) {

					Setting.BName = bName;

				}
			}

			Parameter xNameParameter = package.Parameters["Measurement.ImpedanceMode.XName"];
			if (xNameParameter != null) {
				string xName = null;
				xNameParameter.GetValue(ref xName);

				if (xName != null) {

					Setting.XName = xName;

				}
			}
		}

		#endregion

		#region IScript メンバ

		/// <summary>
		/// There is nothing to resolve, so a non-null context leaves every value as it is.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
		}

		#endregion
	}
}
