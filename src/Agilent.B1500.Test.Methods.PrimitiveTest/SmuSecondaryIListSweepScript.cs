/*
 * Keeps a secondary sweep setup in which the source list, compliance and power compliance may each
 * be a concrete base value or pending script text. Typed setters clear their scripts, and Evaluate
 * turns scripts into values through an IScriptContext, writing to the base so the scripts remain.
 * Pack and Unpack exchange settings through an IParameterPack. A concrete source list travels as
 * the first row of Sources, binary-serialized and then zipped, while compliance values travel as
 * doubles. All six properties here are marked XmlIgnore.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Xml.Serialization;
	using Agilent.B1500.Compression.Zip;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Test.Methods.ServiceInterface;
	using Agilent.B1500.Transport;
	
	[XmlRoot("SmuSecondaryIListSweepScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuSecondaryIListSweepScript : SmuSecondaryIListSweepSetup, ISmuSecondaryIListSweepScript
	{
		/// <summary>
		/// Each script field is null while the concrete base value is in force.
		/// </summary>
		private string sourcesScript;
		private string complianceScript;
		private string powerComplianceScript;
		
		public SmuSecondaryIListSweepScript()
		{
			this.sourcesScript = null;
			this.complianceScript = null;
			this.powerComplianceScript = null;
		}
		
		protected SmuSecondaryIListSweepScript(SmuSecondaryIListSweepScript x) : base(x)
		{
			this.sourcesScript = x.sourcesScript;
			this.complianceScript = x.complianceScript;
			this.powerComplianceScript = x.powerComplianceScript;
		}
		
		[XmlIgnore]
		public override QualifiedDoubleTable Sources
		{
			get
			{
				return base.Sources;
			}
			set
			{
				base.Sources = value;
				this.SourcesScript = null;
			}
		}
		
		[XmlIgnore]
		public string SourcesScript
		{
			get
			{
				return this.sourcesScript;
			}
			set
			{
				this.sourcesScript = value;
			}
		}
		
		[XmlIgnore]
		public override IQualifiedDouble Compliance
		{
			get
			{
				return base.Compliance;
			}
			set
			{
				base.Compliance = value;
				this.ComplianceScript = null;
			}
		}
		
		[XmlIgnore]
		public string ComplianceScript
		{
			get
			{
				return this.complianceScript;
			}
			set
			{
				this.complianceScript = value;
			}
		}

		[XmlIgnore]
		public override IQualifiedDouble PowerCompliance
		{
			get
			{
				return base.PowerCompliance;
			}
			set
			{
				base.PowerCompliance = value;
				// Clearing goes through the PowerComplianceScript setter, which first calls
				// ParseAsPowerCompliance. The field is written only when that call throws
				// ArgumentException, so whether an old script is dropped depends on how that
				// method treats null.
				this.PowerComplianceScript = null;
			}
		}
		
		[XmlIgnore]
		public string PowerComplianceScript
		{
			get
			{
				return this.powerComplianceScript;
			}
			set
			{
				// Text that ParseAsPowerCompliance accepts is handled by that inherited call and
				// not stored here; only text it rejects with ArgumentException becomes the pending
				// script.
				try
				{
					this.ParseAsPowerCompliance(value);
				}
				catch(ArgumentException)
				{
					this.powerComplianceScript = value;
				}
			}
		}

		public override object Clone()
		{
			return new SmuSecondaryIListSweepScript(this);
		}
		
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			
			this.EvaluateSourcesScript(context);
			this.EvaluateComplianceScript(context);
			this.EvaluatePowerComplianceScript(context);
		}
				
		/// <summary>
		/// With no sources script, only Sources[0] is serialized with BinaryFormatter into
		/// tmpStream. That stream is then compressed into rawStream as an entry named by the key,
		/// and the resulting byte array is sent.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			
			if(this.SourcesScript != null)
				package.AddParameter("Measurement.Secondary.Sources", 0, this.SourcesScript);
			else
				using(MemoryStream rawStream = new MemoryStream())
				{
					using(MemoryStream tmpStream = new MemoryStream())
					{
						BinaryFormatter formatter = new BinaryFormatter();
						
						formatter.Serialize(tmpStream, this.Sources[0]);
						
						// Rewinds so the compressor reads the serialized bytes from the start.
						tmpStream.Position = 0;
						
						new ZipCompressor().Compress(tmpStream, rawStream, "Measurement.Secondary.Sources"); 
					}
					
					package.AddParameter("Measurement.Secondary.Sources", 0, rawStream.ToArray());
				}
			
			if(this.ComplianceScript != null)
				package.AddParameter("Measurement.Secondary.Compliance", 0, this.ComplianceScript);
			else
				package.AddParameter("Measurement.Secondary.Compliance", 0, this.Compliance.Value);

			if(this.PowerComplianceScript != null)
				package.AddParameter("Measurement.Secondary.PowerCompliance", 0, this.PowerComplianceScript);
			else
				package.AddParameter("Measurement.Secondary.PowerCompliance", 0, this.PowerCompliance.Value);
		}
				
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			
			Parameter param_sources = package.Parameters["Measurement.Secondary.Sources"];
			
			if(param_sources != null)
			{
				string sources = default(string);
				
				param_sources.GetValue(ref sources);
				
				// A string value is taken as script text; otherwise the parameter is read as the
				// zipped byte array written by Pack.
				if(sources != null)
				{
					this.SourcesScript = sources;
				}
				else
				{
					byte[] rawVector = new byte[0];
					
					param_sources.GetValue(ref rawVector);
					
					using(MemoryStream rawStream = new MemoryStream(rawVector))
					{
						using(MemoryStream tmpStream = new MemoryStream())
						{
							new ZipCompressor().Decompress(rawStream, "Measurement.Secondary.Sources", tmpStream);
							
							// Rewinds after decompression so the formatter reads from the start.
							tmpStream.Position = 0;
							
							BinaryFormatter formatter = new BinaryFormatter();
							// The binder accepts only the double[] type name and throws
							// SerializationException for any other, so the cast below receives a
							// double[].
							formatter.Binder = new DoubleArrayBinder();
							
							this.Sources =
								new QualifiedDoubleTable 
								(
									(double[])formatter.Deserialize(tmpStream), 
									new QualifiedDouble()
								);
						}
					}
				}
			}
			
			Parameter param_compliance = package.Parameters["Measurement.Secondary.Compliance"];
			
			if(param_compliance != null)
			{
				string complianceScript = default(string);
				double complianceValue = default(double);
				
				param_compliance.GetValue(ref complianceScript);

				if(complianceScript != null)
				{
					this.ComplianceScript = complianceScript;
				}
				else
				{
					// The current compliance is the starting value handed to the by-reference
					// read.
					complianceValue = this.Compliance.Value;
					
					param_compliance.GetValue(ref complianceValue);
					
					this.Compliance = new FullScaleQualifiedDouble(complianceValue);
				}
			}

			Parameter param_powerCompliance = package.Parameters["Measurement.Secondary.PowerCompliance"];
			
			if(param_powerCompliance != null)
			{
				string powerComplianceScript = default(string);
				double powerComplianceValue = default(double);
				
				param_powerCompliance.GetValue(ref powerComplianceScript);
				
				if(powerComplianceScript != null)
				{
					this.PowerComplianceScript = powerComplianceScript;
				}
				else
				{
					powerComplianceValue = this.PowerCompliance.Value;
					
					param_powerCompliance.GetValue(ref powerComplianceValue);
					
					this.PowerCompliance = new FullScaleQualifiedDouble(powerComplianceValue);
				}
			}
		}
		
		/// <summary>
		/// Only the first vector of the evaluated collection is used. For example, a first vector
		/// with values 1e-3 and 2e-3 gives double[] {1e-3, 2e-3} wrapped in a new table; an empty
		/// first vector gives an empty array.
		/// </summary>
		private QualifiedDoubleTable Convert(IQualifiedDoubleVectorCollection source)
		{
			return new QualifiedDoubleTable(GetDoubleArray(source), new QualifiedDouble());
		}
		
		private double[] GetDoubleArray(IQualifiedDoubleVectorCollection source)
		{
			IQualifiedDouble[] tmp = source[0];
			double[] result = new double[tmp.Length];
				
			for(int i = 0; i < result.Length; i++)
				result[i] = tmp[i].Value;
			
			return result;
		}
		
		/// <summary>
		/// Evaluates the script as a numeric vector and stores the converted table in base.Sources,
		/// leaving the script in place; NonNumericVectorScriptException is rethrown unchanged.
		/// </summary>
		private void EvaluateSourcesScript(IScriptContext context)
		{
			if(this.SourcesScript == null)
				return;
			
			try
			{
				base.Sources = Convert(context.EvaluateAsNumericVector(this.SourcesScript));
			}
			catch(NonNumericVectorScriptException)
			{
				throw;
			}
		}
		
		private void EvaluateComplianceScript(IScriptContext context)
		{
			if(this.complianceScript == null)
				return;
			
			try
			{
				base.Compliance = context.EvaluateAsNumeric(this.complianceScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Evaluates the script as a number into base.PowerCompliance; NonNumericScriptException
		/// passes through unchanged.
		/// </summary>
		private void EvaluatePowerComplianceScript(IScriptContext context)
		{
			if(this.powerComplianceScript == null)
				return;
			
			try
			{
				base.PowerCompliance = context.EvaluateAsNumeric(this.powerComplianceScript);
			}
			catch(NonNumericScriptException)
			{
				throw;
			}
		}
		
		private sealed class DoubleArrayBinder : SerializationBinder
		{
			/// <summary>
			/// The exception message names the rejected type so a bad payload can be identified.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if(typeName == typeof(double[]).FullName)
					return typeof(double[]);
				
				throw new SerializationException("Unexpected type in source data: " + typeName);
			}
		}
	}
}
