/*
 * Holds the sweep sources, the compliance and the power compliance of a current list sweep either
 * as values or as scripts, where a non-null script overrides the value. Setting a value property
 * clears its script, while Evaluate runs each script and writes the result through the base
 * property so the script is kept. Pack sends scripts as text and, when the sources are not
 * scripted, sends them as a zipped binary-serialized array. Unpack reverses this and accepts only
 * a double array when deserializing. None of the script or value properties are serialized to XML.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

using Agilent.B1500.Compression.Zip;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Script-enabled implementation of <see cref="ISmuIListSweepSetup"/>.
	/// </summary>
	[XmlRoot("SmuIListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuIListSweepScript : SmuIListSweepSetup, ISmuIListSweepScript
	{
		/// <summary>
		/// Script for the source vector; only the first vector of its result is used, as
		/// GetDoubleArray shows.
		/// </summary>
		private string sourcesScript;
		private string complianceScript;
		private string powerComplianceScript;

		#region Constructor / destructor
		/// <summary>
		/// Creates an instance.
		/// </summary>
		public SmuIListSweepScript() : base(new NullSetupContext(), SmuDescriptor.CreateVirtual())
		{
			// A parameterless instance is built on a null setup context and a virtual SMU
			// descriptor; all three values come from the base class.
			this.sourcesScript = null;
			this.complianceScript = null;
			this.powerComplianceScript = null;
		}
		#endregion

		#region Constructor / destructor -- DEEP-COPY
		/// <summary>
		/// With deep-copy construction support.
		/// </summary>
		/// <param name="x">Source object.</param>
		protected SmuIListSweepScript(SmuIListSweepScript x) : base(x)
		{
			this.sourcesScript = x.sourcesScript;
			this.complianceScript = x.complianceScript;
			this.powerComplianceScript = x.powerComplianceScript;
		}
		#endregion

		#region ISmuListSweepSetup implementation overrides

		/// <summary>
		/// Gets and sets a code value for a vector of sweep source values,
		/// and super-seeds the <see cref="SourcesScript"/> of this object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override QualifiedDoubleTable Sources
		{
			get { return base.Sources; }
			// Goes through SourcesScript, so a fixed table replaces any script at Pack and
			// Evaluate.
			set { base.Sources = value; this.SourcesScript = null; }
		}

		/// <summary>
		/// Gets and sets a script for  a vector of sweep source values.
		/// </summary>
		[XmlIgnore()]
		public string SourcesScript
		{
			get { return this.sourcesScript; }
			set { this.sourcesScript = value; }
		}

		/// <summary>
		/// Gets and sets a code value for a compliance limit,
		/// and super-seeds the <see cref="ComplianceScript"/> of this object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IQualifiedDouble Compliance
		{
			get { return base.Compliance; }
			// Same pattern: an explicit compliance value discards the compliance script.
			set { base.Compliance = value; this.ComplianceScript = null; }
		}
  
		/// <summary>
		/// Gets and sets a script for a compliance limit. 
		/// </summary>
		[XmlIgnore()]
		public string ComplianceScript
		{
			get { return this.complianceScript; }
			set { this.complianceScript = value; }
		}

		/// <summary>
		/// Gets and sets a code value for a power compliance limit,
		/// and super-seeds the <see cref="PowerComplianceScript"/> of this object.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IQualifiedDouble PowerCompliance
		{
			get { return base.PowerCompliance; }
			set { base.PowerCompliance = value; this.PowerComplianceScript = null; }
		}
  
		/// <summary>
		/// Gets and sets a script for a power compliance limit. 
		/// </summary>
		[XmlIgnore()]
		public string PowerComplianceScript
		{
			get { return this.powerComplianceScript; }
			set
			{
				// The text is kept as a script only when ParseAsPowerCompliance rejects it with
				// ArgumentException; text the parse accepts is not stored, so any current script
				// stays unchanged.
				try
				{
					// check this is a scalar value or +8888
					ParseAsPowerCompliance(value); 
				}
				catch (ArgumentException)
				{
					this.powerComplianceScript = value;
				}
			}
		}
		#endregion

		#region IClonable implementation
		public override object Clone()
		{
			return new SmuIListSweepScript(this);
		}
		#endregion

		#region ISmuIListSweepSetupScript implementation

		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			// Each result is written as soon as it is computed, so an exception from a later
			// script leaves the earlier results already applied to the base properties.
			EvaluateSourcesScript(context);
			EvaluateComplianceScript(context);
			EvaluatePowerComplianceScript(context);
		}
		#endregion

		#region IPackable implementation
		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			if (this.SourcesScript != null)
			{
				package.AddParameter("Measurement.Primary.Sources", index, this.SourcesScript);
			}
			else
			{
				byte[] compressedData = new byte[0];

				// The sources are binary-serialized and then zipped as one entry named like the
				// parameter; Unpack looks the entry up by that same name.
				using (MemoryStream compSourceStream = new MemoryStream())
				{
					using (MemoryStream sourceStream = new MemoryStream())
					{
						BinaryFormatter formatter = new BinaryFormatter();
						// Only element 0 of the table is packed, and Unpack accepts nothing but a
						// double array, so that element must serialize as double[].
						formatter.Serialize(sourceStream, this.Sources[0] );
						// Rewinds so the compressor reads the serialized bytes from the start
						// rather than from the end of the stream.
						sourceStream.Position = 0;
						new ZipCompressor().Compress(sourceStream, compSourceStream, "Measurement.Primary.Sources");
					}
					compressedData = compSourceStream.ToArray();                    
				}

				package.AddParameter("Measurement.Primary.Sources", index, compressedData);
			}
			// The script comes first and the numeric value otherwise; the same rule applies to the
			// power compliance below.
			if (this.ComplianceScript != null)
			{
				package.AddParameter("Measurement.Primary.Compliance", index, this.ComplianceScript);
			}
			else
			{
				package.AddParameter("Measurement.Primary.Compliance", index, this.Compliance.Value);
			}
			if (this.PowerComplianceScript != null)
			{
				package.AddParameter("Measurement.Primary.PowerCompliance", index, this.PowerComplianceScript);
			}
			else
			{
				package.AddParameter("Measurement.Primary.PowerCompliance", index, this.PowerCompliance.Value);
			}
		}

		/// <simdoc/>
		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			Parameter p1 = package.Parameters["Measurement.Primary.Sources", index];
			if (p1 != null)
			{
				string sourcesScript = null;
				// The parameter is read first as text; a null result means it was packed as data,
				// which for the sources is the zipped byte array.
				p1.GetValue(ref sourcesScript);
				if (sourcesScript != null)
				{
					this.SourcesScript = sourcesScript;
				}
				else
				{
					byte[] compressedArray = new byte[0];
					p1.GetValue(ref compressedArray);
					using (MemoryStream compressedSourceStream = new MemoryStream(compressedArray))
					{

						using (MemoryStream sourceStream = new MemoryStream())
						{
							// The entry name must match the one Pack used when compressing.
							new ZipCompressor().Decompress(compressedSourceStream, "Measurement.Primary.Sources", sourceStream);
							sourceStream.Position = 0;
							BinaryFormatter formatter = new BinaryFormatter();
							// The binder limits deserialization to double[], so any other type in
							// the stream throws SerializationException instead of being created.
							formatter.Binder = new SourceArrayBinder();
							double[] sourceArray = (double[])formatter.Deserialize(sourceStream);
							// Assigning through Sources also clears SourcesScript; the table is
							// built with a new QualifiedDouble as its second argument, as Convert
							// does.
							this.Sources = new QualifiedDoubleTable(sourceArray,new QualifiedDouble());                     
						}
					}
				}
			}
			Parameter p2 = package.Parameters["Measurement.Primary.Compliance", index];
			if (p2 != null)
			{
				string complianceScript = null;
				p2.GetValue(ref complianceScript);
				if (complianceScript != null)
				{
					this.ComplianceScript = complianceScript;
				}
				else
				{
					// The current value is kept if GetValue does not write c; assigning Compliance
					// then clears ComplianceScript.
					double c = this.Compliance.Value;
					p2.GetValue(ref c);
					this.Compliance = new FullScaleQualifiedDouble(c);
				}
			}
			Parameter p3 = package.Parameters["Measurement.Primary.PowerCompliance", index];
			if (p3 != null)
			{
				string powerComplianceScript = null;
				p3.GetValue(ref powerComplianceScript);
				if (powerComplianceScript != null)
				{
					// Goes through the filtering setter, so text that parses as a power compliance
					// value is not kept as a script.
					this.PowerComplianceScript = powerComplianceScript;
				}
				else
				{
					double pc = this.PowerCompliance.Value;
					p3.GetValue(ref pc);
					// Assigning PowerCompliance routes through its own setter, which passes null
					// to PowerComplianceScript.
					this.PowerCompliance = new FullScaleQualifiedDouble(pc);
				}
			}
		}
		#endregion
		#region Implementation / backing methods / Evaluate(IScriptContext)

		QualifiedDoubleTable Convert(IQualifiedDoubleVectorCollection source)
		{
			return new QualifiedDoubleTable(GetDoubleArray(source), new QualifiedDouble());
		}

		/// <summary>
		/// Given vectors [1, 2, 3] and [4, 5], the result is [1, 2, 3]; later vectors are dropped
		/// and each element keeps only its Value.
		/// </summary>
		double[] GetDoubleArray(IQualifiedDoubleVectorCollection source)
		{
			// Get values of the first channel or so.
			IQualifiedDouble[] qdvc = source[0];
			double[] targetArray = new double[qdvc.Length];
			for (int ii = 0; ii < targetArray.Length; ++ii)
				targetArray[ii] = qdvc[ii].Value;
			return targetArray;
		}

		private void EvaluateSourcesScript(IScriptContext context)
		{
			if (this.sourcesScript != null)
			{
				try
				{
					// Writes to base.Sources so this class's setter does not clear sourcesScript.
					base.Sources = Convert(context.EvaluateAsNumericVector(this.sourcesScript));
				}
				catch (NonNumericVectorScriptException)
				{
					// Rethrown unchanged, so the caller of Evaluate sees the original vector
					// error.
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
					// Written to the base property so the compliance script stays for the next
					// evaluation.
					base.Compliance = context.EvaluateAsNumeric(this.complianceScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}

		private void EvaluatePowerComplianceScript(IScriptContext context)
		{
			if (this.powerComplianceScript != null)
			{
				try
				{
					// Like the other two, the result goes to the base property and bypasses the
					// setter that would clear the script.
					base.PowerCompliance = context.EvaluateAsNumeric(this.powerComplianceScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}
		#endregion

		/// <summary>
		/// Restricts deserialization of packed source values to an array of doubles.
		/// </summary>
		private sealed class SourceArrayBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the type name is compared, so the assembly name recorded in the stream does
				// not matter.
				if (typeName == typeof(double[]).FullName)
				{
					return typeof(double[]);
				}
				// Any other type aborts Unpack before a value is assigned to Sources.
				throw new SerializationException("Unexpected type in packed sources: " + typeName);
			}
		}
	}
}
