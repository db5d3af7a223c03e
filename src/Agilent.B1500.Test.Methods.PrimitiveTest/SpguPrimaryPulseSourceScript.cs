namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Diagnostics.CodeAnalysis;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;

    // <summary>
    // Represents the setup primitive with script capability for the 
    // primary pulse source for SPGU pulsing.
    // </summary>
    public class SpguPrimaryPulseSourceScript : 
        SpguPrimaryPulseSourceSetup ,ISpguPulseSourceScript
    {
        #region Private Variables
        /// <summary>
        /// Pending scripts for the six pulse parameters. Each is null while its numeric property
        /// holds the setting, and each takes precedence over that property in Pack.
        /// </summary>
        string baseScript;
        string peakScript;
        string delayScript;
        string widthScript;
        string leadingScript;
        string trailingScript;
        #endregion

        #region Public Members
        // <summary>
        // Initializes a new instance of the SpguPrimaryPulseSourceScript class.
        // This sets the setting to a virtual one channel SPGU configuration in the null
        // setup context. 
        // </summary>
        public SpguPrimaryPulseSourceScript() : this(new NullSetupContext(), SpguDescriptor.CreateVirtual()) { }

        // <summary>
        // Initializes a new instance of the SpguPrimaryPulseSourceScript class. 
        // This sets the setting to the item specified by the SPGU configuration. 
        // </summary>
        // <param name="context">The setup context to use.</param>
        // <param name="spguDscr">The SPGU descriptor.</param>
        // <remarks>
        // This sets up the setting without the null setup context.
        // </remarks>
        public SpguPrimaryPulseSourceScript(ISetupContext context, SpguDescriptor spguDscr)
            : base(context, spguDscr) 
        {
            // All six start null, so Pack writes the numeric defaults.
            this.baseScript = null;
            this.peakScript = null;
            this.delayScript = null;
            this.widthScript = null;
            this.leadingScript = null;
            this.trailingScript = null;
        }

        // <summary>
        // Initializes a new instance of the SpguPrimaryPulseSourceScript class 
        // within the specified script setting.
        // </summary>
        // <param name="x">The script setting.</param>
        protected SpguPrimaryPulseSourceScript(SpguPrimaryPulseSourceScript x) : base(x) 
        {
            // Copies every pending script so the clone packs and evaluates the same texts.
            this.baseScript = x.baseScript;
            this.peakScript = x.peakScript;
            this.delayScript = x.delayScript;
            this.widthScript = x.widthScript;
            this.leadingScript = x.leadingScript;
            this.trailingScript = x.trailingScript;
        }

        // <summary>
        // Gets or sets the pulse base of SpguPrimaryPulseSourceScript.
        // </summary>
        public override IQualifiedDouble Base 
        { 
            get
            {
                return base.Base;
            }
            set
            {
                base.Base = value;
                // Clears only the base script. The other five scripts are unaffected.
                this.baseScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse base script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the base property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Base is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string BaseScript
        {
            get
            {
                return this.baseScript;
            }
            set
            {
                // Base is left unchanged until Evaluate runs. Unlike the load script, null is
                // accepted here and clears the script.
                this.baseScript = value;
            }
        }

        // <summary>
        // Gets or sets the pulse peak of SpguPrimaryPulseSourceScript.
        // </summary>
        public override IQualifiedDouble Peak 
        { 
            get
            {
                return base.Peak;
            }
            set
            {
                base.Peak = value;
                // Clears only the peak script.
                this.peakScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse peak script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the peak property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Peak is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string PeakScript
        {
            get
            {
                return this.peakScript;
            }
            set
            {
                this.peakScript = value;
            }
        }

        // <summary>
        // Gets or sets the pulse delay of SpguPrimaryPulseSourceScript.
        // </summary>
        public override IQualifiedDouble Delay { 
            get
            {
                return base.Delay;
            }
            set
            {
                base.Delay = value;
                // Clears only the delay script.
                this.delayScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse delay script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the delay property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Delay is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string DelayScript
        {
            get
            {
                return this.delayScript;
            }
            set
            {
                this.delayScript = value;
            }
        }

        // <summary>
        // Gets or sets the pulse width of SpguPrimaryPulseSourceScript.
        // </summary>
        public override IQualifiedDouble Width { 
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
                // Clears only the width script.
                this.widthScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse width script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the width property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Width is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string WidthScript
        {
            get
            {
                return this.widthScript;
            }
            set
            {
                this.widthScript = value;
            }
        }

        // <summary>
        // Gets or sets the pulse leading edge of SpguPrimaryPulseSourceScript.
        // Although the property name is leading however this is meant to 
        // correspond to rising transition of the pulse.
        // </summary>
        public override IQualifiedDouble Leading { 
            get
            {
                return base.Leading;
            }
            set
            {
                base.Leading = value;
                // Clears only the leading script.
                this.leadingScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse leading edge script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the leading property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Leading is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string LeadingScript
        {
            get
            {
                return this.leadingScript;
            }
            set
            {
                this.leadingScript = value;
            }
        }

        // <summary>
        // Gets or sets the pulse trailing of SpguPrimaryPulseSourceScript.
        // Although the property name is trailing however this is meant to 
        // correspond to falling transition of the pulse.
        // </summary>
        public override IQualifiedDouble Trailing { 
            get
            {
                return base.Trailing;
            }
            set
            {
                base.Trailing = value;
                // Clears only the trailing script.
                this.trailingScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse trailing edge script of SpguPrimaryPulseSourceScript. 
        // Evaluating on a valid  script sets the trailing property. If the script evaluates 
        // to an unresolvable value, or cannot resolve because of insufficient run time 
        // support, the value of Trailing is unchanged and the outstanding value 
        // solely resides within this property.
        // </summary>
        public string TrailingScript
        {
            get
            {
                return this.trailingScript;
            }
            set
            {
                this.trailingScript = value;
            }
        }

        // <summary>
        // Clones the SpguPrimaryPulseSourceScript and return the copy.
        // </summary>
        // <returns>
        // A new, independent copy of SpguPrimaryPulseSourceScript whose values are equal to
        // this instance.
        // </returns>
        public override object Clone()
        {
          return new SpguPrimaryPulseSourceScript(this);
        }
        #endregion

        #region IScript Interface
        // <summary>
        // Evaluates all active scripts in the object graph.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        public void Evaluate(IScriptContext context)
        {
            // A null context throws even when the source is disabled.
            Throw.ForNull(context);

            // A disabled source is skipped entirely. Its scripts stay pending and the numeric
            // values keep their last settings.
            if (!this.Enabled)
            {
                // The script is turned off and should not be evaluated.
                return;
            }
            // Evaluated in this fixed order. If one throws, the parameters before it are already
            // applied and the ones after it are not evaluated.
            this.EvaluateBaseScript(context);
            this.EvaluatePeakScript(context);
            this.EvaluateDelayScript(context);
            this.EvaluateWidthScript(context);
            this.EvaluateLeadingScript(context);
            this.EvaluateTrailingScript(context);
        }
        #endregion

        #region IPackableItem Interface
        // <summary>
        // Packs the content of SpguPrimaryPulseSourceScript into a package.
        // </summary>
        // <param name="package">Target package.</param>
        // <param name="index">Target array index.</param>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // Each of the six parameters is packed separately at the same index, as script text if
            // set or as a number otherwise. One entry can therefore mix both forms.
            if (this.BaseScript != null)
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Base",
                    index,
                    this.BaseScript);
            }
            else
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Base",
                    index,
                    this.Base.Value);
            }

            if (this.PeakScript != null)
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak",
                    index,
                    this.PeakScript);
            }
            else
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak",
                    index,
                    this.Peak.Value);
            }
            
            if (this.DelayScript != null)
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Delay",
                    index,
                    this.DelayScript);
            }
            else
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Delay",
                    index,
                    this.Delay.Value);
            }

            if (this.WidthScript != null)
            {
                package.AddParameter(
                   "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Width",
                   index,
                   this.WidthScript);
            }
            else
            {
                package.AddParameter(
                   "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Width",
                   index,
                   this.Width.Value);
            }

            if (this.LeadingScript != null)
            {
                package.AddParameter(
                   "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Leading",
                   index,
                   this.LeadingScript);
            }
            else
            {
                package.AddParameter(
                   "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Leading",
                   index,
                   this.Leading.Value);
            }

            if (this.TrailingScript != null)
            {
                package.AddParameter(
                    "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Trailing",
                    index,
                   this.TrailingScript);
            }
            else
            {
                package.AddParameter(
                   "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Trailing",
                   index,
                   this.Trailing.Value);
            }
        }

        // <summary>
        // Unpacks the content of SpguPrimaryPulseSourceScript from a package.
        // </summary>
        // <param name="package">Source package.</param>
        // <param name="index">Source array index.</param>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // Each parameter is unpacked on its own. A missing one leaves that value and its
            // script as they were.
            Parameter p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Base", index];
            if (p != null)
            {
                string scriptSetting = null;
                // The string form is tried first. A non-null string means the packed value was
                // script text.
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Base has a script that cannot be
                    // converted into a double.
                    this.BaseScript = scriptSetting;
                }
                else
                {
                    // Seeded with the current value before the numeric form is read into it.
                    double baseIndex = this.Base.Value;
                    p.GetValue(ref baseIndex);
                    try
                    {
                        this.SetBase(new FullScaleQualifiedDouble(baseIndex));
                    }
                    catch (SetupException)
                    {
                        // A value the setup context rejects is kept as script text rather than
                        // lost. The other five parameters use the same fallback.
                        this.BaseScript = baseIndex.ToString();
                    }
                }
            }
            // Peak follows the same string-then-number pattern as Base.
            p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Peak", index];
            if (p != null)
            {
                string scriptSetting = null;
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Peak has a script that cannot be
                    // converted into a double.
                    this.PeakScript = scriptSetting;
                }
                else
                {
                    double peakIndex = this.Peak.Value;
                    p.GetValue(ref peakIndex);
                    try
                    {
                        this.SetPeak(new FullScaleQualifiedDouble(peakIndex));
                    }
                    catch (SetupException)
                    {
                        this.PeakScript = peakIndex.ToString();
                    }
                }
            }
            // Delay follows the same pattern.
            p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Delay", index];
            if (p != null)
            {
                string scriptSetting = null;
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Delay has a script that cannot be
                    // converted into a double.
                    this.DelayScript = scriptSetting;
                }
                else
                {
                    double delayIndex = this.Delay.Value;
                    p.GetValue(ref delayIndex);
                    try
                    {
                        this.SetDelay(new FullScaleQualifiedDouble(delayIndex));
                    }
                    catch (SetupException)
                    {
                        this.DelayScript = delayIndex.ToString();
                    }
                }
            }
            // Width follows the same pattern.
            p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Width", index];
            if (p != null)
            {
                string scriptSetting = null;
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Width has a script that cannot be
                    // converted into a double.
                    this.WidthScript = scriptSetting;
                }
                else
                {
                    double widthIndex = this.Width.Value;
                    p.GetValue(ref widthIndex);
                    try
                    {
                        this.SetWidth(new FullScaleQualifiedDouble(widthIndex));
                    }
                    catch (SetupException)
                    {
                        this.WidthScript = widthIndex.ToString();
                    }
                }
            }
            // Leading follows the same pattern.
            p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Leading", index];
            if (p != null)
            {
                string scriptSetting = null;
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Leading has a script that cannot be
                    // converted into a double.
                    this.LeadingScript = scriptSetting;
                }
                else
                {
                    double leadingIndex = this.Leading.Value;
                    p.GetValue(ref leadingIndex);
                    try
                    {
                        this.SetLeading(new FullScaleQualifiedDouble(leadingIndex));
                    }
                    catch (SetupException)
                    {
                        this.LeadingScript = leadingIndex.ToString();
                    }
                }
            }
            // Trailing follows the same pattern.
            p = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Trailing", index];
            if (p != null)
            {
                string scriptSetting = null;
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the Pulse Trailing has a script that cannot be
                    // converted into a double.
                    this.TrailingScript = scriptSetting;
                }
                else
                {
                    double trailingIndex = this.Trailing.Value;
                    p.GetValue(ref trailingIndex);
                    try
                    {
                        this.SetTrailing(new FullScaleQualifiedDouble(trailingIndex));
                    }
                    catch (SetupException)
                    {
                        this.TrailingScript = trailingIndex.ToString();
                    }
                }
            }
        }
        #endregion

        #region Private Helper Methods
        // <summary>
        // Evaluates the pulse base script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateBaseScript(IScriptContext context)
        {
            // With no pending script, Base is kept as it is.
            if (this.baseScript == null)
            {
                return;
            }
            try
            {
                // SetBase is used instead of the Base property, whose setter would clear the
                // script. A non-numeric script propagates and leaves Base unchanged.
                this.SetBase(context.EvaluateAsNumeric(this.baseScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        // <summary>
        // Evaluates the pulse peak script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluatePeakScript(IScriptContext context)
        {
            if (this.peakScript == null)
            {
                return;
            }
            try
            {
                // As with Base, the script survives evaluation, and Peak is unchanged if
                // evaluation throws.
                this.SetPeak(context.EvaluateAsNumeric(this.peakScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        // <summary>
        // Evaluates the pulse delay script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateDelayScript(IScriptContext context)
        {
            if (this.delayScript == null)
            {
                return;
            }
            try
            {
                // The script survives evaluation, and Delay is unchanged if evaluation throws.
                this.SetDelay(context.EvaluateAsNumeric(this.delayScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        // <summary>
        // Evaluates the pulse width script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateWidthScript(IScriptContext context)
        {
        	if (this.widthScript == null)
            {
                return;
            }
            try
            {
                // The script survives evaluation, and Width is unchanged if evaluation throws.
                this.SetWidth(context.EvaluateAsNumeric(this.widthScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        // <summary>
        // Evaluates the pulse leading edge script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateLeadingScript(IScriptContext context)
        {
            if (this.leadingScript == null)
            {
                return;
            }
            try
            {
                // The script survives evaluation, and Leading is unchanged if evaluation throws.
                this.SetLeading(context.EvaluateAsNumeric(this.leadingScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        // <summary>
        // Evaluates the pulse trailing edge script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateTrailingScript(IScriptContext context)
        {
        	if (this.trailingScript == null)
            {
                return;
            }
            try
            {
                // The script survives evaluation, and Trailing is unchanged if evaluation throws.
                this.SetTrailing(context.EvaluateAsNumeric(this.trailingScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        #endregion
    }
}
