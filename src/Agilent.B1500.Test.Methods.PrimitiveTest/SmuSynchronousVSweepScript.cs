/*
 * Adds script support to a synchronous voltage sweep setup. Four numeric settings (offset, ratio,
 * compliance and power compliance) can each hold a fixed value in the base setup or script text.
 * Assigning a value through an overridden property clears the matching script. Evaluate runs every
 * non-null script through an IScriptContext and writes the result straight into the base property,
 * so the script is kept. Pack writes each setting under a fixed Measurement.Synchronous key, as
 * script text when a script is set and as the number otherwise; Unpack reverses this, trying text
 * first.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Compression.Zip;



namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// The numeric overrides below carry XmlIgnore while the script string properties do not.
    /// </summary>
    [XmlRoot("SmuSynchronousVSweepScript",
             Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuSynchronousVSweepScript :
        SmuSynchronousVSweepSetup,
        ISmuSynchronousVSweepScript
    {
        /// <summary>
        /// Starts with no scripts, so every setting uses the base setup's numeric value until a
        /// script is assigned.
        /// </summary>
        public SmuSynchronousVSweepScript()
        {
            this.offsetScript = null;
            this.ratioScript = null;
            this.complianceScript = null;
            this.powerComplianceScript = null;
        }

        /// <summary>
        /// Copy constructor used by Clone. The base copies the numeric settings, and the script
        /// strings are shared, which strings' immutability makes harmless for the copy and the
        /// original.
        /// </summary>
        protected SmuSynchronousVSweepScript(SmuSynchronousVSweepScript x)
            : base(x)
        {
            this.offsetScript = x.offsetScript;
            this.ratioScript = x.ratioScript;
            this.complianceScript = x.complianceScript;
            this.powerComplianceScript = x.powerComplianceScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble Offset
        {
            // Setting a fixed offset discards any offset script, so the fixed value is what Pack
            // writes and what the next Evaluate leaves alone. Evaluate writes base.Offset directly
            // so that this clearing does not happen.
            set
            {
                base.Offset = value;
                this.offsetScript = null;
            }

            get
            {
                return base.Offset;
            }
        }

        /// <summary>
        /// Holds the offset expression; null means the numeric offset is used. The text is not
        /// checked here, only when Evaluate runs it.
        /// </summary>
        public string OffsetScript
        {
            set
            {
                this.offsetScript = value;
            }

            get
            {
                return this.offsetScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Ratio
        {
            // As with Offset, a directly set ratio replaces any ratio script.
            set
            {
                base.Ratio = value;
                this.ratioScript = null;
            }

            get
            {
                return base.Ratio;
            }
        }

        public string RatioScript
        {
            set
            {
                this.ratioScript = value;
            }

            get
            {
                return this.ratioScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            // A fixed compliance value drops the compliance script, as with Offset and Ratio.
            set
            {
                base.Compliance = value;
                this.complianceScript = null;
            }

            get
            {
                return base.Compliance;
            }
        }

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
            // A fixed power compliance drops the power compliance script, which also makes
            // PowerCompliant defer to the base check again.
            set
            {
                base.PowerCompliance = value;
                this.powerComplianceScript = null;
            }

            get
            {
                return base.PowerCompliance;
            }
        }

        public string PowerComplianceScript
        {
            // This setter stores the text only when ParseAsPowerCompliance throws
            // ArgumentException; text the parser accepts is not assigned to the field here. Even
            // null goes through the parser first rather than clearing the field directly.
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

        [XmlIgnore]
        public override bool PowerCompliant
        {
            // Reports false whenever a power compliance script is set, because the value it will
            // produce is not known until Evaluate has run; otherwise defers to the base check.
            get
            {
                return this.powerComplianceScript == null && base.PowerCompliant;
            }
        }

        /// <summary>
        /// Goes through the copy constructor so the clone keeps the script strings as well as the
        /// base settings.
        /// </summary>
        public override object Clone()
        {
            return new SmuSynchronousVSweepScript(this);
        }

        #region << IScript interface implementation >>

        /// <summary>
        /// Runs the four scripts in a fixed order, skipping any setting without a script. A script
        /// that does not give a number raises NonNumericScriptException. That exception stops the
        /// later settings from being evaluated, while earlier settings keep their new values.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            this.EvaluateOffsetScript(context);
            this.EvaluateRatioScript(context);
            this.EvaluateComplianceScript(context);
            this.EvaluatePowerComplianceScript(context);
        }

        #endregion

        #region << IPackable interface implementation >>

        /// <summary>
        /// Each setting goes under index 0 of its key, as script text when a script is set and as
        /// the bare double otherwise. Exactly one form is written per key, and Unpack relies on
        /// that to tell the two apart.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            if (this.OffsetScript != null)
            {
                package.AddParameter("Measurement.Synchronous.Offset", 0, this.OffsetScript);
            }
            else
            {
                package.AddParameter("Measurement.Synchronous.Offset", 0, base.Offset.Value);
            }

            if (this.RatioScript != null)
            {
                package.AddParameter("Measurement.Synchronous.Ratio", 0, this.RatioScript);
            }
            else
            {
                package.AddParameter("Measurement.Synchronous.Ratio", 0, base.Ratio.Value);
            }

            if (this.ComplianceScript != null)
            {
                package.AddParameter("Measurement.Synchronous.Compliance", 0, this.ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Synchronous.Compliance", 0, base.Compliance.Value);
            }

            if (this.PowerComplianceScript != null)
            {
                package.AddParameter("Measurement.Synchronous.PowerCompliance", 0, this.PowerComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Synchronous.PowerCompliance", 0, base.PowerCompliance.Value);
            }
        }

        /// <summary>
        /// A missing key leaves that setting unchanged. For a present key the text form is tried
        /// first. If no text comes back, the number is read into a variable seeded with the current
        /// value, which therefore stays if GetValue leaves the variable untouched. The number is
        /// then assigned through the overriding setter, which also clears the matching script.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            Parameter offset = package.Parameters["Measurement.Synchronous.Offset"];
            if (offset != null)
            {
                string scriptText = null;
                offset.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.OffsetScript = scriptText;
                }
                else
                {
                    double value = base.Offset.Value;
                    offset.GetValue(ref value);
                    this.Offset = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter ratio = package.Parameters["Measurement.Synchronous.Ratio"];
            if (ratio != null)
            {
                string scriptText = null;
                ratio.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.RatioScript = scriptText;
                }
                else
                {
                    double value = base.Ratio.Value;
                    ratio.GetValue(ref value);
                    this.Ratio = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter compliance = package.Parameters["Measurement.Synchronous.Compliance"];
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
                    double value = base.Compliance.Value;
                    compliance.GetValue(ref value);
                    this.Compliance = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter powerCompliance = package.Parameters["Measurement.Synchronous.PowerCompliance"];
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
                    // If the setter rejects the stored power compliance with
                    // SmuPwrCmpOutOfRangeException, the value is replaced by RightMaxPower when
                    // its magnitude does not exceed WrongMaxPower. For example, a stored value of
                    // minus WrongMaxPower passes the Math.Abs test and is replaced. Anything
                    // larger in magnitude is rethrown.
                    try
                    {
                        this.PowerCompliance = new FullScaleQualifiedDouble(value);
                    }
                    catch (SmuPwrCmpOutOfRangeException ex)
                    {
                        if (Math.Abs(value) <= IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower)
                        {
                            this.PowerCompliance = new FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes through base.Offset rather than this.Offset so the script is kept and can be
        /// evaluated again against another context. The catch only rethrows, so
        /// NonNumericScriptException reaches the caller of Evaluate.
        /// </summary>
        private void EvaluateOffsetScript(IScriptContext context)
        {
            if (this.offsetScript == null)
            {
                return;
            }

            try
            {
                base.Offset = context.EvaluateAsNumeric(this.offsetScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as EvaluateOffsetScript, applied to the ratio script.
        /// </summary>
        private void EvaluateRatioScript(IScriptContext context)
        {
            if (this.ratioScript == null)
            {
                return;
            }

            try
            {
                base.Ratio = context.EvaluateAsNumeric(this.ratioScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern, applied to the compliance script.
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
        /// Same pattern, applied to the power compliance script; writing base.PowerCompliance keeps
        /// the script, so PowerCompliant still reports false afterwards.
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
        /// Script text for each setting; null means the numeric value in the base setup is used.
        /// </summary>
        private string offsetScript;
        private string ratioScript;
        private string complianceScript;
        private string powerComplianceScript;
    }
}
