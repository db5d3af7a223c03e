using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Represents basic setup parameters of the SMU I/V, ground, source SPGU voltage and pattern A/D converter.
    /// </summary>
    /// <remarks>
    /// This class represents the concept of scripting versions of the basic ADC setup (<see cref="AdcSetup"/> class). The
    /// concept of the class is essentially same as the one of <see cref="AdcSetup"/> class which is
    /// "It has references to the setup objects of two types of ADCs--the high speed 16-bit digitizer and
    /// the high resolution 20-bit digitizer." However, this class inherits the scripting version of the high
    /// speed ADC setup (<see cref="HsAdcScript"/> class) and the scripting version of high resolution ADC setup
    /// (<see cref="HrAdcScript"/> class), thus, you can use this class with the you can use the scripting features
    /// when you evaluates.
    /// </remarks>
    [XmlRoot("AdcScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class AdcScript : AdcSetup, IAdcScript, IScript
    {
        /// <summary>
        /// One NullHrAdcScript is created by the static constructor and shared by every AdcScript,
        /// because GetNullHrAdc always returns this same instance.
        /// </summary>
        private static readonly NullHrAdcScript NullHrAdc;
        #region Constructors (public)
        /// <summary>
        /// Initializes a new instance of the <see cref="AdcScript">AdcScript</see> with default property values.
        /// </summary>
        /// <remarks>
        /// This constructor creates an instance of <see cref="HsAdcScript">HsAdcScript</see> and
        /// an instance of <see cref="HrAdcScript">HrAdcScript</see> internally.
        /// </remarks>

        static AdcScript()
        {
            NullHrAdc = new NullHrAdcScript();
        }
        /// <summary>
        /// The base receives script-typed HS and HR ADC setups. The casts in the HsAdc, HrAdc and
        /// ScriptableXxxIO members depend on the base holding these types; any other type makes
        /// those casts throw InvalidCastException.
        /// </summary>
        public AdcScript()
            : base(new NullSetupContext(), new HsAdcScript(), new HrAdcScript())
        {
        }
        #endregion

        #region Constructors (protected)
        /// <summary>
        /// Initializes a new instance of the <see cref="AdcScript"/> with property values copied from the specified object.
        /// </summary>
        /// <param name="x">
        /// An instance of <see cref="AdcScript"/> to copy the property values from.
        /// It cannot be a null reference.
        /// </param>
        /// <remarks>
        /// This is a protected constructor to assit implementing <see cref="AdcScript.Clone">Clone</see> method.
        /// </remarks>

        protected AdcScript(AdcScript x)
            : base(x)
        {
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
        /// <paramref name="context">context</paramref> is <b>null</b>. Scripts cannot be evaluated.
        /// </exception>
        /// <exception cref="Agilent.B1500.Test.Methods.NonNumericScriptException">
        /// Thrown when a script target does not evaluate for a Numeric type.
        /// </exception>
        /// <exception cref="Agilent.B1500.Test.Methods.NonStringScriptException">
        /// Thrown when a script target does not evaluate for a String type.
        /// </exception>
        /// <remarks>
        /// This method allows properties scripted as instance of <see cref="System.String"/> for some reference properties
        /// that may hold instances of <see cref="IScript"/>. The method automatically evaluates scripts and assigns the results to
        /// the corresponding properties.
        /// </remarks>

        public void Evaluate(IScriptContext context)
        {
            // The context is checked before either ADC runs, so a null context fails before any
            // script is evaluated.
            Throw.ForNull(context);

            // The HS ADC is evaluated before the HR ADC. If the HS scripts throw, the HR scripts
            // are left unevaluated and the object stays partly evaluated.
            HsAdc.Evaluate(context);
            HrAdc.Evaluate(context);
        } // end of method
        #endregion

        #region For support Primitive Interface (Primitive level)
        /// <summary>
        /// Pack the significant setup items to an instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> to begin transport.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method dumps HsAdc and HrAdc setting. It outputs the target values of script and properties directly.
        /// </remarks>

        ///
        public void Pack(IParameterPack package)
        {
            // The one-argument overload always packs at index 0.
            this.Pack(package, 0);
        }

        /// <summary>
        /// Pack the significant setup items to an instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> at the specified index to begin transport.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <param name="index">
        /// A non zero base index of entries in history of packed objects in the <paramref name="package">IParameterPack</paramref>. The entries at the index
        /// will be set the packed items.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method dumps HsAdc and HrAdc setting. It outputs the target values of script and properties directly.
        /// </remarks>

        public void Pack(IParameterPack package, int index)
        {
            // Both ADC setups are written at the same index, HS first. Unpack reads them in the
            // same order, and the two must stay in step. There is no null check here, so a null
            // package reaches HsAdc.Pack first.
            this.HsAdc.Pack(package, index);
            this.HrAdc.Pack(package, index);
        }

        /// <summary>
        /// Unpack the significant setup items from an instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see>.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> interface
        /// to unpack the setup items from.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method initializes the object.
        /// </remarks>

        public void Unpack(IParameterPack package)
        {
            // The one-argument overload always unpacks from index 0, which matches Pack(package).
            this.Unpack(package, 0);
        }

        /// <summary>
        /// Unpack the significant setup items from an instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> at the specified index.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="Agilent.B1500.Transport.IParameterPack">IParameterPack</see> interface
        /// to unpack the setup items from.
        /// </param>
        /// <param name="index">
        /// A non zero base index of entries in history of packed objects in the <paramref name="package">IParameterPack</paramref>. The entries at the index
        /// will be set the packed items.
        /// An index in history of packed objects to begin the unpacking from.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method gets HsAdc and HrAdc setting and unpack them respectively. It gets the target values of script
        /// and properties directly.
        /// </remarks>

        public void Unpack(IParameterPack package, int index)
        {
            // The order and index must match Pack(package, index): HS first, then HR, both at the
            // same index.
            this.HsAdc.Unpack(package, index);
            this.HrAdc.Unpack(package, index);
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
        /// This method returns an instance of <see cref="AdcScript">AdcScript</see>.
        /// </remarks>

        public override object Clone()
        {
            // The copying is done by the protected constructor through base(x). Returning an
            // AdcScript keeps the script-typed getters valid on the clone.
            return new AdcScript(this);
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Returns a NullHrAdc
        /// </summary>        
        /// <remarks>
        ///This method returns a NullHrAdc
        ///</remarks>
        protected override NullHrAdcSetup GetNullHrAdc()
        {
            // The base gets the shared script-typed null object, so an absent HR ADC is still seen
            // as an HrAdcScript-compatible setup.
            return NullHrAdc;
        }
        #endregion
        #endregion

        #region Properties (scripting level)
        /// <summary>
        /// Gets the high speed ADC setup as the scripting version of <see cref="HsAdcScript">HsAdcScript</see>.
        /// </summary>
        /// <remarks>
        /// This property getter returns the current value of <see cref="HsAdc"></see> property as the scripting version of <see cref="HsAdcScript"/> class.
        /// This property is hidden by <see cref="AdcScript.ScriptableHsAdcIO">ScriptableHsAdcIO</see> property for serialization. To dump/load form an XML file
        /// use <see cref="AdcScript.ScriptableHsAdcIO">ScriptableHsAdcIO</see> property of object graph dumping/loading.
        /// </remarks>
        [XmlIgnoreAttribute()]
        IHsAdcScript IAdcScript.HsAdc
        {
            get
            {
                // The cast only succeeds while the base holds an IHsAdcScript, which the public
                // constructor sets up.
                return (IHsAdcScript)base.HsAdc;
            }
        }

        /// <summary>
        /// Gets the scripting version of high speed ADC setup.
        /// </summary>
        /// <value>
        /// An instance of <see cref="HsAdcScript"/>.
        /// </value>
        /// <remarks>
        /// The scripting version of high speed ADC setup (<see cref="HsAdcScript"/>) is available on  this property.<br/>
        /// Once evaluated, the values of <see cref="HsAdcScript"/> will be retrieved. Therefore, evaluation must be done before using this property.
        /// </remarks>

        [XmlIgnore]
        public HsAdcScript HsAdc
        {
            get
            {
                // Shadows the base HsAdc with the script type. The cast throws
                // InvalidCastException if the base holds a plain HsAdcSetup.
                return (HsAdcScript)base.HsAdc;
            }
        }

        /// <summary>
        /// Gets a null value.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="IHsAdcScript"/> that is a null value.
        /// </value>
        ///
        /// <remarks>
        /// This property is hidden by <see cref="AdcScript.ScriptableHsAdcIO">ScriptableHsAdcIO</see> property for serialization.
        /// It Gets the requested host-side setup information about this ADC setup.
        /// To save/load the high speed ADC setup set to the file, use <see cref="AdcScript.ScriptableHsAdcIO">ScriptableHsAdcIO</see> property.
        /// Also, XmlAttribute of this property is <b>false</b>, so this property will not save/load a value to/from an XML file.
        /// </remarks>

        [XmlIgnore]
        public override HsAdcSetup HsAdcIO
        {
            get
            {
                // Always returns null and is marked XmlIgnore, so the serializer never writes the
                // HS setup through this property. ScriptableHsAdcIO carries it instead.
                return null;
            }
            // Assignments are discarded on purpose. Code that sets HsAdcIO on an AdcScript has no
            // effect; use ScriptableHsAdcIO.
            set
            {
            }
        }

        /// <summary>
        /// Provides getting and setting the state of the high speed ADC setup for scripting.
        /// </summary>
        /// <returns>
        /// This property returns a <see cref="HsAdcScript">HsAdcScript</see> instance.
        /// </returns>
        /// <seealso cref="ScriptableHsAdcIO">ScriptableHsAdcIO Property</seealso>  
        /// <remarks>
        /// This property is used for serialization/deserialization the value of the high speed ADC setup. It output the target values of script and properties directly.
        /// </remarks>

        public virtual HsAdcScript ScriptableHsAdcIO
        {
            get
            {
                // This reads base.HsAdcIO, which goes past the null-returning override on this
                // class. The stored setup must be an HsAdcScript for the cast to succeed.
                return (HsAdcScript)base.HsAdcIO;
            }
            set
            {
                // This writes through the base setter, because this class's HsAdcIO setter ignores
                // its value.
                base.HsAdcIO = value;
            }
        }

        /// <summary>
        /// Gets the high resolution ADC setup as the scripting version of <see cref="HrAdcScript">HrAdcScript</see>.
        /// </summary>
        /// <remarks>
        /// This property getter returns the current value of <see cref="HrAdc"></see> property as the scripting version of <see cref="HrAdcScript"/> class.
        /// This property is hidden by <see cref="AdcScript.ScriptableHrAdcIO">ScriptableHrAdcIO</see> property for serialization. To dump/load form an XML file
        /// use <see cref="AdcScript.ScriptableHrAdcIO">ScriptableHrAdcIO</see> property of object graph dumping/loading.
        /// </remarks>

        [XmlIgnoreAttribute()]
        IHrAdcScript IAdcScript.HrAdc
        {
            get
            {
                // Unlike the public HrAdc getter, this goes through GetNullableHrAdc. Whatever
                // that returns must implement IHrAdcScript, or this getter throws
                // InvalidCastException.
                return (IHrAdcScript)base.GetNullableHrAdc();
            }
        }      //end of property

        /// <summary>
        /// Gets the scripting version of high resolution ADC setup.
        /// </summary>
        /// <value>
        /// An instance of <see cref="HrAdcScript"/>.
        /// </value>
        /// <remarks>
        /// The scripting version of high resolution ADC setup (<see cref="HrAdcScript"/>) is available on  this property.<br/>
        /// Once evaluated, the values of <see cref="HrAdcScript"/> will be retrieved. Therefore, evaluation must be done before using this property.
        /// </remarks>

        [XmlIgnore]
        public HrAdcScript HrAdc
        {
            get
            {
                // The cast requires the base to hold an HrAdcScript; a plain HrAdcSetup throws
                // InvalidCastException.
                return (HrAdcScript)base.HrAdc;
            }
        }      //end of property

        /// <summary>
        /// Gets a null value.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="IHrAdcScript"/> that is a null value.
        /// </value>
        ///
        /// <remarks>
        /// This property is hidden by <see cref="AdcScript.ScriptableHrAdcIO">ScriptableHrAdcIO</see> property for serialization.
        /// It Gets the requested host-side setup information about this ADC setup.
        /// To save/load the high resolution ADC setup to/from the file, use <see cref="AdcScript.ScriptableHrAdcIO">ScriptableHrAdcIO</see> property.
        /// Also, XmlAttribute of this property is <b>false</b>, so this property will not save/load a value to/from an XML file.
        /// </remarks>

        [XmlIgnore]
        public override HrAdcSetup HrAdcIO
        {
            get
            {
                // Always returns null and is marked XmlIgnore; the HR setup is serialized only
                // through ScriptableHrAdcIO.
                return null;
            }
            // Assignments are discarded on purpose; use ScriptableHrAdcIO to set the HR setup.
            set
            {
            }
        }

        /// <summary>
        /// Provides getting and setting the state of the high resolution ADC setup for scripting.
        /// </summary>
        /// <returns>
        /// This property returns a <see cref="HrAdcScript">HrAdcScript</see> instance.
        /// </returns>
        /// <seealso cref="ScriptableHrAdcIO">ScriptableHrAdcIO Property</seealso>  
        /// <remarks>
        /// This property is used for serialization/deserialization the value of the high resolution ADC setup. It output the target values of script and properties directly.
        /// </remarks>

        public virtual HrAdcScript ScriptableHrAdcIO
        {
            get
            {
                // This reads base.HrAdcIO so it bypasses the null-returning override; the stored
                // setup must be an HrAdcScript.
                return (HrAdcScript)base.HrAdcIO;
            }
            set
            {
                // This writes through the base setter, because this class's HrAdcIO setter ignores
                // its value.
                base.HrAdcIO = value;
            }
        }      //end of property
        #endregion
    }              //end of class
}         //end of namespace
