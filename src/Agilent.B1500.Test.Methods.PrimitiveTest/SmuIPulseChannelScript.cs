namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Nls;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Transport;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the setup of a SMU_I in pulsed bias mode with scripting support.
    /// </summary>
    [XmlRoot("SmuIPulseChannelScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIPulseChannelScript : SmuIPulseChannelSetup, ISmuIPulseChannelScript {
        /// <summary>
        /// A null expression means the numeric value held by the base setup is used as is; a
        /// non-null one takes its place in Pack and overwrites that value on evaluation.
        /// </summary>
        private string delayTimeScript;
        private string durationScript;
        private string pulseBaseScript;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseChannelScript"/> class.
        /// Creates a default object.
        /// </summary>
        public SmuIPulseChannelScript() {
            delayTimeScript = null;
            durationScript = null;
            pulseBaseScript = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseChannelScript"/> class.
        /// Copy ctor.
        /// </summary>
        /// <param name="x">The original instance.</param>
        protected SmuIPulseChannelScript(SmuIPulseChannelScript x)
            : base(x) {
            delayTimeScript = x.delayTimeScript;
            durationScript = x.durationScript;
            pulseBaseScript = x.pulseBaseScript;
        }

        #region Properties

        /// <summary>
        /// Gets the delay time from pulse start until the time of acquisition trigger.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble DelayTime {
            // Assigning a number drops the expression, so Pack sends the number afterwards.
            // Evaluation writes through base.DelayTime so that it does not reach this setter and
            // the expression survives for the next run.
            set {
                base.DelayTime = value;
                delayTimeScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for <see cref="DelayTime"/>.
        /// </summary>
        public string DelayTimeScript {
            // Setting an expression leaves DelayTime unchanged until Evaluate or EvaluateForSingle
            // runs.
            get { return delayTimeScript; }
            set { delayTimeScript = value; }
        }

        /// <summary>
        /// Gets the duration time of the pulse sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Duration {
            // Assigning a number drops the duration expression; see DelayTime.
            set {
                base.Duration = value;
                durationScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for <see cref="Duration"/>.
        /// </summary>
        public string DurationScript {
            get { return durationScript; }
            set { durationScript = value; }
        }

        /// <summary>
        /// Gets the pulsed bias base value.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble PulseBase {
            // Assigning a number drops the base expression; see DelayTime.
            set {
                base.PulseBase = value;
                pulseBaseScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for <see cref="PulseBase"/>.
        /// </summary>
        public string PulseBaseScript {
            get { return pulseBaseScript; }
            set { pulseBaseScript = value; }
        }

        #endregion

        #region IScriptableItem<SmuIPulseChannelScript> メンバ

        /// <summary>
        /// Creates a new instance of the <see cref="SmuIPulseChannelScript"/> class
        /// containing an exact copy of all properties of this one.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public override object Clone() {
            return new SmuIPulseChannelScript(this);
        }

        #endregion

        #region IScript メンバ

        /// <summary>
        /// Performs expression evaluation and replaces the corresponding numeric properties with th evaluated result.
        /// </summary>
        /// <param name="context">The evaluation context.</param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is a null reference.</exception>
        /// <exception cref="NonNumericScriptException">
        /// The expression result was not evaluated as <see cref="System.Double"/>.
        /// </exception>
        /// <exception cref="ScriptSyntaxErrorException">
        /// The expression conatains a syntax error.
        /// </exception>
        /// <exception cref="ScriptException">
        /// An error occurs during expression evaluation.
        /// </exception>
        public void Evaluate(IScriptContext context) {
            // Scripts are evaluated in the order delay, duration, base. If one throws, the values
            // evaluated before it have already been written and the later ones keep their previous
            // values.
            Throw.ForNull(context);
            EvaluateDelayTimeScript(context);
            EvaluateDurationScript(context);
            EvaluatePulseBaseScript(context);
        }

        #endregion

        #region ISmuIPulseChannelScript メンバ

        /// <summary>
        /// Performs expression evaluation and replaces the corresponding numeric properties,
        /// except the delay, with the evaluated result.
        /// </summary>
        /// <param name="context">The evaluation context.</param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is a null reference.</exception>
        /// <exception cref="NonNumericScriptException">
        /// The expression result was not evaluated as <see cref="System.Double"/>.
        /// </exception>
        /// <exception cref="ScriptSyntaxErrorException">
        /// The expression conatains a syntax error.
        /// </exception>
        /// <exception cref="ScriptException">
        /// An error occurs during expression evaluation.
        /// </exception>
        public void EvaluateForSingle(IScriptContext context) {
            // The delay expression is not evaluated here, so DelayTime keeps whatever number it
            // last held.
            Throw.ForNull(context);
            EvaluateDurationScript(context);
            EvaluatePulseBaseScript(context);
        }

        #endregion

        #region IPackableItem メンバ

        /// <summary>
        /// Adds the setup parameters as marshaled data to <paramref name="package"/>.
        /// </summary>
        /// <param name="package">The package to be filled with the marshaled data.</param>
        /// <param name="index">The 0-based index of the parameter to overwrite.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Pack(IParameterPack package, int index) {
            Throw.ForNull(package);

            // Each key carries either the expression text or the number, never both. Unpack tells
            // them apart by trying to read a string first.
            if (DelayTimeScript != null) {
                package.AddParameter("Measurement.Pulse.Delay", index, DelayTimeScript);
            } else {
                package.AddParameter("Measurement.Pulse.Delay", index, DelayTime.Value);
            }
            if (DurationScript != null) {
                package.AddParameter("Measurement.Pulse.Duration", index, DurationScript);
            } else {
                package.AddParameter("Measurement.Pulse.Duration", index, Duration.Value);
            }
            if (PulseBaseScript != null) {
                package.AddParameter("Measurement.Pulse.Base", index, PulseBaseScript);
            } else {
                package.AddParameter("Measurement.Pulse.Base", index, PulseBase.Value);
            }
        }

        /// <summary>
        /// Extracts the setup parameters from marshaled data in <paramref name="package"/>.
        /// </summary>
        /// <param name="package">A package containing the marshaled data to be recovered to the original.</param>
        /// <param name="index">The 0-based index of the parameter to read.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);

            // A parameter missing from the package leaves the property unchanged.
            Parameter param = package.Parameters["Measurement.Pulse.Delay", index];
            if (param != null) {
                string str = null;
                // A null result means the parameter holds no text, so it is read as a number
                // below.
                param.GetValue(ref str);
                if (str != null) {
                    // Only the expression is set here. DelayTime keeps its old number until
                    // evaluation.
                    DelayTimeScript = str;
                } else {
                    // The read is seeded with the current value. Assigning through the DelayTime
                    // setter also clears any earlier expression.
                    double value = DelayTime.Value;
                    param.GetValue(ref value);
                    DelayTime = new FullScaleQualifiedDouble(value);
                }
            }
            // Same string-then-number rule as the delay.
            param = package.Parameters["Measurement.Pulse.Duration", index];
            if (param != null) {
                string str = null;
                param.GetValue(ref str);
                if (str != null) {
                    DurationScript = str;
                } else {
                    double value = Duration.Value;
                    param.GetValue(ref value);
                    Duration = new FullScaleQualifiedDouble(value);
                }
            }
            // Same string-then-number rule as the delay.
            param = package.Parameters["Measurement.Pulse.Base", index];
            if (param != null) {
                string str = null;
                param.GetValue(ref str);
                if (str != null) {
                    PulseBaseScript = str;
                } else {
                    double value = PulseBase.Value;
                    param.GetValue(ref value);
                    PulseBase = new FullScaleQualifiedDouble(value);
                }
            }
        }

        #endregion

        private void EvaluateDelayTimeScript(IScriptContext context) {
            if (delayTimeScript == null) return;

            try {
                // The result is assigned to the base property so that delayTimeScript is kept. The
                // catch rethrows unchanged, and other exceptions propagate as well.
                base.DelayTime = context.EvaluateAsNumeric(this.delayTimeScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }

        private void EvaluateDurationScript(IScriptContext context) {
            if (durationScript == null) return;

            try {
                // Assigned to the base property so that durationScript is kept.
                base.Duration = context.EvaluateAsNumeric(durationScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }

        private void EvaluatePulseBaseScript(IScriptContext context) {
            if (pulseBaseScript == null) return;

            try {
                // Assigned to the base property so that pulseBaseScript is kept.
                base.PulseBase = context.EvaluateAsNumeric(pulseBaseScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }
    }
}
