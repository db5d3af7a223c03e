/*
 * Adds script support to a voltage bias setup for three settings: base, source and compliance.
 * Each is held either as a fixed number in the base setup or as script text. The base setting only
 * takes part while the base setup's Sampling flag is on: otherwise its script is neither stored
 * nor returned, and Pack and Unpack skip its key. Evaluate resolves the scripts only outside
 * common mode, writing results into the base properties so the scripts stay. Pack and Unpack take
 * a caller-given index so several bias items can share one parameter pack.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Compression.Zip;



namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("SmuVBiasScript",
             Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVBiasScript :
        SmuVBiasSetup,
        ISmuVBiasScript
    {
        /// <summary>
        /// No scripts at first, so all three settings use the base setup's numbers.
        /// </summary>
        public SmuVBiasScript()
        {
            this.baseScript = null;
            this.sourceScript = null;
            this.complianceScript = null;
        }

        protected SmuVBiasScript(SmuVBiasScript x)
            : base(x)
        {
            this.baseScript = x.baseScript;
            this.sourceScript = x.sourceScript;
            this.complianceScript = x.complianceScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble Base
        {
            // A fixed base value clears the base script; Evaluate avoids this by writing
            // base.Base.
            set
            {
                base.Base = value;
                this.baseScript = null;
            }

            get
            {
                return base.Base;
            }
        }

        public string BaseScript
        {
            // Assignments made while Sampling is off are dropped, so Sampling must be on before a
            // base script is assigned or unpacked. The getter also hides a stored script while
            // Sampling is off, so turning Sampling off and then on again brings the old script
            // back.
            set
            {
                if (base.Sampling)
                {
                    this.baseScript = value;
                }
            }

            get
            {
                if (base.Sampling == false)
                {
                    return null;
                }

                return this.baseScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Source
        {
            // A fixed source value replaces any source script.
            set
            {
                base.Source = value;
                this.sourceScript = null;
            }

            get
            {
                return base.Source;
            }
        }

        public string SourceScript
        {
            set
            {
                this.sourceScript = value;
            }

            get
            {
                return this.sourceScript;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            // A fixed compliance value replaces any compliance script.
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

        public override object Clone()
        {
            return new SmuVBiasScript(this);
        }

        #region << IScript interface implementation >>

        /// <summary>
        /// In common mode none of the scripts is evaluated, and the numeric values stay as they
        /// were. Otherwise base, source and compliance run in that order, and a
        /// NonNumericScriptException from one stops the ones after it.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            if (base.InCommonMode == false)
            {
                this.EvaluateBaseScript(context);
                this.EvaluateSourceScript(context);
                this.EvaluateComplianceScript(context);
            }
        }

        #endregion

        #region << IPackableItem interface implementation >>

        /// <summary>
        /// The index selects this item's slot under each key. The base key is written only while
        /// Sampling is on. Source and compliance are always written, as script text when set and as
        /// a double otherwise.
        /// </summary>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            if (base.Sampling)
            {
                if (this.BaseScript != null)
                {
                    package.AddParameter("Measurement.Bias.Base", index, this.BaseScript);
                }
                else
                {
                    package.AddParameter("Measurement.Bias.Base", index, base.Base.Value);
                }
            }

            if (this.SourceScript != null)
            {
                package.AddParameter("Measurement.Bias.Source", index, this.SourceScript);
            }
            else
            {
                package.AddParameter("Measurement.Bias.Source", index, base.Source.Value);
            }

            if (this.ComplianceScript != null)
            {
                package.AddParameter("Measurement.Bias.Compliance", index, this.ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Bias.Compliance", index, base.Compliance.Value);
            }
        }

        /// <summary>
        /// Mirrors Pack: the base key is read only while Sampling is on, and a missing key leaves
        /// its setting unchanged. Numbers are read into a variable seeded with the current value,
        /// then assigned through the overriding setters, which clear the matching script.
        /// </summary>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            Parameter baseVal;
            Parameter source;
            Parameter comp;

            if (base.Sampling)
            {
                baseVal = package.Parameters["Measurement.Bias.Base", index];
                if (baseVal != null)
                {
                    string scriptText = null;
                    baseVal.GetValue(ref scriptText);
                    if (scriptText != null)
                    {
                        this.BaseScript = scriptText;
                    }
                    else
                    {
                        double theVal = base.Base.Value;
                        baseVal.GetValue(ref theVal);
                        this.Base = new FullScaleQualifiedDouble(theVal);
                    }
                }
            }

            source = package.Parameters["Measurement.Bias.Source", index];
            if (source != null)
            {
                string scriptText = null;
                source.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.SourceScript = scriptText;
                }
                else
                {
                    double theVal = base.Source.Value;
                    source.GetValue(ref theVal);
                    this.Source = new FullScaleQualifiedDouble(theVal);
                }
            }

            comp = package.Parameters["Measurement.Bias.Compliance", index];
            if (comp != null)
            {
                string scriptText = null;
                comp.GetValue(ref scriptText);
                if (scriptText != null)
                {
                    this.ComplianceScript = scriptText;
                }
                else
                {
                    double theVal = base.Compliance.Value;
                    comp.GetValue(ref theVal);
                    this.Compliance = new FullScaleQualifiedDouble(theVal);
                }
            }
        }

        #endregion

        /// <summary>
        /// Checks Sampling again, so a script stored while sampling was on is not applied after
        /// sampling is switched off.
        /// </summary>
        private void EvaluateBaseScript(IScriptContext context)
        {
            if (base.Sampling == false || this.baseScript == null)
            {
                return;
            }

            try
            {
                base.Base = context.EvaluateAsNumeric(this.baseScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern for the source script; the catch only rethrows, so the exception reaches
        /// the caller of Evaluate.
        /// </summary>
        private void EvaluateSourceScript(IScriptContext context)
        {
            if (this.sourceScript == null)
            {
                return;
            }

            try
            {
                base.Source = context.EvaluateAsNumeric(this.sourceScript);
            }
            catch (NonNumericScriptException)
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
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Script text for each setting; null means the base setup's number is used.
        /// </summary>
        private string baseScript;
        private string sourceScript;
        private string complianceScript;
    }
}
