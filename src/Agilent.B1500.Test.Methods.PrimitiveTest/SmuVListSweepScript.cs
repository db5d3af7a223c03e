/*
 * Adds script support to a voltage list sweep setup. The source list, the compliance and the power
 * compliance can each be a fixed setting in the base setup or script text. The list script is
 * evaluated to a numeric vector collection whose first vector becomes the sources table, while the
 * other two scripts evaluate to single numbers. Results go straight into the base properties so
 * the scripts stay. Pack writes a fixed source list as a compressed binary stream of its first
 * vector, and Unpack accepts that stream only if it decodes to a double array.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.Test.Methods.ServiceInterface;



namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// The script properties here carry XmlIgnore, the same as the numeric overrides.
    /// </summary>
    [XmlRoot("SmuVListSweepScript",
             Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVListSweepScript :
        SmuVListSweepSetup,
        ISmuVListSweepScript
    {
        /// <summary>
        /// Builds the base setup from a NullSetupContext and SmuDescriptor.CreateVirtual() instead
        /// of a caller-supplied context and descriptor, then starts with no scripts.
        /// </summary>
        public SmuVListSweepScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual())
        {
            this.sourcesScript = null;
            this.complianceScript = null;
            this.powerComplianceScript = null;
        }

        /// <summary>
        /// Copy constructor used by Clone; the script strings are copied alongside the base state.
        /// </summary>
        protected SmuVListSweepScript(SmuVListSweepScript x)
            : base(x)
        {
            this.sourcesScript = x.sourcesScript;
            this.complianceScript = x.complianceScript;
            this.powerComplianceScript = x.powerComplianceScript;
        }

        [XmlIgnore]
        public override QualifiedDoubleTable Sources
        {
            // Assigning a fixed table clears the sources script through the property.
            // EvaluateSourcesScript writes base.Sources instead, so the script is kept.
            set
            {
                base.Sources = value;
                this.SourcesScript = null;
            }

            get
            {
                return base.Sources;
            }
        }

        [XmlIgnore]
        public string SourcesScript
        {
            set
            {
                this.sourcesScript = value;
            }

            get
            {
                return this.sourcesScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            set
            {
                base.Compliance = value;
                this.ComplianceScript = null;
            }

            get
            {
                return base.Compliance;
            }
        }

        [XmlIgnore]
        public string ComplianceScript
        {
            set
            {
                this.complianceScript = value;
            }

            get
            {
                return this.complianceScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble PowerCompliance
        {
            set
            {
                base.PowerCompliance = value;
                this.PowerComplianceScript = null;
            }

            get
            {
                return base.PowerCompliance;
            }
        }

        [XmlIgnore]
        public string PowerComplianceScript
        {
            // Only text that ParseAsPowerCompliance rejects with ArgumentException is kept as a
            // script; accepted text is not stored in the field by this setter. Null also goes
            // through the parser first.
            set
            {
                try
                {
                    base.ParseAsPowerCompliance(value);
                }
                catch (ArgumentException)
                {
                    this.powerComplianceScript = value;
                }
            }

            get
            {
                return this.powerComplianceScript;
            }
        }
        public override object Clone()
        {
            return new SmuVListSweepScript(this);
        }

        #region << IScript interface implementation >>

        /// <summary>
        /// Runs sources, then compliance, then power compliance, skipping any unset script. A
        /// non-numeric result raises an exception that stops the remaining steps, while earlier
        /// results stay applied.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            this.EvaluateSourcesScript(context);
            this.EvaluateComplianceScript(context);
            this.EvaluatePowerComplianceScript(context);
        }

        #endregion

        #region << IPackableItem interface implementation >>

        /// <summary>
        /// Each key gets one form at the given index: script text when set, otherwise the numeric
        /// data. Only the first vector of the sources table is packed.
        /// </summary>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            if (this.SourcesScript != null)
            {
                package.AddParameter("Measurement.Primary.Sources", index, this.SourcesScript);
            }
            else
            {
                // The first source vector is serialized with BinaryFormatter into inStream. The
                // stream is rewound so the compressor reads from the start, then compressed into
                // outStream as an entry named after the parameter key. Unpack decompresses using
                // that same entry name.
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (MemoryStream inStream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(inStream, base.Sources[0]);

                        inStream.Position = 0;

                        ZipCompressor compressor = new ZipCompressor();
                        compressor.Compress(
                            inStream,
                            outStream,
                            "Measurement.Primary.Sources");
                    }

                    package.AddParameter("Measurement.Primary.Sources", index, outStream.ToArray());
                }
            }

            if (this.ComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.Compliance", index, this.ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Compliance", index, base.Compliance.Value);
            }

            if (this.PowerComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, this.PowerComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, base.PowerCompliance.Value);
            }
        }

        /// <summary>
        /// A missing key leaves that setting unchanged. For a present key the text form is tried
        /// first, and a non-null result is taken as the script.
        /// </summary>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            Parameter sources = package.Parameters["Measurement.Primary.Sources", index];
            if (sources != null)
            {
                string scriptText = null;
                sources.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.SourcesScript = scriptText;
                }
                else
                {
                    // The bytes are decompressed from the entry name used in Pack and rewound
                    // before deserializing. DoubleArrayBinder makes deserialization fail with
                    // SerializationException unless the stream names double[]. The resulting array
                    // is wrapped as a table with a new QualifiedDouble.
                    byte[] signature = new byte[0];
                    sources.GetValue(ref signature);

                    using (MemoryStream inStream = new MemoryStream(signature))
                    {
                        using (MemoryStream outStream = new MemoryStream())
                        {
                            ZipCompressor compressor = new ZipCompressor();
                            compressor.Decompress(
                                inStream,
                                "Measurement.Primary.Sources",
                                outStream);

                            outStream.Position = 0;

                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Binder = new DoubleArrayBinder();
                            double[] vector = (double[])formatter.Deserialize(outStream);
                            this.Sources = new QualifiedDoubleTable(vector, new QualifiedDouble());
                        }
                    }
                }
            }

            Parameter compliance = package.Parameters["Measurement.Primary.Compliance", index];
            if (compliance != null)
            {
                string scriptText = null;
                compliance.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.ComplianceScript = scriptText;
                }
                else
                {
                    // Seeded with the current value, so that value stays if GetValue leaves the
                    // variable untouched. Assigning through the override clears the compliance
                    // script.
                    double value = base.Compliance.Value;
                    compliance.GetValue(ref value);
                    this.Compliance = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter powerCompliance = package.Parameters["Measurement.Primary.PowerCompliance", index];
            if (powerCompliance != null)
            {
                string scriptText = null;
                powerCompliance.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.PowerComplianceScript = scriptText;
                }
                else
                {
                    double value = base.PowerCompliance.Value;
                    powerCompliance.GetValue(ref value);
                    // The numeric power compliance is assigned through the override, which clears
                    // any power compliance script; no out-of-range substitution is tried here.
                    this.PowerCompliance = new FullScaleQualifiedDouble(value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Wraps the first vector of an evaluated collection as a table. For example, a first
        /// vector of 0.1, 0.2 and 0.5 becomes a three-entry table with those values, and any
        /// further vectors are ignored.
        /// </summary>
        private QualifiedDoubleTable Convert(IQualifiedDoubleVectorCollection source)
        {
            return new QualifiedDoubleTable(this.GetDoubleArray(source), new QualifiedDouble());
        }

        /// <summary>
        /// Copies only the Value of each entry in source[0] into a new array of the same length; an
        /// empty first vector gives an empty array.
        /// </summary>
        private double[] GetDoubleArray(IQualifiedDoubleVectorCollection source)
        {
            IQualifiedDouble[] vector = source[0];
            double[] vectorValues = new double[vector.Length];
            for (int i = 0; i < vectorValues.Length; i++)
            {
                vectorValues[i] = vector[i].Value;
            }
            return vectorValues;
        }

        /// <summary>
        /// Evaluates the script as a vector rather than a single number and stores the result
        /// through base.Sources so the script survives. NonNumericVectorScriptException reaches the
        /// caller of Evaluate.
        /// </summary>
        private void EvaluateSourcesScript(IScriptContext context)
        {
            if (this.sourcesScript == null)
            {
                return;
            }

            try
            {
                base.Sources = this.Convert(context.EvaluateAsNumericVector(this.sourcesScript));
            }
            catch (NonNumericVectorScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as the sources script, but the script must give a single number.
        /// </summary>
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
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern for the power compliance script, writing base.PowerCompliance so the script
        /// is kept.
        /// </summary>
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
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Restricts what BinaryFormatter may create when unpacking sources. Only a type whose full
        /// name matches double[] is bound, whatever the assembly name, and any other type stops
        /// deserialization with SerializationException.
        /// </summary>
        private sealed class DoubleArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(double[]).FullName)
                {
                    return typeof(double[]);
                }

                throw new SerializationException("Unexpected type in sources data.");
            }
        }

        /// <summary>
        /// Script text for each setting; null means the base setup's value is used.
        /// </summary>
        private string sourcesScript;
        private string complianceScript;
        private string powerComplianceScript;
    }
}
