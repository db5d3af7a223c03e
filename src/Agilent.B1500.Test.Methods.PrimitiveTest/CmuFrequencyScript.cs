/*
 * Lets the CMU measurement frequency be either a concrete value or a script that Evaluate resolves
 * to a number. Assigning Frequency clears the script; Evaluate writes through base.Frequency so
 * the script is kept and can be evaluated again. Pack and Unpack use the single key
 * "Measurement.Secondary.Frequency": a string is treated as script text, and anything else is read
 * as a double wrapped in FullScaleQualifiedDouble.
 */
using System;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot(Namespace=ScriptNamespace.PrimitiveTest)]
	public class CmuFrequencyScript : CmuFrequencySetup, ICmuFrequencyScript
	{
		public CmuFrequencyScript()
			: this(new NullSetupContext(), CmuDescriptor.CreateVirtual())
		{}

		public CmuFrequencyScript(ISetupContext context, CmuDescriptor cmuDscr)
			: base (context , cmuDscr)
		{
			frequencyScript = null;
		}

		protected CmuFrequencyScript(CmuFrequencyScript x)
			: base (x)
		{
			frequencyScript = x.frequencyScript;
		}

		/// <summary>
		/// Hidden from XML because FrequencyScript carries the serialized form; assigning a value
		/// drops the pending script.
		/// </summary>
		[XmlIgnore]
		public override IQualifiedDouble Frequency
		{
			get { return base.Frequency; }
			set
			{
				base.Frequency = value;
				FrequencyScript = null;
			}
		}

		public string FrequencyScript
		{
			get { return frequencyScript; }
			set { frequencyScript = value; }
		}

		#region ICloneable メンバ

		public override object Clone()
		{
			return new CmuFrequencyScript(this);
		}

		#endregion

		#region IPackable メンバ

		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			/* call package.AddParameter */
			if (FrequencyScript != null) {
				package.AddParameter("Measurement.Secondary.Frequency", index, FrequencyScript);
			}
			else {
				package.AddParameter("Measurement.Secondary.Frequency", index, Frequency.Value);
			}
		}

		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			Parameter frequencyParameter = package.Parameters["Measurement.Secondary.Frequency", index];
			if (frequencyParameter != null) {
				string frequencyValueScript = null;
				frequencyParameter.GetValue(ref frequencyValueScript);

				if (frequencyValueScript != null) {

					FrequencyScript = frequencyValueScript;

				}
				else {

					// Seeded with the current frequency before the numeric read; the result is
					// applied through the Frequency property, which also clears any earlier
					// script.
					double frequency = Frequency.Value;
					frequencyParameter.GetValue(ref frequency);

					Frequency = new FullScaleQualifiedDouble(frequency);

				}
			}
		}

		#endregion

		#region IScript メンバ

		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);

			EvaluateFrequencyScript(context);
		}

		#endregion

		private void EvaluateFrequencyScript(IScriptContext context)
		{
			if (frequencyScript == null) {
				return;
			}

			try {

				// Assigns through base so the override does not null frequencyScript; a
				// non-numeric result propagates to the caller as NonNumericScriptException.
				base.Frequency = context.EvaluateAsNumeric(frequencyScript);

			}
			catch (NonNumericScriptException) {

				throw;

			}
		}

		#region フィールド

		private string frequencyScript;

		#endregion
	}
}
