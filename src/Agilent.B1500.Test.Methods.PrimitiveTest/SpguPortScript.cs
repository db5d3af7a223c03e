namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Transport;

    // <summary>
    // Represents the setup primitive with script capability for a SPGU
    // measurement port.
    // </summary>
    [XmlRoot("SpguPortScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SpguPortScript : 
        SpguPortSetup,
        ISpguPortScript
    {
        #region Private Variables
        /// <summary>
        /// Descriptor text that could not be parsed. It is null while SpguDscr holds the setting.
        /// </summary>
        string spguDscrScript;
        #endregion

        #region Public Members
        // <summary>
        // Initializes a new instance of the SpguPortScript class. This
        // sets this instance into a virtual one channel SPGU configuration in the
        // null setup context.
        // </summary>
        public SpguPortScript() : this(new NullSetupContext(), SpguDescriptor.CreateVirtual(0)) { }

        // <summary>
        // Initializes a new instance of the SpguPortScript class. This
        // initializes an instance of channel unit port settings to library-defined 
        // defaults in the specified context.
        // </summary>
        // <param name="context">
        // The setup context to use for range checking and resolution limiting, or
        // null.
        // </param>
        // <param name="spguDscr">The SPGU descriptor.</param>
        public SpguPortScript(ISetupContext context, SpguDescriptor spguDscr) : base(context, spguDscr)
        {
            this.spguDscrScript = null;
        }

        // <summary>
        // Initializes a new instance of the SpguPortScript class within
        // the specified channel unit port script setting.
        // </summary>
        // <param name="x">The channel unit port script setting.</param>
        protected SpguPortScript(SpguPortScript x) : base(x)
        {
            // Copies the pending descriptor text so the clone evaluates and packs the same script.
            this.spguDscrScript = x.spguDscrScript;
        }

        // <summary>
        // Gets or sets the SPGU descriptor of the SpguPortScript.
        // </summary>
        [XmlIgnore]
        public override SpguDescriptor SpguDscr
        { 
        	get
            {
                return base.SpguDscr;
            }
        	set
            {
                base.SpguDscr = value;
                // A concrete descriptor replaces any pending script.
                spguDscrScript = null;
        	}
        }

        // <summary>
        // Gets or sets the SPGU descriptor script of the SpguPortScript.
        // </summary>
        public string SpguDscrScript
        {
            get
            {
                return this.spguDscrScript;
            }
            set
            {
                // Null, empty or whitespace-only input clears the script. Any other input is
                // trimmed before use.
                if (value == null || (value = value.Trim()).Length == 0) 
                {
                    this.spguDscrScript = null;
                    return;
                }
                try
                {
                    // Text that parses becomes the descriptor, and the SpguDscr setter then nulls
                    // the script. Only unparseable text is ever kept as a script.
                    this.SpguDscr = SpguDescriptor.Parse(value);
                }
                catch (ArgumentException)
                {
                    // Unparseable text is stored trimmed for later evaluation, and SpguDscr keeps
                    // its previous value.
                    this.spguDscrScript = value;
                }
            }
        }

        // <summary>
        // Clones the SpguPortScript and return the copy.
        // </summary>
        // <returns>
        // A new, independent copy of SpguPortScript whose values are equal to
        // this instance.
        // </returns>
        public override object Clone()
        {
            return new SpguPortScript(this);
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
            this.EvaluateSpguDscrScript(context);
        }
        #endregion

        #region IPackableItem Interface
        // <summary>
        // Packs the SPGU descriptor of SpguPortScript into a package.
        // </summary>
        // <param name="package">Target package.</param>
        // <param name="index">Target array index.</param>
        public void Pack(IParameterPack package, int index)
        {
            // Always packs a string, either the pending script or else the descriptor's text form.
            Throw.ForNull(package);
            package.AddParameter(
                "Measurement.Port.Unit", 
                index, 
                this.SpguDscrScript == null ? this.SpguDscr.ToString() : this.SpguDscrScript);
        }

        // <summary>
        // Unpacks the index of SPGU port of SpguPortScript from a package.
        // </summary>
        // <param name="package">Source package.</param>
        // <param name="index">Source array index.</param>
        public void Unpack(IParameterPack package, int index)
        {
            // Unpacks with a fresh TranslationSet.
            this.Unpack(package, index, new TranslationSet());
        }

        // <summary>
        // Unpacks the index of SPGU port of SpguPortScript from a package.
        // </summary>
        // <param name="package">Source package.</param>
        // <param name="index">Source array index.</param>
        // <param name="translations">The translation set.</param>
        public void Unpack(IParameterPack package, int index, TranslationSet translations)
        {
            Throw.ForNull(package);
            // A missing entry at this index leaves the descriptor and script untouched.
            Parameter p = package.Parameters["Measurement.Port.Unit", index];
            if (p != null)
            {
                string spguDscrString = null;
                p.GetValue(ref spguDscrString);
                try
                {
                    // The translated text is what gets parsed. The raw text is what falls back to
                    // the script.
                    this.SpguDscr = SpguDescriptor.Parse(
                        translations["Measurement.Port.Unit"].Translate(spguDscrString));
                }
                catch (ArgumentException)
                {
                    // Stores the untranslated string. The setter trims it and tries Parse on it
                    // again, and null or blank text clears the script. ArgumentNullException,
                    // being an ArgumentException, also lands here.
                    this.SpguDscrScript = spguDscrString;
                }                
            }
        }
        #endregion

        #region Private Helper Methods
        // <summary>
        // Evaluates the SPGU descriptor script.
        // </summary>
        // <param name="context">
        // The script context to use for script evaluation.
        // </param>
        private void EvaluateSpguDscrScript(IScriptContext context)
        {
            // With no pending script, the descriptor is kept as it is.
            if (this.spguDscrScript == null)
            {
                return;
            }

            // Assigns base.SpguDscr directly, so this class's setter does not clear the script and
            // it stays pending for later evaluations.
            try
            {
                // This will throw an InvalidCastException if the cast fails.
            	base.SpguDscr = (SpguDescriptor)context.EvaluateAsDescriptor(this.spguDscrScript);
            }
            catch (NonDescriptorScriptException)
            {
                // A script that does not yield a descriptor, or yields one that is not a
                // SpguDescriptor, is reported with its text as NonSpguDescriptorScriptException.
                // SpguDscr is unchanged in both cases.
                throw new NonSpguDescriptorScriptException(this.spguDscrScript);
            }
            catch (InvalidCastException)
            {
                throw new NonSpguDescriptorScriptException(this.spguDscrScript);
            }
        }
        #endregion
    }

    // <summary>
    // Represents a provider of scriptable instances of SPGU port.
    // </summary>
    public class SpguPortScriptProvider : SpguPortSetupProvider
    {
        // <summary>
        // Creates a scripting SPGU port instance.
        // </summary>
        // <param name="context">The setup context to use.</param>
        // <param name="spguDscr">The SPGU descriptor.</param>
        // <returns>A SpguPortScript instance.</returns>
        protected override ChannelUnitPortSetup Create(ISetupContext context,
            SpguDescriptor spguDscr)
        {
            // Makes the base provider hand out script-capable ports.
            return new SpguPortScript(context, spguDscr);
        }
    }
}
