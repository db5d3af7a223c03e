using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Represents the setup data of the power line cycles method integrating time of the high resolution capacitance measurement ADC for scripting.
    /// </summary>
    /// <remarks>
    /// This class represents the concept of scripting version of power line cycles method integrating time  setup (<see cref="CmuAdcPlcIntegTimeSetup"/> class).
    /// This class is a part of the concept of high resolution capacitance measurement ADC setup (<see cref="CmuAdcSetup"/> class) for scripting.
    /// The concept of the class is essentially same as paremt class (<see cref="CmuAdcPlcIntegTimeSetup"/> class)
    /// which is "It represents the power line cycles method integrating time of the high resolution capacitance measurement ADC."
    /// scripting. However, this class has a <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property which holds
    /// scripts of <see cref="CmuAdcPlcIntegTimeSetup.Coeff">Coeff</see> property. You can evaluate the <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property
    /// by using <see cref="CmuAdcPlcIntegTimeScript.Evaluate">Evaluate</see> method.
    /// </remarks>
    [XmlRoot( "CmuAdcPlcIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
    public class CmuAdcPlcIntegTimeScript : CmuAdcPlcIntegTimeSetup, ICmuAdcPlcIntegTimeScript
    {
        #region Fields (private)
        /// <summary>
        /// Null means there is no pending script and Coeff holds the effective value. Non-null
        /// means Evaluate will overwrite Coeff from this text.
        /// </summary>
        private string coeffScript;

        #endregion
        #region Constructors (public)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcPlcIntegTimeScript"/> with default property values.
        /// </summary>

        public CmuAdcPlcIntegTimeScript()
        {
            // Starts with no script, so Coeff keeps the base default until a script is assigned.
            this.coeffScript = null;
        }
        #endregion

        #region Constructors (protected)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcPlcIntegTimeScript"/> with property 
        /// values copied from the specified object.
        /// </summary>
        /// <param name="x">
        /// An instance of <see cref="CmuAdcPlcIntegTimeScript"/> to copy the property values from.
        /// It cannot be a null reference.
        /// </param>

        protected CmuAdcPlcIntegTimeScript( CmuAdcPlcIntegTimeScript x )
            : base( x )
        {
            // Strings are immutable, so sharing the reference gives the copy its own independent
            // script.
            this.coeffScript = x.coeffScript;
        }
        #endregion

        #region Methods
        #region For support programming interface (scripting level)
        /// <summary>
        /// Applies scripts contained in the interface to evaluate.
        /// </summary>
        /// <param name="context">
        /// Context used for evaluating scripts.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="context">context</paramref> is null.
        /// </exception>
        /// <remarks>
        /// This method allows properties scripted as instance of <see cref="System.String"/> for some reference properties
        /// that may hold instances of <see cref="IScript"/>. The method automatically evaluates scripts and assigns the results to
        /// the corresponding properties.
        /// </remarks>

        public void Evaluate( IScriptContext context )
        {
            // The context is rejected even when there is no script to evaluate, so a null context
            // always fails the same way.
            Throw.ForNull( context );
            this.EvaluateCoeffScript( context );            
        }

        #endregion

        #region Inherited methods
        /// <summary>
        /// Makes a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A deep copy of the current instance.
        /// </returns>
        /// <seealso cref="System.ICloneable.Clone">ICloneable.Clone</seealso>
        /// <remarks>
        /// This method returns an instance of <see cref="CmuAdcPlcIntegTimeScript"/>.
        /// </remarks>

        public override Object Clone()
        {
            // Uses the copy constructor so the clone keeps the scripting type and its pending
            // script, not just the base setup values.
            return new CmuAdcPlcIntegTimeScript( this );
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Evaluates <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// </summary>
        /// <param name="context">
        /// A script context to be used on the evaluation.
        /// </param>
        /// <exception cref="Agilent.B1500.Test.Methods.NonNumericScriptException">
        /// Thrown when a script target does not evaluate for a Numeric type and the assignment is not acceptable.
        /// </exception>

        void EvaluateCoeffScript( IScriptContext context )
        {
            // With no script, Coeff was either set directly or never scripted, so it is left
            // untouched rather than reset.
            if ( this.coeffScript == null )
            {
                return;
            }

            try
            {
                // Assigns through base.Coeff rather than this.Coeff because the override below
                // clears coeffScript. Going through the base keeps the script, so Evaluate can be
                // run again with another context and recompute the coefficient.
                base.Coeff = context.EvaluateAsNumeric( this.coeffScript );
            }
            catch ( NonNumericScriptException )
            {
                throw;
            }
        }

        #endregion
        #endregion

        #region Properties (Primitive Interface)
        /// <summary>
        /// Gets and sets the user coefficient of the A/D converter integrating time.
        /// </summary>
        /// <value> 
        /// A double value of the A/D converter integrating time. The excepted range is from 0.75 to 25.5.
        /// </value>
        /// <remarks>
        /// Typically, the property value changes once you set the evaluated value of <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// In some cases that you do not use the <see cref="CmuAdcPlcIntegTimeScript.Evaluate">Evaluate</see> method or you assign the value of <see cref="CmuAdcPlcIntegTimeSetup.Coeff">Coeff</see> property
        /// before evaluating, the value of <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property will be discarded and will be a null reference.
        /// To select the target value, you must remove the target value from the class. To do this, you need to set a null reference to the not-selected that is
        /// <see cref="CmuAdcPlcIntegTimeSetup.Coeff">Coeff</see> property or <see cref="CmuAdcPlcIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// </remarks>
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get
            {
                return base.Coeff;
            }
            set
            {
                base.Coeff = value;
                // A direct assignment takes precedence over a pending script, and clearing the
                // script here stops a later Evaluate from overwriting the value just set. The
                // script is cleared only after the base assignment, so an exception from the base
                // setter leaves the script in place.
                this.coeffScript = null;
            }
        }
        #endregion
        #region Properties (scripting level)
        /// <summary>
        /// Gets or sets the user coefficient of the A/D converter integrating time as a scripting value.
        /// </summary>
        /// <value>
        /// A string that contains a script beginning with "="
        /// that evaluates to <see cref="System.Double"/>.
        /// </value>
        /// <exception cref="Agilent.B1500.Test.Methods.NonNumericScriptException">
        /// Thrown when a script target does not evaluate for a Numeric type and the assignment is not acceptable.<br />
        /// </exception>
        /// <remarks>
        /// This property can be set to a string that can be evaluated to <see cref="System.Double">Double</see> value.<br/>
        /// A script to be written in the setting string for this property must be started by "=".
        /// Otherwise, the value of this property will be regarded as a string value.
        /// In this case, an exception will occurre because non-evaluated value will be stored to the parameter tobe scripted.
        /// So, you must evaluate for using this scripting parameter. For more details, please see Evaluate method.<br/>
        /// <br/>
        /// For example, you can use mathematical functions as the following examples, and it returns <see cref="System.Double">Double</see> value:<br/>
        /// e.g. <code>= 1/4*3.14*(var_1*var_1 - var_2*var_2)</code><br/>
        /// <br/>
        /// As for available functions, please see the scripting language documentation.
        /// In addition, note some inportant points:
        /// <list type="bullet">
        /// <item>
        /// The user defined name that you can use on the scripting is allowed to begin from
        /// a local letter alphabet and contain local alphabet and arabic numbers.
        /// You can not use capital letters.
        /// </item>
        /// </list>
        /// </remarks>

        public string CoeffScript
        {
            get
            {
                return this.coeffScript;
            }
            set
            {
                // The text is stored unchecked and Coeff is not changed. A malformed script is
                // only detected when Evaluate runs, and Coeff keeps its previous value until then.
                this.coeffScript = value;
            }
        }
        #endregion
    } 
}
