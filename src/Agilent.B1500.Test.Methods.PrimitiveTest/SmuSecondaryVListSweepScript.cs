/*
 * Holds the voltage list of a secondary-channel list sweep, with its compliance and power
 * compliance, each either as numbers in the base setup or as script text for later evaluation.
 * Numeric setters clear the matching script. Evaluate writes script results through the base
 * properties, so the scripts stay stored. Pack writes each setting under a fixed key as script
 * text or as a value; the source list is binary-serialized and zip-compressed into a byte array.
 * Unpack reverses this, and its binder lets only a double array and doubles through
 * deserialization.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
   using System;
   using System.IO;
   using System.Runtime.Serialization.Formatters.Binary;
   using System.Xml.Serialization;

   using Agilent.B1500.Compression.Zip;

   using DataLib = Agilent.B1500.DataModels;
   using PrimLib = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
   using ScriptLib = Agilent.B1500.Test.Methods.ServiceInterface;
   using SerialLib = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
   using TransportLib = Agilent.B1500.Transport;

   using Ser = System.Runtime.Serialization;

   /// <summary>
   /// Every property declared in this class is marked XmlIgnore, so XML serialization carries none
   /// of them, scripts included.
   /// </summary>
   [XmlRoot("SmuSecondaryVListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
   public class SmuSecondaryVListSweepScript :
         PrimLib.SmuSecondaryVListSweepSetup,
         SerialLib.ISmuSecondaryVListSweepScript
   {
      // constructors

      public SmuSecondaryVListSweepScript()
      {
         this.sourcesScript = null;
         this.complianceScript = null;
         this.powerComplianceScript = null;
      }

      /// <summary>
      /// Used by Clone. The base part is built from x by the base copy constructor, and the three
      /// script strings are copied here.
      /// </summary>
      protected SmuSecondaryVListSweepScript(SmuSecondaryVListSweepScript x)
         : base(x)
      {
         this.sourcesScript = x.sourcesScript;
         this.complianceScript = x.complianceScript;
         this.powerComplianceScript = x.powerComplianceScript;
      }

      // public properties

      [XmlIgnore]
      public override DataLib.QualifiedDoubleTable Sources
      {
         get
         {
            return base.Sources;
         }
         set
         {
            base.Sources = value;
            // A table set here becomes the value that is packed and kept by Evaluate; a stored
            // sources script is dropped.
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
      public override DataLib.IQualifiedDouble Compliance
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
      public override DataLib.IQualifiedDouble PowerCompliance
      {
         get
         {
            return base.PowerCompliance;
         }
         set
         {
            base.PowerCompliance = value;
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
            // As in the current-sweep script, text is stored only when base.ParseAsPowerCompliance
            // rejects it with ArgumentException.
            try
            {
               base.ParseAsPowerCompliance(value);
            }
            catch (ArgumentException)
            {
               this.powerComplianceScript = value;

               return;
            }
         }
      }

      // IIndependent

      public override object Clone()
      {
         return new SmuSecondaryVListSweepScript(this);
      }

      // IScript

      public void Evaluate(IScriptContext context)
      {
         Throw.ForNull(context);

         // The sources script runs first, then compliance, then power compliance. An exception
         // stops the later ones, and results already written stay in the base.
         this.EvaluateSourcesScript(context);
         this.EvaluateComplianceScript(context);
         this.EvaluatePowerComplianceScript(context);
      }

      // IPackable

      public void Pack(TransportLib.IParameterPack package)
      {
         Throw.ForNull(package);

         if (this.SourcesScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Sources",
                  DataModels.ParameterType.Normal,
                  this.SourcesScript);
         }
         else
         {
            // The inner stream holds the serialized object, and the outer stream receives the zip
            // output. Only the outer stream's bytes are packed.
            using (MemoryStream packageData = new MemoryStream())
            {
               using (MemoryStream buffer = new MemoryStream())
               {
                  BinaryFormatter f = new BinaryFormatter();
                  // Only Sources[0] is serialized. Unpack casts the deserialized object to
                  // double[] and its binder admits only double[] and double, so the object written
                  // here must be of those types for the round trip.
                  f.Serialize(buffer, ((PrimLib.SmuSecondaryListSweepSetup)this).Sources[0]);

                  // Serialize leaves the position at the end. Rewinding lets the compressor read
                  // the bytes just written.
                  buffer.Position = 0;

                  ZipCompressor compressor = new ZipCompressor();
                  // The key is also the entry name inside the zip, and Unpack passes the same name
                  // to Decompress.
                  compressor.Compress(buffer, packageData, "Measurement.Secondary.Sources");
               }

               package.AddParameter(
                     "Measurement.Secondary.Sources",
                     DataModels.ParameterType.Normal,
                     packageData.ToArray());
            }
         }

         if (this.ComplianceScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Compliance",
                  DataModels.ParameterType.Normal,
                  this.ComplianceScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.Compliance",
                  DataModels.ParameterType.Normal,
                  ((PrimLib.SmuSecondaryListSweepSetup)this).Compliance.Value);
         }

         if (this.PowerComplianceScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.PowerCompliance",
                  DataModels.ParameterType.Normal,
                  this.PowerComplianceScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.PowerCompliance",
                  DataModels.ParameterType.Normal,
                  ((PrimLib.SmuSecondaryListSweepSetup)this).PowerCompliance.Value);
         }
      }

      public void Unpack(TransportLib.IParameterPack package)
      {
         Throw.ForNull(package);

         // A missing key leaves the current sources untouched.
         TransportLib.Parameter sources = package.Parameters["Measurement.Secondary.Sources"];
         if (sources != null)
         {
            string scriptValue = null;
            sources.GetValue(ref scriptValue);

            if (scriptValue != null)
            {
               this.SourcesScript = scriptValue;
            }
            else
            {
               // The empty array seeds the by-ref read of the packed bytes.
               byte[] packedData = new byte[] { };
               sources.GetValue(ref packedData);

               using (MemoryStream packageData = new MemoryStream(packedData))
               {
                  using (MemoryStream buffer = new MemoryStream())
                  {
                     ZipCompressor compressor = new ZipCompressor();
                     compressor.Decompress(packageData, "Measurement.Secondary.Sources", buffer);

                     // Decompress leaves the position at the end of the written data. Rewinding
                     // lets Deserialize start at the first byte.
                     buffer.Position = 0;

                     BinaryFormatter f = new BinaryFormatter();
                     // With this binder, any type name in the stream other than double[] or double
                     // makes Deserialize throw SerializationException.
                     f.Binder = new DoubleArrayBinder();
                     ((PrimLib.SmuSecondaryListSweepSetup)this).Sources = new DataLib.QualifiedDoubleTable((double[])f.Deserialize(buffer), new DataLib.QualifiedDouble());
                  }
               }
            }
         }

         {
            TransportLib.Parameter compliance = package.Parameters["Measurement.Secondary.Compliance"];
            if (compliance != null)
            {
               string scriptValue = null;
               compliance.GetValue(ref scriptValue);

               if (scriptValue != null)
               {
                  this.ComplianceScript = scriptValue;
               }
               else
               {
                  double normalValue = ((PrimLib.SmuSecondaryListSweepSetup)this).Compliance.Value;
                  compliance.GetValue(ref normalValue);
                  ((PrimLib.SmuSecondaryListSweepSetup)this).Compliance = new DataLib.FullScaleQualifiedDouble(normalValue);
               }
            }
         }

         {
            TransportLib.Parameter powerCompliance = package.Parameters["Measurement.Secondary.PowerCompliance"];
            if (powerCompliance != null)
            {
               string scriptValue = null;
               powerCompliance.GetValue(ref scriptValue);

               if (scriptValue != null)
               {
                  this.PowerComplianceScript = scriptValue;

                  // Power compliance is handled last, so this return leaves no other key unread.
                  return;
               }

               // A packed number that the base setter rejects is not caught here, so its exception
               // leaves Unpack.
               double normalValue = ((PrimLib.SmuSecondaryListSweepSetup)this).PowerCompliance.Value;
               powerCompliance.GetValue(ref normalValue);
               ((PrimLib.SmuSecondaryListSweepSetup)this).PowerCompliance = new DataLib.FullScaleQualifiedDouble(normalValue);
            }
         }
      }

      private DataLib.QualifiedDoubleTable Convert(DataLib.IQualifiedDoubleVectorCollection source)
      {
         return new DataLib.QualifiedDoubleTable(
               this.GetDoubleArray(source),
               new DataLib.QualifiedDouble());
      }

      /// <summary>
      /// Only the first vector of the collection is read, and each element's Value is copied,
      /// dropping its qualifier. For example, a first vector holding 0, 0.5 and 1.0 gives {0, 0.5,
      /// 1.0}, and any further vectors are ignored.
      /// </summary>
      private double[] GetDoubleArray(DataLib.IQualifiedDoubleVectorCollection source)
      {
         DataLib.IQualifiedDouble[] result = source[0];

         double[] s = new double[result.Length];
         for (int i = 0; i < s.Length; ++i)
         {
            s[i] = result[i].Value;
         }

         return s;
      }

      // internal members

      private void EvaluateSourcesScript(IScriptContext context)
      {
         if (this.sourcesScript == null)
         {
            return;
         }

         try
         {
            // Assigning through base.Sources skips this class's override, so the sources script
            // stays stored after evaluation.
            base.Sources = this.Convert(context.EvaluateAsNumericVector(this.sourcesScript));
         }
         catch (ScriptLib.NonNumericVectorScriptException)
         {
            throw;
         }
      }

      private void EvaluateComplianceScript(IScriptContext context)
      {
         if (this.complianceScript == null)
         {
            return;
         }

         try
         {
            base.Compliance = context.EvaluateAsNumeric(this.complianceScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      private void EvaluatePowerComplianceScript(IScriptContext context)
      {
         if (this.powerComplianceScript == null)
         {
            return;
         }

         try
         {
            base.PowerCompliance = context.EvaluateAsNumeric(this.powerComplianceScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      // only lets the packed source values through deserialization
      private sealed class DoubleArrayBinder : Ser.SerializationBinder
      {
         /// <summary>
         /// The match is on the exact full names "System.Double[]" and "System.Double";
         /// assemblyName is not checked.
         /// </summary>
         public override Type BindToType(string assemblyName, string typeName)
         {
            if (typeName == typeof(double[]).FullName)
            {
               return typeof(double[]);
            }

            if (typeName == typeof(double).FullName)
            {
               return typeof(double);
            }

            throw new Ser.SerializationException("Unexpected type in packed sources: " + typeName);
         }
      }

      /// <summary>
      /// Each field holds the script text for one setting, or null while the base value is used for
      /// packing.
      /// </summary>
      private string sourcesScript;
      private string complianceScript;
      private string powerComplianceScript;
   }
}
