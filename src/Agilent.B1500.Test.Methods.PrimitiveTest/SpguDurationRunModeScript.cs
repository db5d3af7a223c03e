namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Diagnostics.CodeAnalysis;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;

    // <summary>
    // Represents the setup primitive with script capability for SPGU's
    // measurement duration.
    // </summary>
    public class SpguDurationRunModeScript : SpguDurationRunModeSetup, ISpguDurationRunModeScript
    {
        #region Private Variables
        /// <summary>
        /// Pending duration script. Null means Duration alone holds the setting. While it is
        /// non-null it takes precedence over Duration when packing.
        /// </summary>
        string durationScript;
        #endregion

        #region Public Members
        // <summary>
        // Initializes a new instance of the SpguDurationRunModeScript class. This
        // initializes an instance of duration run mode script settings to
        // library-defined defaults in a null context.
        // </summary>
        public SpguDurationRunModeScript() : this(new NullSetupContext()) { }

        // <summary>
        // Initializes a new instance of the SpguDurationRunModeScript class. This
        // initializes an instance of duration run mode script settings to
        // library-defined defaults in the specified context.
        // </summary>
        // <param name="context">
        // The setup context to use for range checking and resolution limiting, or
        // null.
        // </param>
        public SpguDurationRunModeScript(ISetupContext context) : base(context)
        {
            // Starts with no script, so Pack writes the numeric default Duration.
            this.durationScript = null;
        }

        // <summary>
        // Initializes a new instance of the SpguDurationRunModeScript class within
        // the specified duration script setting.
        // </summary>
        // <param name="x">The duration script setting.</param>
        protected SpguDurationRunModeScript(SpguDurationRunModeScript x) : base(x)
        {
            // Copies the pending script along with the base settings, so a clone packs and
            // evaluates the same text.
            this.durationScript = x.durationScript;
        }

        // <summary>
        // Gets or sets the measurement duration at which the
        // SpguDurationRunModeScript is to capture data. If the value is first set
        // as a non-script and subsequently scripted, then the measurement duration
        // value can be resolved by assignment from or reference to other
        // parameterized objects or defined variables by evaluation within the task
        // context or test execution context.
        // </summary>
        public override IQualifiedDouble Duration
        {
            get
            {
                return base.Duration;
            }
            set
            {
                base.Duration = value;
                // A concrete value replaces any pending script. Without this, Pack would keep
                // emitting the old script instead of the new value.
                this.durationScript = null;
            }
        }

        // <summary>
        // Gets or sets the measurement duration script at which the
        // SpguDurationRunModeScript is to capture data. Evaluating on a valid
        // script sets the duration property. If the script evaluates to an
        // unresolvable value, or cannot resolve because of insufficient run time
        // support, the value of Duration is unchanged and the outstanding value
        // solely resides within this property.
        // </summary>
        public string DurationScript
        {
            get
            {
                return this.durationScript;
            }
            set
            {
                // Duration is left as it is and only changes through Evaluate. Null clears the
                // script.
                this.durationScript = value;
            }
        }

        // <summary>
        // Clones the SpguDurationRunModeScript and return the copy.
        // </summary>
        // <returns>
        // A new, independent copy of SpguDurationRunModeScript whose values are
        // equal to this instance.
        // </returns>
        public override object Clone()
        {
            return new SpguDurationRunModeScript(this);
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
            // A null context throws before any script is looked at.
            Throw.ForNull(context);
            this.EvaluateDurationScript(context);
        }
        #endregion

        #region IPackable Interface
        // <summary>
        // Packs the index of measurement duration of SpguDurationRunModeScript
        // into a package.
        // </summary>
        // <param name="package">Target package.</param>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            // A script, when present, is packed instead of the number. Both forms use the same
            // parameter name at index 0.
            if (this.DurationScript != null)
            {
                package.AddParameter(
                    "Measurement.Spgu.RunControl.Duration",
                    0,
                    this.DurationScript);
            }
            else
            {
                package.AddParameter(
                    "Measurement.Spgu.RunControl.Duration",
                    0,
                    this.Duration.Value);
            }
        }

        // <summary>
        // Unpacks the measurement duration index of
        // SpguDurationRunModeScript from a package.
        // </summary>
        // <param name="package">Source package.</param>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            // A missing parameter leaves both Duration and the script untouched.
            Parameter p = package.Parameters["Measurement.Spgu.RunControl.Duration"];
            if (p != null)
            {
                string scriptSetting = null;
                // The string form is tried first. A non-null string means the packed value was
                // script text.
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the measurement duration script setting has a script that cannot be
                    // converted into a double.
                    this.DurationScript = scriptSetting;
                }
                else
                {
                    // Seeded with the current duration before the numeric form is read into it.
                    double durationIndex = this.Duration.Value;
                    p.GetValue(ref durationIndex);
                    try
                    {
                        this.SetDuration(new FullScaleQualifiedDouble(durationIndex));
                    }
                    catch (SetupException)
                    {
                        // A value the setup context rejects is kept as script text rather than
                        // dropped, so it can still be evaluated later.
                        this.DurationScript = durationIndex.ToString();
                    }
                }
            }
        }
        #endregion

        #region Private Helper Methods
        // <summary>
        // Evaluates the measurement duration script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateDurationScript(IScriptContext context)
        {
            // With no pending script there is nothing to evaluate and Duration is kept.
            if (this.durationScript == null)
            {
                return;
            }

            try
            {
            	// SetDuration is used instead of the Duration property, whose setter would clear
            	// the script after the first evaluation. If the script is not numeric,
            	// NonNumericScriptException reaches the caller and Duration keeps its old value.
            	this.SetDuration(context.EvaluateAsNumeric(this.durationScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        #endregion
    }
}
