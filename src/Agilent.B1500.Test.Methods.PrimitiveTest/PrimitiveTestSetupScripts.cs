/*
 * Scriptable variants of the high-resolution and high-speed ADC setup objects, where each setting
 * can hold either a concrete value or a script string to be resolved later. Assigning a concrete
 * value through a public setter discards any pending script. Evaluate asks an IScriptContext for
 * the script's result and writes it through the base property, so the script text is kept for
 * later evaluations. HrAdcScript holds a mode and three integration-time objects, evaluates the
 * mode first and then the active integration-time object. It also packs and unpacks these settings
 * to a parameter pack under fixed names, writing script text where present and the value
 * otherwise. NullHrAdcScript is a placeholder whose members are empty or null.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using System.Xml.Serialization;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;

    /// <summary>
    /// Placeholder implementation: the mode script always reads as an empty string and ignores
    /// assignments, and the three integration-time accessors return null, so callers must check
    /// them before dereferencing.
    /// </summary>
    public class NullHrAdcScript : NullHrAdcSetup, IHrAdcScript, IHrAdcSetup
    {
        public NullHrAdcScript() { }

        /// <summary>
        /// Returns an empty string rather than null, so a null check alone does not detect the
        /// absence of a script here.
        /// </summary>
        public String ModeScript { get { return String.Empty; } set { } }

        public IHrAdcAutoIntegTimeScript Auto { get { return null; } }
        public IHrAdcManualIntegTimeScript Manual { get { return null; } }
        public IHrAdcPlcIntegTimeScript Plc { get { return null; } }
    }

    [XmlRoot(ElementName = "HrAdcPlcIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class HrAdcPlcIntegTimeScript : HrAdcPlcIntegTimeSetup, IHrAdcPlcIntegTimeScript, IHrAdcPlcIntegTimeSetup, IScript
    {
        /// <summary>
        /// Null means the numeric Coeff is authoritative; a non-null value is script text that
        /// replaces Coeff each time Evaluate runs.
        /// </summary>
        private String coeffScript;

        public HrAdcPlcIntegTimeScript ()
        {
            this.coeffScript = null;
        }

        /// <summary>
        /// Copy constructor behind Clone; sharing the script string reference is harmless because
        /// strings are immutable.
        /// </summary>
        protected HrAdcPlcIntegTimeScript (HrAdcPlcIntegTimeScript x)
            : base(x)
        {
            this.coeffScript = x.coeffScript;
        }


        #region Settings

        /// <inheritdoc />
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get { return base.Coeff; }
            set
            {
                // The base value is stored first and the script cleared afterwards, so a later
                // Evaluate cannot overwrite an explicitly chosen coefficient.
                base.Coeff = value;

                this.coeffScript = null;
            }
        }

        /// <inheritdoc />
        public String CoeffScript
        {
            get { return this.coeffScript; }
            // Setting the script leaves the current Coeff untouched; the old numeric value stays
            // in effect until Evaluate runs.
            set { this.coeffScript = value; }
        }

        #endregion


        #region ICloneable Members

        /// <inheritdoc />
        public override Object Clone()
        {
            // Going through the copy constructor keeps the pending script in the clone, which a
            // base-class Clone would not carry.
            return new HrAdcPlcIntegTimeScript(this);
        }

        #endregion


        #region IScript Members

        /// <inheritdoc />
        public void Evaluate (IScriptContext context)
        {
            // Script resolution must finish before CommitSetting so that the committed value is
            // the evaluated one.
            Throw.ForNull(context);

            // Scripts for numeric values
            EvaluateCoeffScript(context);

            // Commit the modified values to the model
            CommitSetting();
        }
        #endregion


        /// <summary>
        /// Does nothing when no script is set. The result goes to base.Coeff rather than
        /// this.Coeff, because the override would null coeffScript and a second Evaluate in another
        /// context would have nothing to re-run.
        /// </summary>
        private void EvaluateCoeffScript (IScriptContext context)
        {
            if (this.coeffScript == null)
            {
                return;
            }

            try
            {
                base.Coeff = context.EvaluateAsNumeric(this.coeffScript);
            }
            catch (NonNumericScriptException)
            {
                // Rethrown unchanged, so a non-numeric result reaches the caller and CommitSetting
                // in Evaluate is skipped.
                throw;
            }
        }
    }

    /// <summary>
    /// Aggregates the high-resolution ADC mode and its integration-time objects. The mode may be
    /// scripted here, and the coefficient is scripted inside whichever integration-time object is
    /// active.
    /// </summary>
    [XmlRoot(ElementName = "HrAdcScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class HrAdcScript : HrAdcSetup, IHrAdcScript, IHrAdcSetup, IScript, IPackable, IPackableItem
    {
        private String modeScript;

        /// <summary>
        /// Supplies one script-capable object for each integration-time kind, which is what the
        /// casts in IntegTime, Auto, Manual, Plc and the Scriptable*IO getters depend on.
        /// </summary>
        public HrAdcScript ()
            : base(new NullSetupContext(), new HrAdcAutoIntegTimeScript(), new HrAdcManualIntegTimeScript(), new HrAdcPlcIntegTimeScript())
        {
            this.modeScript = null;
        }

        /// <summary>
        /// Copies the pending mode script; the base copy handles the remaining settings.
        /// </summary>
        protected HrAdcScript (HrAdcScript x)
            : base(x)
        {
            this.modeScript = x.modeScript;
        }


        #region Settings
        /// <inheritdoc />
        [XmlIgnore]
        public override IDescriptor Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                // Choosing a concrete mode drops any pending mode script, mirroring the Coeff
                // setters of the integration-time classes.
                base.Mode = value;

                this.modeScript = null;
            }
        }

        /// <inheritdoc />
        public String ModeScript
        {
            get { return this.modeScript; }
            set { this.modeScript = value; }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public IHrAdcIntegTimeScript IntegTime
        {
            get
            {
                // The cast requires the active object to implement IHrAdcIntegTimeScript, which
                // holds for the objects created by the default constructor.
                return (IHrAdcIntegTimeScript)base.IntegTime;
            }
            set
            {
                base.IntegTime = value;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        IHrAdcAutoIntegTimeScript IHrAdcScript.Auto
        {
            get
            {
                // Returns the same instance as the public Auto property, only typed through the
                // interface.
                return (IHrAdcAutoIntegTimeScript)Auto;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public new HrAdcAutoIntegTimeScript Auto
        {
            get
            {
                return (HrAdcAutoIntegTimeScript)base.Auto;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override HrAdcAutoIntegTimeSetup AutoIO
        {
            // Hidden from callers and the serializer: reads give null and writes are discarded.
            // The real object is reached through ScriptableAutoIO, which goes straight to
            // base.AutoIO.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Turns on an internal serialization hack that will only serialize
        /// <see cref="HrAdcAutoIntegTimeScript"/> types and not simple
        /// <see cref="HrAdcAutoIntegTimeSetup"/> types.
        /// </summary>
        public virtual HrAdcAutoIntegTimeScript ScriptableAutoIO
        {
            get
            {
                // The cast succeeds when base.AutoIO is null or a HrAdcAutoIntegTimeScript, as
                // supplied by the default constructor.
                return (HrAdcAutoIntegTimeScript)base.AutoIO;
            }
            set
            {
                base.AutoIO = value;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        IHrAdcManualIntegTimeScript IHrAdcScript.Manual
        {
            get
            {
                // Same instance as the public Manual property, typed through the interface.
                return (IHrAdcManualIntegTimeScript)Manual;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public new HrAdcManualIntegTimeScript Manual
        {
            get
            {
                // Valid only while the base holds the HrAdcManualIntegTimeScript created by the
                // default constructor or assigned through ScriptableManualIO.
                return (HrAdcManualIntegTimeScript)base.Manual;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override HrAdcManualIntegTimeSetup ManualIO
        {
            // Hidden as for AutoIO; ScriptableManualIO carries the manual integration object
            // instead.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Turns on an internal serialization hack that will only serialize
        /// <see cref="HrAdcManualIntegTimeScript"/> types and not simple
        /// <see cref="HrAdcManualIntegTimeSetup"/> types.
        /// </summary>
        public virtual HrAdcManualIntegTimeScript ScriptableManualIO
        {
            get
            {
                // Reads the base field directly because the ManualIO override above always returns
                // null.
                return (HrAdcManualIntegTimeScript)base.ManualIO;
            }
            set
            {
                base.ManualIO = value;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        IHrAdcPlcIntegTimeScript IHrAdcScript.Plc
        {
            get
            {
                // Same instance as the public Plc property, typed through the interface.
                return (IHrAdcPlcIntegTimeScript)Plc;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public new HrAdcPlcIntegTimeScript Plc
        {
            get
            {
                return (HrAdcPlcIntegTimeScript)base.Plc;
            }
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override HrAdcPlcIntegTimeSetup PlcIO
        {
            // Hidden as for AutoIO; ScriptablePlcIO carries the PLC integration object instead.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Turns on an internal serialization hack that will only serialize
        /// <see cref="HrAdcPlcIntegTimeScript"/> types and not simple
        /// <see cref="HrAdcPlcIntegTimeSetup"/> types.
        /// </summary>
        public virtual HrAdcPlcIntegTimeScript ScriptablePlcIO
        {
            get
            {
                // Reads the base field directly because the PlcIO override always returns null.
                return (HrAdcPlcIntegTimeScript)base.PlcIO;
            }
            set
            {
                base.PlcIO = value;
            }
        }

        #endregion


        #region ICloneable Members

        /// <inheritdoc />
        public override Object Clone()
        {
            // Clones through the copy constructor so the mode script is preserved.
            return new HrAdcScript(this);
        }
        #endregion


        #region IScript Members
        /// <inheritdoc />
        public void Evaluate (IScriptContext context)
        {
            // The mode goes first because resolving it can replace the active integration-time
            // object. The object evaluated below is the one current after that change, and its
            // copied coeff script is then resolved. No CommitSetting runs here, since each
            // integration-time Evaluate commits its own value.
            Throw.ForNull(context);

            // Scripts for enum values
            EvaluateModeScript(context);

            // A non-scriptable integration-time object is left as it is.
            if (base.IntegTime is IScript)
            {
                ((IScript)base.IntegTime).Evaluate(context);
            }
        }


        #endregion


        #region IPackable Members

        /// <inheritdoc />
        public void Pack (IParameterPack package)
        {
            // Single-item form; writes at index 0.
            Pack(package, 0);
        }

        /// <inheritdoc />
        public void Pack (IParameterPack package, Int32 index)
        {
            // Writes three parameters at the given index: the auto-zero switch text, the mode, and
            // the coefficient. For the mode and coefficient, the script text is written when one
            // is pending and the concrete value otherwise.
            Throw.ForNull(package);

            package.AddParameter("Measurement.Adc.HighResolution.AutoZero", index, AutoZeroSwitch.ToString());

            if (this.modeScript != null)
            {
                package.AddParameter("Measurement.Adc.HighResolution.Mode", index, this.modeScript);
            }
            else
            {
                package.AddParameter("Measurement.Adc.HighResolution.Mode", index, Mode.ToString());
            }

            // The script text comes from the scriptable IntegTime view, while the numeric fallback
            // is read from the same object through base.IntegTime.
            if (this.IntegTime.CoeffScript != null)
            {
                package.AddParameter("Measurement.Adc.HighResolution.Coeff", index, this.IntegTime.CoeffScript);
            }
            else
            {
                package.AddParameter("Measurement.Adc.HighResolution.Coeff", index, base.IntegTime.Coeff.Value);
            }
        }
        #endregion

        #region IUnpackable Members

        /// <inheritdoc />
        public void Unpack (IParameterPack package)
        {
            // Single-item form; reads from index 0.
            Unpack(package, 0);
        }

        /// <inheritdoc />
        public void Unpack (IParameterPack package, Int32 index)
        {
            Throw.ForNull(package);

            // Each parameter is optional: a missing entry leaves the current setting unchanged.
            Parameter autoParam = package.Parameters["Measurement.Adc.HighResolution.AutoZero", index];
            if (autoParam != null)
            {
                String value = null;
                autoParam.GetValue(ref value);

                // Text that matches no known switch is ignored, so the existing auto-zero setting
                // survives.
                Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Switch @switch = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Switch.FindInSet(value);
                if (@switch != null)
                {
                    base.AutoZeroSwitch = @switch;
                }
            }

            Parameter modeParam = package.Parameters["Measurement.Adc.HighResolution.Mode", index];
            if (modeParam != null)
            {
                String value = null;
                modeParam.GetValue(ref value);

                IDescriptor descriptor;

                // Known mode names are applied as a concrete descriptor through this.Mode, which
                // also clears modeScript. Any other text is treated as a script, and the current
                // Mode stays until Evaluate resolves it.
                descriptor = HrAdcIntegTimeSetup.IntegrationMode.FindInSet(value);
                if (descriptor != null)
                {
                    this.Mode = descriptor;
                }
                else
                {
                    // Writing the field directly, rather than through Mode, keeps the current
                    // descriptor in place while the script is stored.
                    this.modeScript = value;
                }
            }

            Parameter coeffParam = package.Parameters["Measurement.Adc.HighResolution.Coeff", index];
            if (coeffParam != null)
            {
                String scriptValue = null;
                // The string read is tried first; a non-null result is taken as script text.
                coeffParam.GetValue(ref scriptValue);

                if (scriptValue != null)
                {
                    // Only the script is stored; the numeric Coeff keeps its old value until
                    // evaluation.
                    this.IntegTime.CoeffScript = scriptValue;
                }
                else
                {
                    // The variable is seeded with the current coefficient, so if GetValue leaves
                    // the ref argument untouched the existing value is written back.
                    Double value = base.IntegTime.Coeff.Value;
                    coeffParam.GetValue(ref value);

                    // Assigning through the integration-time object's Coeff reaches the override
                    // in HrAdcPlcIntegTimeScript when that object is active, which also clears its
                    // coeff script.
                    base.IntegTime.Coeff = new FullScaleQualifiedDouble(value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing when no mode script is pending. The active integration-time object is
        /// captured before the mode changes, so a swap can be detected afterwards. base.Mode is
        /// used so that modeScript survives for later evaluations.
        /// </summary>
        private void EvaluateModeScript (IScriptContext context)
        {
            if (this.modeScript == null)
            {
                return;
            }

            try
            {
                var oldIntegTime = (IHrAdcIntegTimeScript)base.IntegTime;
                // The script must yield a string, which is matched against the descriptors in
                // base.Modes.
                base.Mode = DescriptorResolver.Resolve(context.EvaluateAsString(this.modeScript),
                                                       base.Modes);
                var newIntegTime = (IHrAdcIntegTimeScript)base.IntegTime;

                // Reference comparison: if the mode change kept the same object, its settings are
                // already correct and nothing is copied.
                if (newIntegTime != oldIntegTime)
                {
                    // The integration time objects were instantiated from the model,
                    // not scripted.  Therefore their script properties were null.
                    // Copy the old object's numeric settings to the new object and,
                    // if non-null, copy the scripted value.
                    if (oldIntegTime.CoeffScript == null)
                    {
                        // Either the numeric coefficient or the pending script is carried over,
                        // not both. The new object's own Evaluate, called after this method, then
                        // resolves a copied script.
                        newIntegTime.Coeff = oldIntegTime.Coeff;
                    }
                    else
                    {
                        newIntegTime.CoeffScript = oldIntegTime.CoeffScript;
                    }
                }
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException ex)
            {
                // Translated into the mode-specific exception, carrying the unresolved text and
                // the set of permitted modes.
                throw new HrAdcIntegModeOutOfOptionsException(ex.Value, base.Modes);
            }
        }
    }

    /// <summary>
    /// Describes a high-speed ADC settings that allows scripting for auto-averaging
    /// integration.
    /// </summary>
    [XmlRoot(ElementName = "HsAdcAutoAveragingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class HsAdcAutoAveragingScript : HsAdcAutoAveragingSetup, IHsAdcAutoAveragingScript, IHsAdcAveragingScript, IScript
    {
        /// <summary>
        /// Null means Coeff is authoritative; non-null script text replaces Coeff whenever Evaluate
        /// runs.
        /// </summary>
        private String coeffScript;


        public HsAdcAutoAveragingScript ()
        {
            this.coeffScript = null;
        }

        /// <summary>
        /// Copy constructor used by Clone; keeps the pending script.
        /// </summary>
        protected HsAdcAutoAveragingScript (HsAdcAutoAveragingScript x)
            : base(x)
        {
            this.coeffScript = x.coeffScript;
        }


        #region Settings

        /// <inheritdoc />
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get { return base.Coeff; }
            set
            {
                // An explicit coefficient wins over any script: the value is stored first, then
                // the script is dropped.
                base.Coeff = value;

                this.coeffScript = null;
            }
        }

        /// <inheritdoc />
        public String CoeffScript
        {
            get { return this.coeffScript; }
            // Setting the script does not alter Coeff until Evaluate is called.
            set { this.coeffScript = value; }
        }

        #endregion


        #region ICloneable Members

        /// <inheritdoc />
        public override Object Clone()
        {
            return new HsAdcAutoAveragingScript(this);
        }
        #endregion


        #region IScript Members

        /// <inheritdoc />
        public void Evaluate (IScriptContext context)
        {
            // The script is resolved before CommitSetting, so the model receives the evaluated
            // coefficient.
            Throw.ForNull(context);

            // Scripts for numeric values
            EvaluateCoeffScript(context);

            // Commit the modified values to the model
            CommitSetting();
        }
        #endregion


        /// <summary>
        /// The result is written to base.Coeff so that coeffScript is kept for re-evaluation;
        /// through this.Coeff it would be cleared.
        /// </summary>
        private void EvaluateCoeffScript (IScriptContext context)
        {
            if (this.coeffScript == null)
            {
                return;
            }

            try
            {
                base.Coeff = context.EvaluateAsNumeric(this.coeffScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }


    }

    /// <summary>
    /// Describes a high-speed ADC settings that allows scripting for manual
    /// integration.
    /// </summary>
    [XmlRoot(ElementName = "HsAdcManualAveragingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class HsAdcManualAveragingScript : HsAdcManualAveragingSetup, IHsAdcManualAveragingScript, IHsAdcAveragingScript, IScript
    {
        /// <summary>
        /// Same contract as the auto-averaging variant: null defers to Coeff, and non-null text
        /// overrides it on Evaluate.
        /// </summary>
        private String coeffScript;

        public HsAdcManualAveragingScript ()
        {
            this.coeffScript = null;
        }

        protected HsAdcManualAveragingScript (HsAdcManualAveragingScript x)
            : base(x)
        {
            // Carries the pending script into clones.
            this.coeffScript = x.coeffScript;
        }


        #region Settings

        /// <inheritdoc />
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get { return base.Coeff; }
            set
            {
                // Clears the script after storing the value, so later evaluation cannot replace an
                // explicit coefficient.
                base.Coeff = value;

                this.coeffScript = null;
            }
        }

        /// <inheritdoc />
        public String CoeffScript
        {
            get { return this.coeffScript; }
            set { this.coeffScript = value; }
        }

        #endregion


        #region ICloneable Members

        /// <inheritdoc />
        public override Object Clone()
        {
            return new HsAdcManualAveragingScript(this);
        }
        #endregion


        #region IScript Members

        /// <inheritdoc />
        public void Evaluate (IScriptContext context)
        {
            // Evaluation precedes CommitSetting; a non-numeric script throws before anything is
            // committed.
            Throw.ForNull(context);

            // Scripts for numeric values
            EvaluateCoeffScript(context);

            // Commit the modified values to the model
            CommitSetting();
        }
        #endregion


        /// <summary>
        /// No-op without a script; the base setter is used so the script text remains for later
        /// calls.
        /// </summary>
        private void EvaluateCoeffScript (IScriptContext context)
        {
            if (this.coeffScript == null)
            {
                return;
            }

            try
            {
                base.Coeff = context.EvaluateAsNumeric(this.coeffScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }


    }

    /// <summary>
    /// Describes a high-speed ADC settings that allows scripting for PLC integration.
    /// </summary>
    [XmlRoot(ElementName = "HsAdcPlcAveragingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class HsAdcPlcAveragingScript : HsAdcPlcAveragingSetup, IHsAdcPlcAveragingScript, IHsAdcAveragingScript, IScript
    {
        /// <summary>
        /// Same contract as the other averaging variants: a non-null script overrides Coeff when
        /// evaluated.
        /// </summary>
        private String coeffScript;


        public HsAdcPlcAveragingScript ()
        {
            this.coeffScript = null;
        }

        protected HsAdcPlcAveragingScript (HsAdcPlcAveragingScript x)
            : base(x)
        {
            // Carries the pending script into clones.
            this.coeffScript = x.coeffScript;
        }


        #region Settings

        /// <inheritdoc />
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get { return base.Coeff; }
            set
            {
                // An explicit coefficient discards the pending script.
                base.Coeff = value;

                this.coeffScript = null;
            }
        }

        /// <inheritdoc />
        public String CoeffScript
        {
            get { return this.coeffScript; }
            set { this.coeffScript = value; }
        }

        #endregion


        #region ICloneable Members

        /// <inheritdoc />
        public override Object Clone()
        {
            return new HsAdcPlcAveragingScript(this);
        }
        #endregion


        #region IScript Members

        /// <inheritdoc />
        public void Evaluate (IScriptContext context)
        {
            // Evaluation precedes CommitSetting so the committed coefficient is the scripted
            // result.
            Throw.ForNull(context);

            // Scripts for numeric values
            EvaluateCoeffScript(context);

            // Commit the modified values to the model
            CommitSetting();
        }
        #endregion


        /// <summary>
        /// No-op without a script; writing base.Coeff preserves the script text for later
        /// evaluations.
        /// </summary>
        private void EvaluateCoeffScript (IScriptContext context)
        {
            if (this.coeffScript == null)
            {
                return;
            }

            try
            {
                base.Coeff = context.EvaluateAsNumeric(this.coeffScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
    }
}
