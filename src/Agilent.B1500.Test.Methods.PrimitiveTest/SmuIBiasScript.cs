using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Script-enabled implementation of <see cref="ISmuIBiasSetup"/>.
	/// </summary>
	[XmlRoot("SmuIBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuIBiasScript : SmuIBiasSetup, ISmuIBiasScript
	{

		/// <summary>
		/// Each script is null when the matching value is fixed. A non-null script is packed in
		/// place of the value and overwrites it on Evaluate.
		/// </summary>
		private string baseScript;
		private string sourceScript;
		private string complianceScript;
		#region Constructor / destructor

		public SmuIBiasScript()
		{
			this.baseScript = null;
			this.sourceScript = null;
			this.complianceScript = null;
		}
		#endregion

		#region Constructor / destructor -- DEEP-COPY

		/// <summary>
		/// With deep-copy construction support.
		/// </summary>
		/// <param name="x">Source.</param>
		protected SmuIBiasScript(SmuIBiasScript x) : base(x)
		{
			this.baseScript = x.baseScript;
			this.sourceScript = x.sourceScript;
			this.complianceScript = x.complianceScript;
		}
		#endregion

		#region ISmuIBiasSetup implementation overrides

		/// <summary>
		/// Gets and sets a code value to be used when sampling is needed
		/// and superceeds the <see cref="BaseScript"/> of this script setup object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>		
		[XmlIgnore()]
		public override IQualifiedDouble Base
		{
			get { return base.Base; }
			// A fixed base level drops the base script. Evaluate writes base.Base so the script is
			// kept.
			set { base.Base = value; this.baseScript = null; }
		}

		/// <summary>
		/// Gets and sets script for a code value that determines base level of a
		/// sampling bias.
		/// </summary>
		public string BaseScript
		{
			// The base script counts only while Sampling. The getter hides it and the setter
			// ignores assignments when not sampling. A script stored earlier stays in the field
			// and shows again once Sampling is turned back on.
			get { return (this.Sampling ? this.baseScript : null); }
			set { if (this.Sampling) { this.baseScript = value;  } }
		}

		/// <summary>
		/// Gets and sets a code value that determines source level, 
		/// in case it true in case of bias sweep it is the start value, 
		/// and superceeds the <see cref="SourceScript"/> of this object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>		
		[XmlIgnore()]
		public override IQualifiedDouble Source
		{
			get { return base.Source; }
			set { base.Source = value; this.sourceScript = null; }
		}
  
		/// <summary>
		/// Gets and sets script for a code value that determines source level.
		/// </summary>
		public string SourceScript
		{
			get { return this.sourceScript; }
			set { this.sourceScript = value; }
		}
  
		/// <summary>
		/// Gets and sets a code value for a compliance limit, 
		/// in case it true in case of bias sweep it is the stop value, 
		/// and superceeds the <see cref="ComplianceScript"/> of this object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IQualifiedDouble Compliance
		{
			get { return base.Compliance; }
			set { base.Compliance = value; this.complianceScript = null; }
		}
  
		/// <summary>
		/// Gets and sets script for a code value that determines compliance limit.
		/// </summary>
		public string ComplianceScript
		{
			get { return this.complianceScript; }
			set { this.complianceScript = value; }
		}
  
		#endregion

		#region IClonable implementation

		public override object Clone()
		{
			return new SmuIBiasScript(this);
		}
		#endregion

		#region ISmuIBiasSetupScript implementation

		/// <summary>
		/// The order is base, source, compliance. The first script that fails stops the rest.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			EvaluateBaseScript(context);
			EvaluateSourceScript(context);
			EvaluateComplianceScript(context);
		}
		#endregion

		#region IPackable implementation

		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			// Base is packed only while Sampling, and Unpack reads it only then. Sampling must
			// already match on the receiving object before Unpack runs.
			if (this.Sampling)
			{
				if (this.BaseScript != null)
				{
					package.AddParameter("Measurement.Bias.Base", index, this.BaseScript);
				}
				else
				{
					package.AddParameter("Measurement.Bias.Base", index, this.Base.Value);
				}
			}
			if (this.SourceScript != null)
			{
				package.AddParameter("Measurement.Bias.Source", index, this.SourceScript);
			}
			else
			{
				package.AddParameter("Measurement.Bias.Source", index, this.Source.Value);
			}
			if (this.ComplianceScript != null)
			{
				package.AddParameter("Measurement.Bias.Compliance", index, this.ComplianceScript);
			}
			else
			{
				package.AddParameter("Measurement.Bias.Compliance", index, this.Compliance.Value);
			}
		}

		/// <simdoc/>
		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			if (this.Sampling)
			{
				Parameter p1 = package.Parameters["Measurement.Bias.Base", index];
				if (p1 != null)
				{
					string baseScript = null;
					// When no string comes back, the parameter is read as a double, seeded with
					// the current value.
					p1.GetValue(ref baseScript);
					if (baseScript != null)
					{
						this.BaseScript = baseScript;
					}
					else
					{
						double b = this.Base.Value;
						p1.GetValue(ref b);
						// Numeric values go through the overriding setters, which also clear any
						// stored script.
						this.Base = new FullScaleQualifiedDouble(b);
					}
				}
			}
			Parameter p2 = package.Parameters["Measurement.Bias.Source", index];
			if (p2 != null)
			{
				string sourceScript = null;
				p2.GetValue(ref sourceScript);
				if (sourceScript != null)
				{
					this.SourceScript = sourceScript;
				}
				else
				{
					double s = this.Source.Value;
					p2.GetValue(ref s);
					this.Source = new FullScaleQualifiedDouble(s);
				}
			}
			Parameter p3 = package.Parameters["Measurement.Bias.Compliance", index];
			if (p3 != null)
			{
				string complianceScript = null;
				p3.GetValue(ref complianceScript);
				if (complianceScript != null)
				{
					this.ComplianceScript = complianceScript;
				}
				else
				{
					double c = this.Compliance.Value;
					p3.GetValue(ref c);
					this.Compliance = new FullScaleQualifiedDouble(c); 
				}
			}
		}
		#endregion

		#region Implementation / backing methods / Evaluate(IScriptContext)

		private void EvaluateBaseScript(IScriptContext context)
		{
			if (this.Sampling && this.baseScript != null)
			{
				try
				{
					// Writing through base keeps the script for later evaluations.
					base.Base = context.EvaluateAsNumeric(this.baseScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}

		private void EvaluateSourceScript(IScriptContext context)
		{
			if (this.sourceScript != null)
			{
				try
				{
					base.Source = context.EvaluateAsNumeric(this.sourceScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}

		private void EvaluateComplianceScript(IScriptContext context)
		{
			if (this.complianceScript != null)
			{
				try
				{
					base.Compliance = context.EvaluateAsNumeric(this.complianceScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}
		#endregion
	}
}
