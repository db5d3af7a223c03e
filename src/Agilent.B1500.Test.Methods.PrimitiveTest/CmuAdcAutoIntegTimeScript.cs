using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
/// <summary>
/// Represents the setup data of the automatic integrating time of the high resolution capacitance measurement ADC for scripting.
/// </summary>
/// <remarks>
/// This class represents the concept of scripting version of automatic integrating time  setup (<see cref="CmuAdcAutoIntegTimeSetup"/> class).
/// This class is a part of the concept of high resolution capacitance measurement ADC setup (<see cref="CmuAdcSetup"/> class) for scripting.
/// The concept of the class is essentially same as paremt class (<see cref="CmuAdcAutoIntegTimeSetup"/> class)
/// which is "It represents the automatic integrating time of the high resolution capacitance measurement ADC."
/// scripting. However, this class has a <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property which holds
/// scripts of <see cref="CmuAdcAutoIntegTimeSetup.Coeff">Coeff</see> property. You can evaluate the <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property
/// by using <see cref="CmuAdcAutoIntegTimeScript.Evaluate">Evaluate</see> method.
/// </remarks>
[XmlRoot("CmuAdcAutoIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class CmuAdcAutoIntegTimeScript : CmuAdcAutoIntegTimeSetup, ICmuAdcAutoIntegTimeScript
    {
        #region Fields (private)
        /// <summary>
        /// A null script means "no pending script". Evaluate then leaves Coeff unchanged.
        /// </summary>
        private string coeffScript;

        #endregion
        #region Constructors (public)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcAutoIntegTimeScript"/> with default property values.
        /// </summary>

        public CmuAdcAutoIntegTimeScript()
        {
            this.coeffScript = null;
        }

        #endregion

        #region Constructors (protected)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcAutoIntegTimeScript"/> with property 
        /// values copied from the specified object.
        /// </summary>
        /// <param name="x">
        /// An instance of <see cref="CmuAdcAutoIntegTimeScript"/> to copy the property values from.
        /// It cannot be a null reference.
        /// </param>

        protected CmuAdcAutoIntegTimeScript( CmuAdcAutoIntegTimeScript x )
            : base( x )
        {
            // Strings are immutable, so sharing the reference keeps the copy's script independent
            // of the source.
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
            // The context is checked even when there is no script, so a null context always throws
            // here.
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
        /// This method returns an instance of <see cref="CmuAdcAutoIntegTimeScript"/>.
        /// </remarks>

        public override Object Clone()
        {
            return new CmuAdcAutoIntegTimeScript( this );
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Evaluates <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// </summary>
        /// <param name="context">
        /// A script context to be used on the evaluation.
        /// </param>
        /// <exception cref="Agilent.B1500.Test.Methods.NonNumericScriptException">
        /// Thrown when a script target does not evaluate for a Numeric type and the assignment is not acceptable.
        /// </exception>

        void EvaluateCoeffScript( IScriptContext context )
        {
            // With no script, any Coeff value assigned directly is kept as it is.
            if ( this.coeffScript == null )
            {
                return;
            }

            try
            {
                // The result is assigned to base.Coeff rather than this.Coeff. The override setter
                // would clear coeffScript, so going through base keeps the script and allows it to
                // be evaluated again against another context.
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
        /// <remarks>
        /// Typically, the property value changes once you set the evaluated value of <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// In some cases that you do not use the <see cref="CmuAdcAutoIntegTimeScript.Evaluate">Evaluate</see> method or you assign the value of <see cref="CmuAdcAutoIntegTimeSetup.Coeff">Coeff</see> property
        /// before evaluating, the value of <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property will be discarded and will be a null reference.
        /// To select the target value, you must remove the target value from the class. To do this, you need to set a null reference to the not-selected that is
        /// <see cref="CmuAdcAutoIntegTimeSetup.Coeff">Coeff</see> property or <see cref="CmuAdcAutoIntegTimeScript.CoeffScript">CoeffScript</see> property.
        /// </remarks>
        /// 
        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            // Coeff is not serialized from this class; only CoeffScript is written to XML.
            get
            {
                return base.Coeff;
            }
            set
            {
                // A direct assignment discards any pending script, so a later Evaluate cannot
                // overwrite the explicit value. For example, after CoeffScript = "=2" and then
                // Coeff = x, Evaluate leaves x in place.
                base.Coeff = value;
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
        /// <remarks>
        /// The effective value of this property is evaluated from a string in scripting.<br/>
        /// For valid scripting, please see scripting language documentation.<br/>
        /// Once evaluated, you can use the corresponding parameter as the evaluated value. Therefore, evaluation
        /// must be done before using it because an invalid script is accepted on assignment.<br/>
        /// </remarks>
        public string CoeffScript
        {
            get
            {
                return this.coeffScript;
            }
            set
            {
                // Setting a script does not change Coeff, and nothing is validated here; an
                // invalid script only fails when Evaluate is called.
                this.coeffScript = value;
            }
        }
        #endregion
    }
}
