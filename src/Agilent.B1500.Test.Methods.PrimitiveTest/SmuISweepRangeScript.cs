namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Nls;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Transport;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents settings on sweep limits of a SMU_I measurement channel with scripting support.
    /// </summary>
    [XmlRoot("SmuISweepRangeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuISweepRangeScript : SmuISweepRangeSetup, ISmuISweepRangeScript {
        /// <summary>
        /// Each numeric property has a script twin; a non-null script wins when packing and is
        /// evaluated into the base value by Evaluate.
        /// </summary>
        private string startScript;
        private string stopScript;
        private string complianceScript;
        private string powerComplianceScript;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuISweepRangeScript"/> class.
        /// to default values.
        /// </summary>
        public SmuISweepRangeScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual()) {
            // All scripts null means every property is a plain value on a virtual SMU with no
            // setup context.
            startScript = null;
            stopScript = null;
            complianceScript = null;
            powerComplianceScript = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuISweepRangeScript"/> class.
        /// Copy ctor.
        /// </summary>
        /// <param name="x">The original instance.</param>
        protected SmuISweepRangeScript(SmuISweepRangeScript x)
            : base(x) {
            // Script texts are strings, so copying the references is enough here.
            startScript = x.startScript;
            stopScript = x.stopScript;
            complianceScript = x.complianceScript;
            powerComplianceScript = x.powerComplianceScript;
        }

        #region Properties

        /// <summary>
        /// Gets the starting SMU_I output value in the sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Start {
            // Assigning a number clears the script, so Pack writes the number, not stale script
            // text.
            set {
                base.Start = value;
                StartScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for the starting value of the sweep.
        /// </summary>
        public string StartScript {
            get { return startScript; }
            set { startScript = value; }
        }

        /// <summary>
        /// Gets the stopping SMU_I output value in the sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Stop {
            set {
                base.Stop = value;
                StopScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for the stopping value of the sweep.
        /// </summary>
        public string StopScript {
            get { return stopScript; }
            set { stopScript = value; }
        }

        /// <summary>
        /// Gets the compliance of the SMU_I voltage output to be used in the sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble Compliance {
            set {
                base.Compliance = value;
                ComplianceScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for the compliance of the sweep.
        /// </summary>
        public string ComplianceScript {
            get { return complianceScript; }
            set { complianceScript = value; }
        }

        /// <summary>
        /// Gets the power compliance of the SMU_I output to be used in the sweep.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble PowerCompliance {
            set {
                base.PowerCompliance = value;
                PowerComplianceScript = null;
            }
        }

        /// <summary>
        /// Gets the scripting expression for the power compliance of the sweep.
        /// </summary>
        public string PowerComplianceScript {
            get { return powerComplianceScript; }
            // Text is stored only when ParseAsPowerCompliance rejects it with ArgumentException;
            // text it accepts leaves powerComplianceScript as it was.
            set {
                try {
                    ParseAsPowerCompliance(value);
                } catch (ArgumentException) {
                    powerComplianceScript = value;
                }
            }
        }

        /// <exclude/>
        [XmlIgnore()]
        public override bool PowerCompliant {
            // False while a power compliance script is pending, whatever the base reports.
            get { return (powerComplianceScript == null) && base.PowerCompliant; }
        }

        #endregion

        #region IScriptableItem<SmuISweepRangeScript> メンバ

        /// <summary>
        /// Creates a new instance of the <see cref="SmuISweepRangeScript"/> class
        /// containing an exact copy of all properties of this one.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public override object Clone() {
            return new SmuISweepRangeScript(this);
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

            // Steps run in order and are not rolled back: if Stop fails, Start already holds its
            // evaluated value.
            EvaluateStartScript(context);
            EvaluateStopScript(context);
            EvaluateComplianceScript(context);
            EvaluatePowerComplianceScript(context);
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

            // The script, when present, goes under the same key as the number, so Unpack must tell
            // a string from a double.
            if (StartScript != null) {
                package.AddParameter("Measurement.Primary.Start", index, StartScript);
            } else {
                package.AddParameter("Measurement.Primary.Start", index, Start.Value);
            }
            if (StopScript != null) {
                package.AddParameter("Measurement.Primary.Stop", index, StopScript);
            } else {
                package.AddParameter("Measurement.Primary.Stop", index, Stop.Value);
            }
            if (ComplianceScript != null) {
                package.AddParameter("Measurement.Primary.Compliance", index, ComplianceScript);
            } else {
                package.AddParameter("Measurement.Primary.Compliance", index, Compliance.Value);
            }
            if (PowerComplianceScript != null) {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, PowerComplianceScript);
            } else {
                package.AddParameter("Measurement.Primary.PowerCompliance", index, PowerCompliance.Value);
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

            // A missing parameter leaves both the value and its script untouched.
            Parameter p = package.Parameters["Measurement.Primary.Start", index];
            if (p != null) {
                string str = null;
                // A string is tried first; only when none comes back is the parameter read as a
                // number.
                p.GetValue(ref str);
                if (str != null) {
                    StartScript = str;
                } else {
                    // Seeded with the current Start, which stays if GetValue writes nothing.
                    double value = base.Start.Value;
                    p.GetValue(ref value);
                    // Goes through the Start override, so any earlier StartScript is cleared.
                    Start = new FullScaleQualifiedDouble(value);
                }
            }
            p = package.Parameters["Measurement.Primary.Stop", index];
            if (p != null) {
                string str = null;
                p.GetValue(ref str);
                if (str != null) {
                    StopScript = str;
                } else {
                    double value = base.Stop.Value;
                    p.GetValue(ref value);
                    Stop = new FullScaleQualifiedDouble(value);
                }
            }
            p = package.Parameters["Measurement.Primary.Compliance", index];
            if (p != null) {
                string str = null;
                p.GetValue(ref str);
                if (str != null) {
                    ComplianceScript = str;
                } else {
                    double value = base.Compliance.Value;
                    p.GetValue(ref value);
                    Compliance = new FullScaleQualifiedDouble(value);
                }
            }
            p = package.Parameters["Measurement.Primary.PowerCompliance", index];
            if (p != null) {
                string str = null;
                p.GetValue(ref str);
                if (str != null) {
                    // Goes through the parse check, so text that parses as power compliance is not
                    // kept as a script.
                    PowerComplianceScript = str;
                } else {
                    double value = base.PowerCompliance.Value;
                    p.GetValue(ref value);
                    PowerCompliance = new FullScaleQualifiedDouble(value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes base.Start directly, bypassing the override, so startScript survives and is
        /// evaluated again next time.
        /// </summary>
        private void EvaluateStartScript(IScriptContext context) {
            if (startScript == null) return;

            try {
                // The catch rethrows unchanged, so NonNumericScriptException reaches Evaluate's
                // caller.
                base.Start = context.EvaluateAsNumeric(startScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }

        private void EvaluateStopScript(IScriptContext context) {
            if (stopScript == null) return;

            try {
                base.Stop = context.EvaluateAsNumeric(stopScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }

        private void EvaluateComplianceScript(IScriptContext context) {
            if (complianceScript == null) return;

            try {
                base.Compliance = context.EvaluateAsNumeric(complianceScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }

        private void EvaluatePowerComplianceScript(IScriptContext context) {
            if (powerComplianceScript == null) return;

            try {
                // Writes base.PowerCompliance directly, so the script is kept and PowerCompliant
                // stays false.
                base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }
    }
}
