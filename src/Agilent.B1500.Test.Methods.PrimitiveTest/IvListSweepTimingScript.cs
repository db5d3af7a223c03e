/*
 * Holds the list sweep hold time and delay settings, where each value can be given either as a
 * number or as a script text that is turned into a number later. Setting a numeric property
 * through its public setter clears the matching script, while Evaluate writes the evaluated result
 * through the base setter so the script stays. Pack writes the script text when one is set and
 * otherwise the value, with the delay table row serialized by BinaryFormatter and zipped. Unpack
 * reads the same keys back, taking text as a script and anything else as a value.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("IvListSweepTimingScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class IvListSweepTimingScript : IvListSweepTimingSetup, IIvListSweepTimingScript
    {
        /// <summary>
        /// A null script means the numeric value held by the base class is the one in force.
        /// </summary>
        private string holdTimeScript;
        private string delayTimeScript;
        private string delayTimeSclrScript;

        /// <summary>
        /// Creates a IvListSweepTimingSetup instance using the given setup context.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTimingScript()
            : base(new NullSetupContext())
        {
            // With no scripts, Pack writes the base class's numeric values.
            holdTimeScript = null;
            delayTimeScript = null;
            delayTimeSclrScript = null;
        }

        /// <summary>
        /// Creates a IvListSweepTimingScript instance using the given IvListSweepTimingScript object.
        /// </summary>
        /// <param name="x">The IvListSweepTimingScript object.</param>
        /// <stereotype>constructor</stereotype>
        protected IvListSweepTimingScript(IvListSweepTimingScript x) : base(x)
        {
            // Copying the string references is enough because strings are immutable.
            this.holdTimeScript = x.holdTimeScript;
            this.delayTimeScript = x.delayTimeScript;
            this.delayTimeSclrScript = x.delayTimeSclrScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble HoldTime
        {
            get { return base.HoldTime; }
            set
            {
                base.HoldTime = value;
                // A directly assigned number replaces any script, so later Pack writes this value
                // instead of the old text.
                holdTimeScript = null;
            }
        }
        [XmlIgnore]
        public string HoldTimeScript
        {
            get { return holdTimeScript; }
            // Setting a script leaves the numeric value as is until Evaluate runs.
            set { holdTimeScript = value; }
        }

        [XmlIgnore]
        public override QualifiedDoubleTable DelayTime
        {
            get { return base.DelayTime; }
            set
            {
                base.DelayTime = value;
                // Same rule as HoldTime: assigning a table drops the delay script.
                delayTimeScript = null;
            }
        }
        [XmlIgnore]
        public string DelayTimeScript
        {
            get { return delayTimeScript; }
            set { delayTimeScript = value; }
        }

        /// <summary>
        /// Gets or sets the delay time scalar.
        /// </summary>
        /// <arg name="value">The delay time scalar value to be set.</arg>
        public override IQualifiedDouble DelayTimeSclr
        {
            get { return base.DelayTimeSclr; }
            set
            {
                base.DelayTimeSclr = value;
                // Assigning a scalar drops its script.
                delayTimeSclrScript = null;
            }
        }
        public string DelayTimeSclrScript
        {
            get { return delayTimeSclrScript; }
            set { delayTimeSclrScript = value; }
        }

        /// <summary>
        /// Create a clone object of the IvListSweepTimingScript type.
        /// </summary>
        /// <returns>A new clone object.</returns>
        /// <stereotype>creational</stereotype>
        public override object Clone()
        {
            return new IvListSweepTimingScript(this);
        }

        /// <summary>
        /// Evaluates the IvListSweepTimingScript with given script context.
        /// </summary>
        /// <param name="context">The given script context.</param>
        /// <exception cref="Agilent.B1500.Test.Methods.ServiceInterface.NonNumericScriptException">
        /// </exception>
        /// <stereotype>operation</stereotype>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            // Hold is evaluated first; if its script throws, the delay script is not evaluated.
            EvaluateHoldTimeScript(context);
            EvaluateDelayTimeScript(context);
        }

        /// <summary>
        /// Pack the IvListSweepTimingScript setup information to the given transport object.
        /// If you have a content, it will be overwritten.
        /// </summary>
        /// <param name="container">The transport container to receive the content.</param>
        /// <stereotype>operation</stereotype>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            // A script takes precedence over the number; without one only HoldTime.Value is
            // written, so its qualifier is not packed.
            if (HoldTimeScript != null)
            {
                package.AddParameter(
                    IvListSweepTestSetupTransportTraits.Measurement.Timing.Hold, 0, HoldTimeScript);
            }
            else
            {
                package.AddParameter(
                    IvListSweepTestSetupTransportTraits.Measurement.Timing.Hold, 0, HoldTime.Value);
            }

            if (DelayTimeScript != null)
            {
                package.AddParameter(
                    IvListSweepTestSetupTransportTraits.Measurement.Timing.Delay, 0, DelayTimeScript);
            }
            else
            {
                using (MemoryStream targetStream = new MemoryStream())
                {
                    using (MemoryStream originStream = new MemoryStream())
                    {
                        try
                        {
                            // Only row 0 of the delay table is serialized, and Unpack casts it
                            // back to double[], so that row must serialize as a double array.
                            new BinaryFormatter().Serialize(originStream, DelayTime[0]);
                            // Rewinds so the compressor reads the serialized bytes from the start;
                            // otherwise it would read nothing.
                            originStream.Position = 0;
                            // The Delay key doubles as the zip entry name, and Unpack must
                            // decompress under the same name.
                            new ZipCompressor().Compress(originStream, targetStream, IvListSweepTestSetupTransportTraits.Measurement.Timing.Delay);
                        }
                        catch (SerializationException e)
                        {
                            e.ToString();
                            // Rethrows with the original stack trace.
                            throw;
                        }
                        finally
                        {
                        }
                    }
                    package.AddParameter(IvListSweepTestSetupTransportTraits.Measurement.Timing.Delay, 0, targetStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Unpack the IvListSweepTimingScript setup information from a given transport object.
        /// </summary>
        /// <param name="container">The transport to be unpacked.</param>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            Parameter holdTime = package.Parameters[IvListSweepTestSetupTransportTraits.Measurement.Timing.Hold];
            // When the key is absent, the lookup result is null and HoldTime and its script are
            // left unchanged.
            if (holdTime != null)
            {
                String str = null;
                // A null str after this call is taken to mean the parameter is not text, which
                // tells a number from a script.
                holdTime.GetValue(ref str);
                if (str != null)
                {
                    // Only the script is stored; the numeric value is updated when Evaluate runs.
                    HoldTimeScript = str;
                }
                else
                {
                    // Prefilled with the current value so it stays as the fallback if GetValue
                    // does not write it.
                    double value = HoldTime.Value;
                    holdTime.GetValue(ref value);
                    // Goes through the public setter, which also clears any earlier hold script.
                    HoldTime = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter delayTime = package.Parameters[IvListSweepTestSetupTransportTraits.Measurement.Timing.Delay];
            if (delayTime != null)
            {
                string str = null;
                delayTime.GetValue(ref str);

                if (str != null)
                {
                    DelayTimeScript = str;
                }
                else
                {
                    // Starts from an empty array that GetValue fills with the zipped bytes written
                    // by Pack.
                    byte[] buf = new byte[0];
                    delayTime.GetValue(ref buf);
                    using (MemoryStream originStream = new MemoryStream(buf))
                    {
                        using (MemoryStream targetStream = new MemoryStream())
                        {
                            new ZipCompressor().Decompress(originStream, IvListSweepTestSetupTransportTraits.Measurement.Timing.Delay, targetStream);
                            targetStream.Position = 0;
                            // The binder allows only double[], and the result is cast to it and
                            // wrapped as a new table through the setter that clears the delay
                            // script.
                            this.DelayTime = new QualifiedDoubleTable(
                                (double[])(new BinaryFormatter { Binder = new DelayTimeBinder() }.Deserialize(targetStream)), new QualifiedDouble());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first vector is used; for a source whose first vector holds 0.001 and 0.002,
        /// the table gets {0.001, 0.002} and the qualifiers are dropped.
        /// </summary>
        private QualifiedDoubleTable Convert(IQualifiedDoubleVectorCollection source)
        {
            return new QualifiedDoubleTable(this.GetDoubleArray(source), new QualifiedDouble());
        }

        private double[] GetDoubleArray(IQualifiedDoubleVectorCollection source)
        {
            IQualifiedDouble[] src = source[0];
            double[] dest = new double[src.Length];
            for (int index = 0; index < dest.Length; ++index)
            {
                dest[index] = src[index].Value;
            }
            return dest;
        }

        private void EvaluateHoldTimeScript(IScriptContext context)
        {
            // No script means the current HoldTime stands.
            if (holdTimeScript == null) return;

            try
            {
                // Writes through base so the public setter does not clear holdTimeScript, and the
                // script can be evaluated again.
                base.HoldTime = context.EvaluateAsNumeric(holdTimeScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        private void EvaluateDelayTimeScript(IScriptContext context)
        {
            if (delayTimeScript == null) return;

            try
            {
                // Also bypasses the public setter to keep delayTimeScript; only the first vector
                // of the script result is used.
                base.DelayTime = this.Convert(context.EvaluateAsNumericVector(delayTimeScript));
            }
            catch (NonNumericVectorScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Restricts deserialized delay time data to an array of doubles.
        /// </summary>
        private sealed class DelayTimeBinder : SerializationBinder
        {
            /// <summary>
            /// The assembly name is ignored and only the type name must be that of double[]; any
            /// other type stops deserialization with SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(double[]).FullName)
                {
                    return typeof(double[]);
                }
                throw new SerializationException("Unexpected type in delay time data: " + typeName);
            }
        }
    }
}
