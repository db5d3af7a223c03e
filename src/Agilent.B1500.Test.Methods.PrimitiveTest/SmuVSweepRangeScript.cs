/*
 * Holds an SMU voltage sweep range in which the start, stop, compliance and power compliance can
 * each be a fixed number or a script string. Setting a number through an overriding setter clears
 * the matching script through its script property. Setting a script leaves the number in place
 * until Evaluate computes the script through an IScriptContext and writes it into the base
 * property. Power compliance text first goes to ParseAsPowerCompliance and becomes a script only
 * when that call throws ArgumentException. While such a script exists, PowerCompliant reports
 * false. Pack and Unpack carry the four values at one index of a parameter pack, as text for
 * scripts and as numbers otherwise.
 */
#region Using Directives

using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.InterOpModels.ApplicationTest;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

using AgMUT = Agilent.B1500.Analysis.Methods.ApplicationTest;
using AS_IF = Agilent.B1500.Analysis.Methods.ServiceInterface;
using ADSC = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Combination;
using ADSE = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Extraction;
using ALIB = Agilent.B1500.Analysis.Methods.Library;
using ALIB_IF = Agilent.B1500.Analysis.Methods.Library.ServiceInterface;
using ALIB_DSC = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Combination;
using ALIB_DSE = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Extraction;
using ASM = Agilent.B1500.Analysis.Methods;
using DM = Agilent.B1500.DataModels;
using DMC = Agilent.B1500.Compression.DataModels;
using F = Agilent.B1500.Library;
using F_IF = Agilent.B1500.Library.ServiceInterface;
using FC = Agilent.B1500.Compression.Library;
using I = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using IA = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using IA220x = Agilent.B1500.Instrumentation.Models.AgB220xA.Intrinsics;
using IF = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using IS = Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using MT = Agilent.B1500.Test.Methods;
using S_IF = Agilent.B1500.Scripting.ServiceInterface;
using SI = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using SP = Agilent.B1500.Scripting.Program;
using T = Agilent.B1500.Transport;
using T_IF = Agilent.B1500.Transport.ServiceInterface;

#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// XmlRoot fixes the element name and namespace used by XmlSerializer for this type.
    /// </summary>
    [XmlRoot("SmuVSweepRangeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVSweepRangeScript : SmuVSweepRangeSetup, ISmuVSweepRangeScript
    {
        #region Construction

        //******************************************************************************

        public SmuVSweepRangeScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual())
        {
            // This is the public parameterless constructor that XmlSerializer needs. It gives the
            // base a NullSetupContext and a virtual SMU descriptor, and all four values start
            // without scripts.
            startScript = null;
            stopScript = null;
            complianceScript = null;
            powerComplianceScript = null;
        } // SmuVSweepRangeScript

        //******************************************************************************

        protected SmuVSweepRangeScript(SmuVSweepRangeScript x)
            : base(x)
        {
            // The base copy constructor copies the numbers; the four script strings are shared by
            // reference.
            startScript = x.startScript;
            stopScript = x.stopScript;
            complianceScript = x.complianceScript;
            powerComplianceScript = x.powerComplianceScript;
        } // SmuVSweepRangeScript

        #endregion // Construction
        
        #region Public Members

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble Start
        {
            get
            {
                return base.Start;
            } // get

            set
            {
                // A fixed start replaces any start script, which is cleared through StartScript on
                // the next line.
                base.Start = value;
                StartScript = null;
            } // set
        } // Start

        //******************************************************************************

        public String StartScript
        {
            get
            {
                return startScript;
            } // get

            // Stores text only; base.Start keeps its number until Evaluate runs the script.
            set
            {
                startScript = value;
            } // set
        } // StartScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble Stop
        {
            get
            {
                return base.Stop;
            } // get

            set
            {
                // A fixed stop replaces any stop script.
                base.Stop = value;
                StopScript = null;
            } // set
        } // Stop

        //******************************************************************************

        public String StopScript
        {
            get
            {
                return stopScript;
            } // get

            // Stores text only; base.Stop is updated when Evaluate runs.
            set
            {
                stopScript = value;
            } // set
        } // StopScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble Compliance
        {
            get
            {
                return base.Compliance;
            } // get

            set
            {
                // A fixed compliance replaces any compliance script.
                base.Compliance = value;
                ComplianceScript = null;
            } // set
        } // Compliance

        //******************************************************************************

        public String ComplianceScript
        {
            get
            {
                return complianceScript;
            } // get

            // Stores text only; base.Compliance is updated when Evaluate runs.
            set
            {
                complianceScript = value;
            } // set
        } // ComplianceScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble PowerCompliance
        {
            get
            {
                return base.PowerCompliance;
            } // get

            set
            {
                base.PowerCompliance = value;
                PowerComplianceScript = null;
            } // set
        } // PowerCompliance

        //******************************************************************************

        public String PowerComplianceScript
        {
            get
            {
                return powerComplianceScript;
            } // get

            set
            {
                // The text is offered to ParseAsPowerCompliance first. If that call returns
                // normally, powerComplianceScript is not changed here.
                try
                {
                    ParseAsPowerCompliance(value);
                }
                catch (ArgumentException)
                {
                    // Only an ArgumentException turns the text into a power compliance script.
                    // base.PowerCompliance waits for Evaluate.
                    powerComplianceScript = value;
                }
            } // set
        } // PowerComplianceScript

        //******************************************************************************

        [XmlIgnore]
        public override Boolean PowerCompliant
        {
            get
            {
                // A pending power compliance script makes this false whatever the base reports.
                // With no script, the base answer passes through.
                return (powerComplianceScript == null) && base.PowerCompliant;
            } // get
        } // PowerCompliant

        //******************************************************************************

        public override Object Clone()
        {
            // Uses the copy constructor so the clone keeps all four script strings.
            return new SmuVSweepRangeScript(this);
        } // Clone

        #endregion // Public Members

        #region Interface ISmuVSweepRangeScript

        //******************************************************************************

        public void Evaluate(IScriptContext context)
        {
            // The context is checked with Throw.ForNull before any script runs.
            Throw.ForNull(context);

            // The scripts run in the order start, stop, compliance, power compliance. An exception
            // from one leaves the later values with their previous numbers.
            EvaluateStartScript(context);
            EvaluateStopScript(context);
            EvaluateComplianceScript(context);
            EvaluatePowerComplianceScript(context);
        } // Evaluate

        //******************************************************************************

        public void Pack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A set script takes precedence over the number. With StartScript null and Start.Value
            // 0.5, the entry holds the number 0.5. With a script set, only the script text is
            // written.
            if (StartScript != null)
            {
                package.AddParameter("Measurement.Primary.Start", index, StartScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Start", index, Start.Value);
            }

            // Same script-or-number choice for the stop.
            if (StopScript != null)
            {
                package.AddParameter("Measurement.Primary.Stop", index, StopScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Stop", index, Stop.Value);
            }

            // Same script-or-number choice for the compliance.
            if (ComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.Compliance", index, ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Compliance", index, Compliance.Value);
            }

            // Same choice again. A power compliance script only exists if ParseAsPowerCompliance
            // rejected its text.
            if (PowerComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, PowerComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, PowerCompliance.Value);
            }
        } // Pack

        //******************************************************************************

        public void Unpack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Entries are read at the same index that Pack used. A null result is treated as
            // absent and leaves the value unchanged.
            T.Parameter parameter = package.Parameters["Measurement.Primary.Start", index];

            if (parameter != null)
            {
                String s = null;
                // The code reads a null s as meaning that the entry holds no text, and then reads
                // the entry as a number instead.
                parameter.GetValue(ref s);

                if (s != null)
                {
                    // Set through StartScript, so Start keeps its current number until Evaluate
                    // runs.
                    StartScript = s;
                }
                else
                {
                    // d starts at the current start value, so that value is what gets wrapped if
                    // GetValue leaves d untouched. The Start setter then clears any start script.
                    double d = Start.Value;
                    parameter.GetValue(ref d);
                    Start = new FullScaleQualifiedDouble(d);
                }
            }

            // Stop uses the same text-or-number decoding as the start.
            parameter = package.Parameters["Measurement.Primary.Stop", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);

                if (s != null)
                {
                    StopScript = s;
                }
                else
                {
                    double d = Stop.Value;
                    parameter.GetValue(ref d);
                    Stop = new FullScaleQualifiedDouble(d);
                }
            }

            // Compliance uses the same text-or-number decoding as the start.
            parameter = package.Parameters["Measurement.Primary.Compliance", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);

                if (s != null)
                {
                    ComplianceScript = s;
                }
                else
                {
                    double d = Compliance.Value;
                    parameter.GetValue(ref d);
                    Compliance = new FullScaleQualifiedDouble(d);
                }
            }

            parameter = package.Parameters["Measurement.Primary.PowerCompliance", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);

                if (s != null)
                {
                    // Goes through PowerComplianceScript, so ParseAsPowerCompliance decides
                    // whether the text becomes a script.
                    PowerComplianceScript = s;
                }
                else
                {
                    double d = PowerCompliance.Value;
                    parameter.GetValue(ref d);
                    // Assigned through the override, which stores the number in the base before
                    // touching the script.
                    PowerCompliance = new FullScaleQualifiedDouble(d);
                }
            }
        } // Unpack

        #endregion // Interface ISmuVSweepRangeScript

        #region Private Members

        //******************************************************************************

        private void EvaluateStartScript(IScriptContext context)
        {
            // With no script, the fixed number stands and the context is not used.
            if (startScript == null) return;

            try
            {
                // Writing to base.Start bypasses the override that would clear startScript, so the
                // script remains for later evaluations and for Pack.
                base.Start = context.EvaluateAsNumeric(startScript);
            }
            catch (NonNumericScriptException)
            {
                // A non-numeric script result reaches the caller unchanged.
                throw;
            }
        } // EvaluateStartScript

        //******************************************************************************

        private void EvaluateStopScript(IScriptContext context)
        {
            if (stopScript == null) return;

            try
            {
                // Written to base.Stop so the stop script survives the evaluation.
                base.Stop = context.EvaluateAsNumeric(stopScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        } // EvaluateStopScript

        //******************************************************************************

        private void EvaluateComplianceScript(IScriptContext context)
        {
            if (complianceScript == null) return;

            try
            {
                // Written to base.Compliance so the compliance script survives the evaluation.
                base.Compliance = context.EvaluateAsNumeric(complianceScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        } // EvaluateComplianceScript

        //******************************************************************************

        private void EvaluatePowerComplianceScript(IScriptContext context)
        {
            if (powerComplianceScript == null) return;

            try
            {
                // Written to base.PowerCompliance, so the script stays set and PowerCompliant
                // keeps reporting false while it exists.
                base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        } // EvaluatePowerComplianceScript

        //******************************************************************************

        private String startScript;
        /// <summary>
        /// Null while the fixed Stop applies; otherwise script text waiting for evaluation.
        /// </summary>
        private String stopScript;
        /// <summary>
        /// Null while the fixed Compliance applies; otherwise script text waiting for evaluation.
        /// </summary>
        private String complianceScript;
        /// <summary>
        /// Null while the fixed PowerCompliance applies. Any other value makes PowerCompliant
        /// return false.
        /// </summary>
        private String powerComplianceScript;

        #endregion // Private Members
    } // SmuVSweepRangeScript
}
