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
    /// Represents the setup of a SMU_I in pulsed voltage sourcing or current sinking mode with scripting support.
    /// </summary>
    [XmlRoot("SmuIPulseScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIPulseScript : SmuIPulseSetup, ISmuIPulseScript {
        /// <summary>
        /// A null expression means the numeric value held by the base setup is used. Assigning a
        /// number clears the matching expression.
        /// </summary>
        private string periodScript;
        private string durationScript;
        private string pulseBaseScript;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseScript"/> class.
        /// Creates a default object.
        /// </summary>
        public SmuIPulseScript() {
            periodScript = null;
            durationScript = null;
            pulseBaseScript = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseScript"/> class.
        /// Copy ctor.
        /// </summary>
        /// <param name="x">The original instance.</param>
        protected SmuIPulseScript(SmuIPulseScript x)
            : base(x) {
            periodScript = x.periodScript;
            durationScript = x.durationScript;
            pulseBaseScript = x.pulseBaseScript;
        }

        #region Properties

        /// <summary>
        /// Gets the period of the pulse sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Period {
            // Assigning a number drops the period expression. Evaluation writes through
            // base.Period, so the expression is kept there.
            set {
                base.Period = value;
                periodScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for <see cref="Period"/>.
        /// </summary>
        public string PeriodScript {
            get { return periodScript; }
            // Text that ParseAsAutoPeriod accepts is never stored as an expression, and
            // periodScript keeps its previous content. Only text it rejects with ArgumentException
            // becomes the period expression.
            set {
                try {
                    ParseAsAutoPeriod(value);
                } catch (ArgumentException) {
                    periodScript = value;
                }
            }
        }

        /// <summary>
        /// Gets the duration time of the pulse sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Duration {
            set {
                base.Duration = value;
                durationScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for <see cref="Duration"/>.
        /// </summary>
        public string DurationScript {
            // Setting an expression leaves Duration unchanged until Evaluate runs.
            get { return durationScript; }
            set { durationScript = value; }
        }

        /// <summary>
        /// Gets the pulsed bias base value.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble PulseBase {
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


        #region IScriptableItem<SmuIPulseScript> メンバ

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public override object Clone() {
            return new SmuIPulseScript(this);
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
            Throw.ForNull(context);

            // Order is period, duration, base. A failure leaves the earlier results written and
            // the later values untouched.
            EvaluatePeriodScript(context);
            EvaluateDurationScript(context);
            EvaluatePulseBaseScript(context);
        }

        #endregion

        #region IPackable メンバ

        /// <summary>
        /// Adds the setup parameters as marshaled data to <paramref name="package"/>.
        /// </summary>
        /// <param name="package">The package to be filled with the marshaled data.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Pack(IParameterPack package) {
            // This setup always packs at index 0, unlike the indexed channel setups.
            Throw.ForNull(package);

            // Each key carries either the expression text or the number. Unpack checks for text
            // first.
            if (PeriodScript != null) {
                package.AddParameter("Measurement.Pulse.Period", 0, PeriodScript);
            } else {
                package.AddParameter("Measurement.Pulse.Period", 0, Period.Value);
            }
            if (DurationScript != null) {
                package.AddParameter("Measurement.Pulse.Duration", 0, DurationScript);
            } else {
                package.AddParameter("Measurement.Pulse.Duration", 0, Duration.Value);
            }
            if (PulseBaseScript != null) {
                package.AddParameter("Measurement.Pulse.Base", 0, PulseBaseScript);
            } else {
                package.AddParameter("Measurement.Pulse.Base", 0, PulseBase.Value);
            }
        }

        /// <summary>
        /// Extracts the setup parameters from marshaled data in <paramref name="package"/>.
        /// </summary>
        /// <param name="package">A package containing the marshaled data to be recovered to the original.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Unpack(IParameterPack package) {
            Throw.ForNull(package);

            // Parameters are looked up by name only, which matches the index 0 written by Pack. A
            // missing parameter leaves the property unchanged.
            Parameter param = package.Parameters["Measurement.Pulse.Period"];
            if (param != null) {
                string str = null;
                param.GetValue(ref str);
                if (str != null) {
                    // This goes through the PeriodScript setter, so auto-period text is handed to
                    // ParseAsAutoPeriod rather than stored as an expression.
                    PeriodScript = str;
                } else {
                    // The read is seeded with the current value. Assigning through the Period
                    // setter clears any earlier expression.
                    double value = Period.Value;
                    param.GetValue(ref value);
                    Period = new FullScaleQualifiedDouble(value);
                }
            }
            // Same string-then-number rule as the period.
            param = package.Parameters["Measurement.Pulse.Duration"];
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
            // Same string-then-number rule as the period.
            param = package.Parameters["Measurement.Pulse.Base"];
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

        private void EvaluatePeriodScript(IScriptContext context) {
            if (periodScript == null) return;

            try {
                // Assigned to the base property so that periodScript is kept for later
                // evaluations.
                base.Period = context.EvaluateAsNumeric(periodScript);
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
