namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Diagnostics.CodeAnalysis;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;

    // <summary>
    // Represents the setup primitive with script capability on
    // SPGU's measurement pulse load.
    // </summary>
    public class SpguLoadScript : SpguLoadSetup, ISpguLoadScript
    {
        #region Private Variables
        /// <summary>
        /// Pending load script. Null means Load alone holds the setting. While it is non-null it is
        /// packed instead of Load.
        /// </summary>
        string loadScript;
        #endregion

        #region Public Members
        // <summary>
        // Initializes a new instance of the SpguLoadScript class. This
        // sets this instance into a virtual one channel SPGU configuration in the
        // null setup context.
        // </summary>
        public SpguLoadScript() : this(new NullSetupContext(), SpguDescriptor.CreateVirtual()) { }

        // <summary>
        // Initializes a new instance of the SpguLoadScript class. This
        // initializes an instance of pulse load settings to library-defined
        // defaults in the specified context.
        // </summary>
        // <param name="context">
        // The setup context to use for range checking and resolution limiting, or
        // null.
        // </param>
        // <param name="spguDscr">The SPGU descriptor.</param>
        public SpguLoadScript(ISetupContext context, SpguDescriptor spguDscr) : base(context, spguDscr)
        {
            // Starts with no script, so Pack writes the numeric default Load.
            this.loadScript = null;
        }

        // <summary>
        // Initializes a new instance of the SpguLoadScript class within the
        // specified load script setting.
        // </summary>
        // <param name="x">The load script setting.</param>
        public SpguLoadScript(SpguLoadScript x) : base(x) 
        {
            // Copies the pending script so the clone packs and evaluates the same text.
            this.loadScript = x.loadScript;
        }

        // <summary>
        // Gets or sets the pulse load at which the SpguLoadScript is 
        // to drive SMU output signal to SPGU output signal. If the value is first
        // set as a non-script and subsequently scripted, then the pulse load value
        // can be resolved by assignment from or reference to other parameterized
        // objects or defined variables by evaluation within the task context or
        // test execution context.
        // </summary>
        public override IQualifiedDouble Load
        {
            get
            {
                return base.Load;
            }
            set
            {
                base.Load = value;
                // A concrete value replaces any pending script, so Pack emits this value from now
                // on.
                this.loadScript = null;
            }
        }

        // <summary>
        // Gets or sets the pulse load script at which the SpguLoadScript is 
        // to drive SMU output signal to SPGU output signal. Evaluating on a valid
        // script sets the load property. If the script evaluates to an
        // unresolvable value, or cannot resolve because of insufficient run time
        // support, the value of Load is unchanged and the outstanding value
        // solely resides within this property.
        // </summary>
        public string LoadScript
        {
            get
            {
                return this.loadScript;
            }
            set
            {
                // Null is rejected here, so the script can only be cleared by assigning Load.
                Verify.NotNull(value);

                // Load is left unchanged until Evaluate runs.
                this.loadScript = value;
            }
        }

        // <summary>
        // Clones the SpguLoadScript and return the copy.
        // </summary>
        // <returns>
        // A new, independent copy of SpguLoadScript whose values are equal to
        // this instance.
        // </returns>
        public override object Clone()
        {
            return new SpguLoadScript(this);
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
            // A null context throws before the script is looked at.
            Throw.ForNull(context);
            this.EvaluateLoadScript(context);
        }
        #endregion

        #region IPackableItem Interface
        // <summary>
        // Packs the pulse load index of SpguLoadScript into a package.
        // </summary>
        // <param name="package">Target package.</param>
        // <param name="index">Target array index.</param>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // A script, when present, is packed instead of the number, at the caller's index.
            if (this.LoadScript != null)
            {
                package.AddParameter("Measurement.Spgu.Load.Value", index, this.LoadScript);
            }
            else
            {
                package.AddParameter("Measurement.Spgu.Load.Value", index, this.Load.Value);
            }
        }

        // <summary>
        // Unpacks the pulse load index of SpguLoadScript from a package.
        // </summary>
        // <param name="package">Source package.</param>
        // <param name="index">Source array index.</param>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // A missing entry at this index leaves Load and the script untouched.
            Parameter p = package.Parameters["Measurement.Spgu.Load.Value", index];
            if (p != null)
            {
                string scriptSetting = null;
                // The string form is tried first. A non-null string means the packed value was
                // script text.
                p.GetValue(ref scriptSetting);
                if (scriptSetting != null)
                {
                    // Execute if the pulse load script setting has a script that cannot be
                    // converted into a double.
                    this.LoadScript = scriptSetting;
                }
                else
                {
                    // Seeded with the current load before the numeric form is read into it.
                    double loadIndex = this.Load.Value;
                    p.GetValue(ref loadIndex);
                    try
                    {
                        this.SetLoad(new FullScaleQualifiedDouble(loadIndex));
                    }
                    catch (SetupException)
                    {
                        // A value the setup context rejects is kept as script text rather than
                        // lost.
                        this.LoadScript = loadIndex.ToString();
                    }
                }
            }
        }
        #endregion

        #region Private Helper Methods
        // <summary>
        // Evaluates the pulse load script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateLoadScript(IScriptContext context)
        {
            // With no pending script, Load is kept as it is.
            if (this.loadScript == null)
            {
                return;
            }
            try
            {
                // SetLoad is used instead of the Load property, whose setter would clear the
                // script. A non-numeric script throws NonNumericScriptException to the caller and
                // leaves Load unchanged.
                this.SetLoad(context.EvaluateAsNumeric(this.loadScript));
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        #endregion
    }
}
