/*
 * Holds an SMU voltage pulse channel setup in which the delay time, duration and pulse base can
 * each be a fixed number or a script string. A null script means the numeric base value applies.
 * Assigning a number through an overriding setter clears the matching script, while assigning a
 * script leaves the number alone. Evaluate computes each non-null script through an IScriptContext
 * and writes the result into the base property, so the scripts are kept. EvaluateForSingle does
 * the same but leaves out the delay time. Pack writes each value as script text or as a number,
 * and Unpack tells the two apart by whether the stored value reads back as a string.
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
    [XmlRoot("SmuVPulseChannelScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVPulseChannelScript : SmuVPulseChannelSetup, ISmuVPulseChannelScript
    {
        #region Construction

        //******************************************************************************

        public SmuVPulseChannelScript()
        {
            // All three values start as fixed numbers with no script attached.
            delayTimeScript = null;
            durationScript = null;
            pulseBaseScript = null;
        } // SmuVPulseChannelScript

        //******************************************************************************

        protected SmuVPulseChannelScript(SmuVPulseChannelScript x)
            : base(x)
        {
            // The base copy constructor copies the numbers; the script strings are immutable, so
            // sharing their references is enough.
            delayTimeScript = x.delayTimeScript;
            durationScript = x.durationScript;
            pulseBaseScript = x.pulseBaseScript;
        } // SmuVPulseChannelScript

        #endregion // Construction

        #region Public Members

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble DelayTime
        {
            get
            {
                return base.DelayTime;
            } // get

            // A fixed delay time replaces any delay script, so Pack then sends this number.
            set
            {
                base.DelayTime = value;
                delayTimeScript = null;
            } // set
        } // DelayTime

        //******************************************************************************

        public String DelayTimeScript
        {
            get
            {
                return delayTimeScript;
            } // get

            // Only the text is stored here. base.DelayTime keeps its previous number until
            // Evaluate runs the script.
            set
            {
                delayTimeScript = value;
            } // set
        } // DelayTimeScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble Duration
        {
            get
            {
                return base.Duration;
            } // get

            // A fixed duration clears any duration script.
            set
            {
                base.Duration = value;
                durationScript = null;
            } // set
        } // Duration

        //******************************************************************************

        public String DurationScript
        {
            get
            {
                return durationScript;
            } // get

            // Stores text only; base.Duration is updated by Evaluate or EvaluateForSingle.
            set
            {
                durationScript = value;
            } // set
        } // DurationScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IQualifiedDouble PulseBase
        {
            get
            {
                return base.PulseBase;
            } // get

            // A fixed pulse base clears any pulse-base script.
            set
            {
                base.PulseBase = value;
                pulseBaseScript = null;
            } // set
        } // PulseBase

        //******************************************************************************

        public String PulseBaseScript
        {
            get
            {
                return pulseBaseScript;
            } // get

            // Stores text only; base.PulseBase is updated by Evaluate or EvaluateForSingle.
            set
            {
                pulseBaseScript = value;
            } // set
        } // PulseBaseScript

        //******************************************************************************

        public override Object Clone()
        {
            // Uses the copy constructor so the clone keeps all three script strings.
            return new SmuVPulseChannelScript(this);
        } // Clone

        #endregion // Public Members

        #region Interface ISmuVPulseChannelScript

        //******************************************************************************

        public void Evaluate(IScriptContext context)
        {
            // The context is checked with Throw.ForNull before any script runs.
            Throw.ForNull(context);

            // The scripts run in the order delay, duration, base. An exception from one stops the
            // sequence, so the values after it keep their previous numbers.
            EvaluateDelayTimeScript(context);
            EvaluateDurationScript(context);
            EvaluatePulseBaseScript(context);
        } // Evaluate

        //******************************************************************************

        public void EvaluateForSingle(IScriptContext context)
        {
            Throw.ForNull(context);

            // The delay time is not evaluated here, so any delay script stays unevaluated and
            // base.DelayTime keeps its prior number.
            EvaluateDurationScript(context);
            EvaluatePulseBaseScript(context);
        } // EvaluateForSingle

        //******************************************************************************

        public void Pack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A set script takes precedence over the number. With DelayTimeScript null and
            // DelayTime.Value 0.001, the entry holds the number 0.001. With a script set, only the
            // script text is written.
            if (DelayTimeScript != null)
            {
                package.AddParameter("Measurement.Pulse.Delay", index, DelayTimeScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.Delay", index, DelayTime.Value);
            }

            // Same script-or-number choice for the duration.
            if (DurationScript != null)
            {
                package.AddParameter("Measurement.Pulse.Duration", index, DurationScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.Duration", index, Duration.Value);
            }

            // Same script-or-number choice for the pulse base.
            if (PulseBaseScript != null)
            {
                package.AddParameter("Measurement.Pulse.Base", index, PulseBaseScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.Base", index, PulseBase.Value);
            }
        } // Pack

        //******************************************************************************

        public void Unpack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Entries are read at the same index that Pack used. A null result is treated as
            // absent and leaves the value unchanged.
            T.Parameter parameter = package.Parameters["Measurement.Pulse.Delay", index];

            if (parameter != null)
            {
                String s = null;
                // The code reads a null s as meaning that the entry holds no text, and then reads
                // the entry as a number instead.
                parameter.GetValue(ref s);

                if (s != null)
                {
                    // Set through DelayTimeScript, so DelayTime keeps its current number until
                    // Evaluate runs.
                    DelayTimeScript = s;
                }
                else
                {
                    // d starts at the current delay, so that value is what gets wrapped if
                    // GetValue leaves d untouched.
                    double d = DelayTime.Value;
                    parameter.GetValue(ref d);
                    // Assigning through the override clears any delay script, so the number
                    // applies again.
                    DelayTime = new FullScaleQualifiedDouble(d);
                }
            }

            // Duration uses the same text-or-number decoding as the delay.
            parameter = package.Parameters["Measurement.Pulse.Duration", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);

                if (s != null)
                {
                    DurationScript = s;
                }
                else
                {
                    double d = Duration.Value;
                    parameter.GetValue(ref d);
                    Duration = new FullScaleQualifiedDouble(d);
                }
            }

            // Pulse base uses the same text-or-number decoding as the delay.
            parameter = package.Parameters["Measurement.Pulse.Base", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);

                if (s != null)
                {
                    PulseBaseScript = s;
                }
                else
                {
                    double d = PulseBase.Value;
                    parameter.GetValue(ref d);
                    PulseBase = new FullScaleQualifiedDouble(d);
                }
            }
        } // Unpack

        #endregion // Interface ISmuVPulseChannelScript

        #region Private Members

        //******************************************************************************

        private void EvaluateDelayTimeScript(IScriptContext context)
        {
            // With no script, the fixed number stands and the context is not used.
            if (delayTimeScript == null) return;

            try
            {
                // Writing to base.DelayTime bypasses the override that would null delayTimeScript,
                // so the script remains for later evaluations and for Pack.
                base.DelayTime = context.EvaluateAsNumeric(delayTimeScript);
            }
            catch (NonNumericScriptException)
            {
                // A non-numeric script result reaches the caller unchanged.
                throw;
            }
        } // EvaluateDelayTimeScript

        //******************************************************************************

        private void EvaluateDurationScript(IScriptContext context)
        {
            if (durationScript == null) return;

            try
            {
                // Written to base.Duration so the duration script survives the evaluation.
                base.Duration = context.EvaluateAsNumeric(durationScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        } // EvaluateDurationScript

        //******************************************************************************

        private void EvaluatePulseBaseScript(IScriptContext context)
        {
            if (pulseBaseScript == null) return;

            try
            {
                // Written to base.PulseBase so the pulse-base script survives the evaluation.
                base.PulseBase = context.EvaluateAsNumeric(pulseBaseScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        } // EvaluatePulseBaseScript

        //******************************************************************************

        private String delayTimeScript;
        /// <summary>
        /// Null while the fixed Duration applies; otherwise script text waiting for evaluation.
        /// </summary>
        private String durationScript;
        /// <summary>
        /// Null while the fixed PulseBase applies; otherwise script text waiting for evaluation.
        /// </summary>
        private String pulseBaseScript;

        #endregion // Private Members
    } // SmuVPulseChannelScript
}
