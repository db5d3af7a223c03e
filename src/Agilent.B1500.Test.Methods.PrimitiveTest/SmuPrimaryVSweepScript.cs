namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Transport;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using System.Xml.Serialization;
    #region Script Setups

    /// <summary>
    /// Scriptable model for a primary SMU sweep on V axis.
    /// </summary>
    [XmlRoot("SmuPrimaryVSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuPrimaryVSweepScript : SmuPrimaryVSweepSetup, ISmuPrimaryVSweepScript
    {
        /// <summary>
        /// Each script field pairs with one setup property. Null means the concrete property value
        /// applies. A non-null string is evaluated by Evaluate and overrides that value. Pack and
        /// Unpack use the same rule to choose between writing a string and writing a number.
        /// </summary>
        private string locusScript;
        private string scaleScript;
        private string startScript;
        private string stopScript;
        private string stepWidthScript;
        private string complianceScript;
        private string powerComplianceScript;

        /// <summary>
        /// Constructs a new script setup.
        /// </summary>
        public SmuPrimaryVSweepScript() : base(configuration: new NullSetupContext(), locus: Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor.CreateVirtual(),
            synchronous: new SmuSynchronousVSweepScript())
        {
            // A new setup starts with no scripts, so every property reports its concrete base
            // value until a script is assigned.
            locusScript = null;
            scaleScript = null;
            startScript = null;
            stopScript = null;
            stepWidthScript = null;
            complianceScript = null;
            powerComplianceScript = null;
        }

        /// <summary>
        /// Prototype copy constructor. Script evaluation data are copied.
        /// </summary>
        /// <remarks>Note that this copy constructor is usually invoked via Clone.</remarks>
        /// <param name="x">Source setup</param>
        protected SmuPrimaryVSweepScript(SmuPrimaryVSweepScript x) : base(x)
        {
            // Script strings are copied along with the base state, so a clone evaluates the same
            // scripts as its source.
            locusScript = x.locusScript;
            scaleScript = x.scaleScript;
            startScript = x.startScript;
            stopScript = x.stopScript;
            stepWidthScript = x.stepWidthScript;
            complianceScript = x.complianceScript;
            powerComplianceScript = x.powerComplianceScript;
        }

        /// <summary>
        /// A generic query-set-read model of the primary sweep locus. Examples: sweep direction.
        /// </summary>
        [XmlIgnore]
        public override IDescriptor Locus
        {
            get
            {
                return base.Locus;
            }

            set
            {
                // The base value is stored before the script is cleared, so a base setter that
                // throws leaves the existing script in place. Assigning a concrete locus always
                // discards any locus script.
                base.Locus = value;
                locusScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating string data for locus.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string LocusScript
        {
            get
            {
                return locusScript;
            }

            set
            {
                locusScript = value;
            }
        }

        /// <summary>
        /// A generic query-set-read model of the primary sweep scale. Examples: linear.
        /// </summary>
        [XmlIgnore]
        public override IDescriptor Scale
        {
            get
            {
                return base.Scale;
            }

            set
            {
                // Assigning a concrete scale discards the scale script, so StepWidth and
                // StepWidths fall back to base behaviour.
                base.Scale = value;
                scaleScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating string data for scale.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string ScaleScript
        {
            get
            {
                return scaleScript;
            }

            set
            {
                scaleScript = value;
            }
        }

        /// <summary>
        /// A qualified primary sweep start value.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble Start
        {
            get
            {
                return base.Start;
            }
            set
            {
                // A concrete start replaces any start script, following the same order as Locus.
                base.Start = value;
                StartScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating numeric data for start.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string StartScript
        {
            get
            {
                return startScript;
            }

            set
            {
                startScript = value;
            }
        }

        /// <summary>
        /// A qualified primary sweep stop value.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble Stop
        {
            get
            {
                return base.Stop;
            }
            set
            {
                base.Stop = value;
                StopScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating numeric data for stop.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string StopScript
        {
            get
            {
                return stopScript;
            }

            set
            {
                stopScript = value;
            }
        }

        /// <summary>
        /// A qualified primary sweep step width.
        /// </summary>
        /// <remarks>
        /// If the scale script is set, then the setter does not validate the
        /// step width it has been set. Proper alignment of the scale and step
        /// width is capable on evaluation only. If a step width is set while there is a
        /// scale script, then the getter returns the calculated step width.
        /// </remarks>
        [XmlIgnore]
        public override IQualifiedDouble StepWidth
        {
            get
            {
                // While the scale is scripted, the base step width may not fit the final scale.
                // The getter therefore reports the step width calculated for a linear series.
                if (ScaleScript != null)
                {
                    return CalcStepWidthForLinearSeries();
                }

                return base.StepWidth;
            }
            set
            {
                // With a scale script pending, base validation is bypassed and the value is stored
                // through the linear-series path. Its alignment with the scale is checked only on
                // evaluation.
                if (scaleScript == null)
                {
                    base.StepWidth = value;
                }
                else
                {
                    SetStepWidthForLinearSeries(value);
                }

                // Any concrete step width drops the step width script, including one routed
                // through the linear-series path.
                StepWidthScript = null;
            }
        }

        /// <summary>
        /// An array with fixed valid step width values.
        /// </summary>
        /// <remarks>
        /// If scale script is set, then linear step width value sets are returned,
        /// since measurement is concerned linear.
        /// </remarks>
        [XmlIgnore]
        public override IQualifiedDouble[] StepWidths
        {
            get
            {
                if (ScaleScript != null)
                {
                    // A scripted scale is treated as linear until evaluation, so the fixed linear
                    // set is offered.
                    return typicalLinearStepWidths;
                }

                return base.StepWidths;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating numeric data for step width value.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string StepWidthScript
        {
            get
            {
                return stepWidthScript;
            }

            set
            {
                stepWidthScript = value;
            }
        }

        /// <summary>
        /// A qualified primary sweep step count.
        /// </summary>
        /// <remarks>
        /// The setter is not applicable. InvalidValidityQualifier is returned,
        /// if start, stop, or step width has been set with script.
        /// </remarks>
        [XmlIgnore]
        public override IQualifiedDouble StepCount
        {
            get
            {
                // Step count depends on start, stop and step width. If any of them is scripted,
                // the count cannot be known before evaluation, so NaN qualified as invalid is
                // returned.
                if (startScript != null || stopScript != null || stepWidthScript != null)
                {
                    return new IntegralQualifiedDouble(double.NaN, new InvalidValidityQualifier());
                }

                return base.StepCount;
            }
        }

        /// <summary>
        /// A qualified primary sweep compliance value.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            get
            {
                return base.Compliance;
            }

            set
            {
                base.Compliance = value;
                ComplianceScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating numeric data for compliance.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string ComplianceScript
        {
            get
            {
                return complianceScript;
            }

            set
            {
                complianceScript = value;
            }
        }

        /// <summary>
        /// A qualified primary sweep power compliance value.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble PowerCompliance
        {
            get
            {
                return base.PowerCompliance;
            }

            set
            {
                base.PowerCompliance = value;
                PowerComplianceScript = null;
            }
        }

        /// <summary>
        /// Gets/sets a script evaluating numeric data for power compliance.
        /// </summary>
        /// <remarks>
        /// For the evaluation rule
        /// see <see cref="SmuPrimaryVSweepScript.Evaluate"/> method.
        /// </remarks>
        public string PowerComplianceScript
        {
            get
            {
                return powerComplianceScript;
            }

            set
            {
                // The string is stored as a script only when ParseAsPowerCompliance rejects it
                // with ArgumentException. If parsing succeeds, the field keeps its previous value.
                // Assigning null, as the PowerCompliance setter does, clears the field only
                // through this catch path.
                try
                {
                    ParseAsPowerCompliance(value);
                }
                catch (ArgumentException)
                {
                    powerComplianceScript = value;
                }
            }
        }

        /// <summary>
        /// Indicates whether these settings are power compliant.
        /// </summary>
        /// <returns>True, if these settings are power compliant.</returns>
        /// <remarks>If power compliance script is set, then returns false,
        /// the setup might become power compliant on evaluation.</remarks>
        [XmlIgnore]
        public override bool PowerCompliant
        {
            get
            {
                // A pending power compliance script makes the setup report false, because the
                // final value is known only after evaluation.
                return powerComplianceScript == null && base.PowerCompliant;
            }
        }

        /// <summary>
        /// The secondary synchronous SMU sweep.
        /// </summary>

        [XmlIgnore]
        ISmuSynchronousSweepScript ISmuPrimarySweepScript.Synchronous => Synchronous;

        /// <summary>
        /// The secondary synchronous SMU sweep.
        /// </summary>

        [XmlIgnore]
        ISmuSynchronousVSweepScript ISmuPrimaryVSweepScript.Synchronous => Synchronous;

        /// <summary>
        /// The secondary SMU sweep. Sometimes called "synchronous".
        /// </summary>
        [XmlIgnore]
        public SmuSynchronousVSweepScript Synchronous => (SmuSynchronousVSweepScript)base.Synchronous;

        /// <summary>
        /// A spawned source sweep. Null, since a spawn is not applicable
        /// for primary sweep script setups.
        /// </summary>
        [XmlIgnore]
        public override SmuSynchronousVSweepSetup SynchronousIO
        {
            get
            {
                // The spawned sweep is hidden here and assignments are ignored.
                // ScriptableSynchronousIO reaches the base value.
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// A spawned source sweep as a script setup.
        /// </summary>
        public virtual SmuSynchronousVSweepScript ScriptableSynchronousIO
        {
            get
            {
                // The explicit cast throws InvalidCastException if base.SynchronousIO holds any
                // other non-null type.
                return (SmuSynchronousVSweepScript)base.SynchronousIO;
            }

            set
            {
                base.SynchronousIO = value;
            }
        }

        /// <summary>
        /// Provides a deep copy of this object.
        /// </summary>
        /// <returns>A clone object.</returns>
        public override object Clone()
        {
            return new SmuPrimaryVSweepScript(this);
        }

        /// <summary>
        /// Evaluates contained script and if a script is satisfied updates a value of the corresponding setup property.
        /// </summary>
        /// <remarks>A script is satisfied if a script returns a string for LocusScript or a double for StartScript, StopScript, StepWidthScript,
        /// ComplianceScript, or PowerComplianceScript.
        /// <para>If evaluated value of a StepWidthScript becomes different than the calculated
        /// value of the step width for linear series, an exception is thrown. Though if StartScript or StopScript becomes
        /// satisfied first, then the  evaluated StepWidthScript value replaces the calculated step width value.
        /// <para>Also, if PowerComplianceScript is satisfied, but power compliant, then an exception is thrown.</para></para>
        /// <para>Moreover, if a Synchronous script setup is enabled, then script setup's Evaluate is called.</para>
        /// </remarks>
        /// <param name="context">An evaluation context.</param>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            // This snapshot of the step width is taken before any script runs. It is cloned so it
            // is independent of the instance the base returns. If start or stop is re-evaluated
            // without a step width script, the snapshot is reapplied so the step width stays fixed
            // while the boundaries move.
            var previousEvaluatedStepWidth = (IQualifiedDouble)(((ICloneable)base.StepWidth).Clone());
            bool isSweepingBoundarySatisfied = false;

            // Order matters here. Locus and scale are settled before the boundaries, and the step
            // width is applied last so that it sees the new start and stop.
            EvaluateLocusScript(context);
            EvaluateScaleScript(context);
            if (EvaluateStartScript(context))
            {
                isSweepingBoundarySatisfied = true;
            }

            if (EvaluateStopScript(context))
            {
                isSweepingBoundarySatisfied = true;
            }

            // A satisfied step width script applies its own value. Only when there is none and a
            // boundary changed is the previous width restored. With neither kind of script, the
            // step width is left untouched.
            if (!EvaluateStepWidthScript(context))
            {
                if (isSweepingBoundarySatisfied)
                {
                    FixStepWidth(previousEvaluatedStepWidth);
                }
            }

            EvaluateComplianceScript(context);
            EvaluatePowerComplianceScript(context);

            // The synchronous sweep is evaluated only when it is enabled, and only after all
            // primary values are set.
            if (Synchronous.Enabled)
            {
                if (Synchronous is IScript spawnedScript)
                {
                    spawnedScript.Evaluate(context);
                }
            }
        }

        /// <summary>
        /// Packs up setup data.
        /// </summary>
        /// <param name="package">A parameter package.</param>
        public void Pack(IParameterPack package)
        {
            // Each value is packed as its script string when one is set, otherwise as the concrete
            // number. Unpack tells the two apart by reading a string first. Locus and scale are
            // always strings; without a script they are the descriptor's ToString text.
            Throw.ForNull(package);
            package.AddParameter("Measurement.Primary.Locus", 0, this.LocusScript == null ? this.Locus.ToString() : this.LocusScript);
            package.AddParameter("Measurement.Primary.Scale", 0, this.ScaleScript == null ? this.Scale.ToString() : this.ScaleScript);
            if (this.StartScript != null)
            {
                package.AddParameter("Measurement.Primary.Start", 0, this.StartScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Start", 0, this.Start.Value);
            }

            if (this.StopScript != null)
            {
                package.AddParameter("Measurement.Primary.Stop", 0, this.StopScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Stop", 0, this.Stop.Value);
            }

            if (this.StepWidthScript != null)
            {
                package.AddParameter("Measurement.Primary.Step", 0, this.StepWidthScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Step", 0, this.StepWidth.Value);
            }

            if (this.ComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.Compliance", 0, this.ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Compliance", 0, this.Compliance.Value);
            }

            if (this.PowerComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", 0, this.PowerComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", 0, this.PowerCompliance.Value);
            }

            // Synchronous parameters are written only when enabled. Unpack reads them back under
            // the same condition, using this object's current Enabled state, which is not read
            // from the package.
            if (this.Synchronous.Enabled)
            {
                this.Synchronous.Pack(package);
            }
        }

        /// <summary>
        /// Unpacks setup data.
        /// </summary>
        /// <param name="package">A parameter package.</param>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            // A parameter that is missing from the package leaves its property unchanged.
            var locus = package.Parameters["Measurement.Primary.Locus"];
            if (locus != null)
            {
                string buf = null;
                locus.GetValue(ref buf);
                // Text that names a known locus restores the concrete value. Any other text is
                // kept as a locus script. Scale below follows the same rule.
                var l = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.FindInLoci(buf);
                if (l != null)
                {
                    this.Locus = l;
                }
                else
                {
                    LocusScript = buf;
                }
            }

            var scale = package.Parameters["Measurement.Primary.Scale"];
            if (scale != null)
            {
                string buf = null;
                scale.GetValue(ref buf);
                var sc = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SweepScale.FindInSet(buf);
                if (sc != null)
                {
                    this.Scale = sc;
                }
                else
                {
                    ScaleScript = buf;
                }
            }

            var start = package.Parameters["Measurement.Primary.Start"];
            if (start != null)
            {
                string buf = null;
                start.GetValue(ref buf);
                // A string-typed parameter was packed from a script. Otherwise it is read as a
                // number, seeded with the current value, which stays if GetValue leaves it
                // unchanged.
                if (buf != null)
                {
                    StartScript = buf;
                }
                else
                {
                    double val = this.Start.Value;
                    start.GetValue(ref val);
                    this.Start = new FullScaleQualifiedDouble(val);
                }
            }

            var stop = package.Parameters["Measurement.Primary.Stop"];
            if (stop != null)
            {
                string buf = null;
                stop.GetValue(ref buf);
                if (buf != null)
                {
                    StopScript = buf;
                }
                else
                {
                    double val = this.Stop.Value;
                    stop.GetValue(ref val);
                    this.Stop = new FullScaleQualifiedDouble(val);
                }
            }

            var stepWidth = package.Parameters["Measurement.Primary.Step"];
            if (stepWidth != null)
            {
                string buf = null;
                stepWidth.GetValue(ref buf);
                if (buf != null)
                {
                    StepWidthScript = buf;
                }
                else
                {
                    double val = this.StepWidth.Value;
                    stepWidth.GetValue(ref val);
                    // Scale is unpacked first, so this overriding setter already sees any scale
                    // script and may take the linear-series path.
                    this.StepWidth = new FullScaleQualifiedDouble(val);
                }
            }

            var compliance = package.Parameters["Measurement.Primary.Compliance"];
            if (compliance != null)
            {
                string buf = null;
                compliance.GetValue(ref buf);
                if (buf != null)
                {
                    this.ComplianceScript = buf;
                }
                else
                {
                    double val = this.Compliance.Value;
                    compliance.GetValue(ref val);
                    this.Compliance = new FullScaleQualifiedDouble(val);
                }
            }

            var pwrCompliance = package.Parameters["Measurement.Primary.PowerCompliance"];
            if (pwrCompliance != null)
            {
                double val;
                string buf = null;
                pwrCompliance.GetValue(ref buf);
                if (buf != null)
                {
                    this.PowerComplianceScript = buf;
                }
                else
                {
                    val = this.PowerCompliance.Value;
                    pwrCompliance.GetValue(ref val);
                    try
                    {
                        // An out-of-range value whose magnitude is within WrongMaxPower is
                        // replaced by RightMaxPower rather than stored as packed. Anything larger
                        // is rethrown.
                        this.PowerCompliance = new FullScaleQualifiedDouble(val);
                    }
                    catch (SmuPwrCmpOutOfRangeException oor)
                    {
                        if(Math.Abs(val) <= IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower)
                        {
                            this.PowerCompliance = new FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
                        }
                        else
                        {
                            throw oor;
                        }
                    }
                }
            }

            if (this.Synchronous.Enabled)
            {
                this.Synchronous.Unpack(package);
            }
        }
        #endregion

        #region Evaluators
        /// <summary>
        /// Evaluators write to the base properties directly, so the script survives evaluation and
        /// can run again. Going through the overriding setters here would clear it.
        /// </summary>
        void EvaluateLocusScript(IScriptContext context)
        {
            if (locusScript == null)
            {
                return;
            }

            try 
            { 
                var buf = context.EvaluateAsString(locusScript);
                var l = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.FindInLoci(buf);
                if (l == null)
                {
                    // A result that matches no locus is rejected with the list of valid loci,
                    // rather than leaving the previous locus in place.
                    throw new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuSweepLocusOutOfOptionsException(buf, Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.Loci);
                }

                base.Locus = l;
            }
            catch (NonStringScriptException)
            {
                throw;
            }
        }

        void EvaluateScaleScript(IScriptContext context)
        {
            if (scaleScript == null)
            {
                return;
            }

            string buf = string.Empty;
            try
            {
                buf = context.EvaluateAsString(scaleScript);
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            // The evaluated text must name one of Scales; otherwise evaluation stops with an
            // exception listing them.
            var sc = DescriptorFinder.Find(buf, Scales);
            if (sc == null)
            {
                throw new SmuSweepScaleOutOfOptionsException(buf, Scales);
            }

            base.Scale = sc;
        }

        /// <summary>
        /// Returns true when the start was re-evaluated, which tells Evaluate that a boundary
        /// moved.
        /// </summary>
        bool EvaluateStartScript(IScriptContext context)
        {
            if (startScript == null)
            {
                return false;
            }

            try
            {
                base.Start = context.EvaluateAsNumeric(startScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }

            return true;
        }

        bool EvaluateStopScript(IScriptContext context)
        {
            if (stopScript == null)
            {
                return false;
            }

            try
            {
                base.Stop = context.EvaluateAsNumeric(stopScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }

            return true;
        }

        bool EvaluateStepWidthScript(IScriptContext context)
        {
            if (stepWidthScript == null)
            {
                return false;
            }

            try
            {
                // The value is applied through FixStepWidth, the same path Evaluate uses to
                // restore the earlier width.
                FixStepWidth(context.EvaluateAsNumeric(stepWidthScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }

            return true;
        }

        void EvaluateComplianceScript(IScriptContext context)
        {
            if (complianceScript == null)
            {
                return;
            }

            try
            {
                base.Compliance = context.EvaluateAsNumeric(complianceScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        void EvaluatePowerComplianceScript(IScriptContext context)
        {
            if (powerComplianceScript == null)
            {
                return;
            }

            try
            {
                base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        #endregion
    }
}
