using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
/// <summary>
/// Represents the basic setup data of the high resolution capacitance measurement ADC for sacripting.
/// </summary>
/// <remarks>
/// This class represents the concept of scripting vresion of basic setup of high resolution capacitance measurement ADC (<see cref="CmuAdcSetup"/> class).
/// The concept of the class is essentially same as paremt class (<see cref="CmuAdcSetup"/> class)
/// which is "It represents the basic setup of the high resolution capacitance measurement ADC."
/// However, this class has a <see cref="CmuAdcScript.ModeScript">ModeScript</see> property which holds
/// scripts of <see cref="CmuAdcSetup.Mode">IntegTime</see> property. For <see cref="CmuAdcScript.IntegTime">IntegTime</see> property, this class returns the scripting
/// version of <see cref="CmuAdcSetup.IntegTime">IntegTime</see> property. In addition, you can evaluate the <see cref="CmuAdcScript.ModeScript">ModeScript</see> property
/// by using <see cref="CmuAdcScript.Evaluate">Evaluate</see> method.
/// </remarks>
[XmlRoot("CmuAdcScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class CmuAdcScript : CmuAdcSetup, ICmuAdcScript
    {
        #region Fields (private)
        /// <summary>
        /// Null means Mode is the effective value. Otherwise this holds text that Evaluate resolves
        /// to one of the Modes descriptors.
        /// </summary>
        private string modeScript;

        #endregion
        #region Constructors (public)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcScript"/> with default property values.
        /// </summary>
        /// <remarks>
        /// This constructor creates an instances of <see cref="CmuAdcAutoIntegTimeScript"/> and 
        /// <see cref="CmuAdcPlcIntegTimeScript"/> internally.
        /// </remarks>

        public CmuAdcScript()
            : base( new NullSetupContext(), new CmuAdcAutoIntegTimeScript(), new CmuAdcPlcIntegTimeScript() )
        {
            // The base is given the scripting variants of both integration time setups. This lets
            // the casts in IntegTime, Auto, Plc and EvaluateModeScript succeed on a default
            // instance.
            this.modeScript = null;
        }
        #endregion

        #region Constructors (protected)
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuAdcScript"/> with property values copied from the specified object.
        /// </summary>
        /// <param name="x">
        /// An instance of <see cref="CmuAdcScript"/> to copy the property values from.
        /// It cannot be a null reference.
        /// </param>
        /// <remarks>
        /// This is a protected constructor to assit implementing <see cref="CmuAdcScript.Clone">Clone</see> method.
        /// </remarks>

        protected CmuAdcScript( CmuAdcScript x )
            : base( x )
        {
            // Strings are immutable, so sharing the reference gives the copy its own independent
            // mode script.
            this.modeScript = x.modeScript;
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

        public void Evaluate( IScriptContext context )
        {
            Throw.ForNull( context );

            // Mode must be resolved first. Changing Mode can make IntegTime return a different
            // setup object, and the coefficient script has to be evaluated on the object selected
            // after that switch.
            this.EvaluateModeScript( context );

            // A selected setup that does not implement IScript is left unevaluated, and no error
            // is raised.
            if ( base.IntegTime is IScript )
            {
                ((IScript)base.IntegTime).Evaluate( context );
            }

        }
        #endregion

        #region For support primitive Interface
        /// <summary>
        /// Pack the significant setup items to an instance of <see cref="IParameterPack">IParameterPack</see> to begin transport.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method dumps the target values of script or properties.
        /// </remarks>
        /// <seealso cref="Agilent.B1500.Transport.IParameterPack"/>
        /// 
        public void Pack(IParameterPack package)
        {
            this.Pack(package, 0);
        }

        /// <summary>
        /// Pack the significant setup items to an instance of <see cref="IParameterPack">IParameterPack</see> at the specified index to begin transport.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <param name="index">
        /// A non zero base index of entries in history of packed objects in the <paramref name="package">package</paramref>. The entries at the index
        /// will be set the packed items.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method dumps the target values of script or properties.
        /// </remarks>

        ///
        public void Pack( IParameterPack package, int index )
        {
            // The null check comes before any AddParameter call, so nothing is packed when it
            // fails. The mode entry carries the pending script text when there is one, otherwise
            // the string form of Mode, which Unpack matches against the known modes.
            Throw.ForNull( package );

            package.AddParameter( "Measurement.Adc.HighResolution.Mode", index, 
                (modeScript == null) ? this.Mode.ToString() : this.modeScript );

            // The coefficient is packed as script text when the selected setup has a pending
            // script, otherwise as the numeric value. Unpack tells the two apart by whether the
            // entry reads back as a string.
            if (this.IntegTime.CoeffScript != null)
            {
                package.AddParameter( "Measurement.Adc.HighResolution.Coeff", index, this.IntegTime.CoeffScript ); 
            }
            else
            {
                package.AddParameter( "Measurement.Adc.HighResolution.Coeff", index, base.IntegTime.Coeff.Value ); 
            }
        }

        /// <summary>
        /// Unpack the significant setup items from an instance of <see cref="IParameterPack">IParameterPack</see>.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        ///
        /// <seealso cref="Agilent.B1500.Transport.IParameterPack"/>
        /// 
        public void Unpack(IParameterPack package)
        {
            this.Unpack(package, 0);
        }

        /// <summary>
        /// Unpack the significant setup items from an instance of <see cref="IParameterPack">IParameterPack</see> at the specified index.
        /// </summary>
        /// <param name="package">
        /// An instance of <see cref="IParameterPack">IParameterPack</see> interface
        /// to pack the setup items into.
        /// </param>
        /// <param name="index">
        /// A non zero base index of entries in history of packed objects in the <paramref name="package">package</paramref>. The entries at the index
        /// will be set the packed items.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="package">package</paramref> is <b>null</b>.
        /// </exception>
        /// <remarks>
        /// This method initializes the objects.
        /// </remarks>

        public void Unpack( IParameterPack package, int index )
        {
            Throw.ForNull( package );

            // A missing entry leaves Mode and ModeScript as they are; only entries that are
            // present overwrite state.
            Parameter parameter = package.Parameters["Measurement.Adc.HighResolution.Mode", index];

            if ( parameter != null )
            {
                string modeString = null;
                parameter.GetValue( ref modeString );

                // A string naming a known mode is applied as Mode, which also clears any pending
                // script. Anything else is kept as a script to resolve in Evaluate, so a packed
                // mode script survives a round trip.
                IDescriptor modeID = CmuAdcIntegTimeSetup.IntegrationMode.FindInSet( modeString );

                if ( modeID != null )
                {
                    this.Mode = modeID;
                }
                else
                {
                    // Mode keeps its previous value until Evaluate resolves this script.
                    this.modeScript = modeString;
                }
            }

            // Mode is unpacked before Coeff because setting Mode can change which setup IntegTime
            // returns, and the coefficient must land on the newly selected one.
            parameter = package.Parameters["Measurement.Adc.HighResolution.Coeff", index];

            if ( parameter != null )   // otherwise, do nothing.
            {
                string coeffString = null;
                parameter.GetValue( ref coeffString );

                // A null string means the entry holds a number rather than script text.
                if ( coeffString != null )
                {
                    this.IntegTime.CoeffScript = coeffString;
                }
                else
                {
                    // The current coefficient is passed in as the starting value for the read by
                    // reference.
                    double coeffValue = base.IntegTime.Coeff.Value;
                    parameter.GetValue( ref coeffValue );
                    // On a CmuAdcPlcIntegTimeScript this setter also drops any pending coefficient
                    // script, so a later Evaluate does not overwrite the unpacked number.
                    base.IntegTime.Coeff = new FullScaleQualifiedDouble( coeffValue );
                }
            }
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
        /// This method returns an instance of <see cref="CmuAdcScript"/>.
        /// </remarks>

        public override Object Clone()
        {
            // Uses the copy constructor so the clone keeps the scripting type and its pending mode
            // script.
            return new CmuAdcScript( this );
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Evaluate "ModeScript" property with the scripting language.
        /// </summary>
        /// <param name="context">
        /// Script evaluation context which used for evaluating scripts.
        /// </param>
        /// <exception cref="Agilent.B1500.Test.Methods.NonStringScriptException">
        /// Thrown when a script target does not evaluate for a String type.
        /// </exception>
        void EvaluateModeScript( IScriptContext context )
        {
            if ( this.modeScript == null )
            {
                return;
            }

            try
            {
                // The current setup is captured before the mode changes, because assigning Mode
                // can switch IntegTime to a different setup object.
                ICmuAdcIntegTimeScript temp1 = (ICmuAdcIntegTimeScript)base.IntegTime;

                // Assigned through base.Mode so modeScript is kept and a later Evaluate can
                // resolve it again; this.Mode would clear it. The evaluated string must resolve to
                // one of this.Modes.
                base.Mode = DescriptorResolver.Resolve( context.EvaluateAsString( this.modeScript ), this.Modes );

                ICmuAdcIntegTimeScript temp2 = (ICmuAdcIntegTimeScript)base.IntegTime;

                // When the selected setup has changed, the coefficient is carried over to the new
                // one, so switching mode by script does not lose it. A pending coefficient script
                // is copied in preference to the value, and Evaluate then evaluates it on the new
                // setup.
                if ( temp2 != temp1)
                {
                    if ( temp1.CoeffScript == null )
                    {
                        ((ICmuAdcIntegTimeSetup)temp2).Coeff = ((ICmuAdcIntegTimeSetup)temp1).Coeff;
                    }
                    else
                    {
                        temp2.CoeffScript = temp1.CoeffScript;
                    }
                }
            }
            catch ( NonStringScriptException )
            {
                throw;
            }
            catch ( UnresolvedDescriptorException e )
            {
                // A resolution failure is reported as CmuAdcIntegModeOutOfOptionsException,
                // carrying the rejected value and the allowed Modes. NonStringScriptException
                // passes through unchanged.
                throw new CmuAdcIntegModeOutOfOptionsException( e.Value, this.Modes );
            }
        }
        #endregion
        #endregion

        #region Properties (Primitive Interface)
        /// <summary>
        /// Gets or sets the A/D converter integrating time as selector <paramref name="value"/>.<br/>
        /// </summary>
        /// <value>
        /// An instance from <see cref="CmuAdcIntegTimeSetup.AutoAndRatio">AutoAndRatio</see> or <see cref="CmuAdcIntegTimeSetup.Plc">Plc</see> object.
        /// </value>
        /// <remarks>
        /// If you use the <see cref="CmuAdcScript.Evaluate">Evaluate</see> method, the property value changes once you set the evaluated value of <see cref="CmuAdcScript.ModeScript">ModeScript</see> property.
        /// In some cases that you do not use the <see cref="CmuAdcScript.Evaluate">Evaluate</see> method or you assign a value of <see cref="CmuAdcSetup.Mode">Mode</see> property
        /// before evaluating, the value of <see cref="CmuAdcScript.ModeScript">ModeScript</see> property will be discarded and will be a null reference.
        /// To select the target value, you must remove the target object from the class. To do this, you need to set a null reference to the not-selected that is
        /// <see cref="CmuAdcSetup.Mode">Mode</see> property or <see cref="CmuAdcScript.ModeScript">ModeScript</see> property.
        /// </remarks>
        [XmlIgnore]
        public override IDescriptor Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                base.Mode = value;
                // A directly assigned Mode takes precedence over a pending script, so Evaluate
                // will not overwrite it. The script is cleared only after the base assignment
                // succeeds.
                this.modeScript = null;
            }
        }
        #endregion

        #region Properties (scripting level)
        /// <summary>
        /// Gets and sets the A/D converter integrating time as a scripting value.
        /// </summary>
        /// <value>
        /// A string that contains a script beginning with "="
        /// that evaluates to <see cref="CmuAdcIntegTimeSetup.AutoAndRatio">AutoAndRatio</see>
        /// or <see cref="CmuAdcIntegTimeSetup.Plc">Plc</see> or <see cref="System.String"/>.<br/>
        /// The default is a null reference.
        /// </value>
        /// <exception cref="Agilent.B1500.Test.Methods.NonStringScriptException">
        /// Thrown when a script target does not evaluate for a String type and the assignment is not acceptable.
        /// </exception>
        /// <remarks>
        /// If you use the <see cref="CmuAdcScript.Evaluate">Evaluate</see> method, The effective value of this property is evaluated from a string in scripting.<br/>
        /// For valid scripting, please see scripting language documentation.<br/>
        /// Once evaluated, you can use the corresponding parameter as the evaluated value. Therefore, evaluation
        /// must be done before using it because an invalid script is accepted on assignment.<br/>
        /// The followings are commonly used examples:<br/>
        /// This property can be set to the following values.<br/>
        /// <code>
        /// Mode = CmuAdcSetup.AutoAndRatio
        /// </code>
        /// or<br/>
        /// <code>
        /// Mode = CmuAdcSetup.Plc
        /// </code>
        /// or<br/> 
        /// e.g. <code> ModeScript = CmuAdcScript.AutoAndRatio | CmuAdcScript.Plc </code><br/>
        /// <br/>
        /// You can use the bitwise operation in a string literal,
        /// arithmetic operations, comparison, random function, 
        /// and trigonometric functions as the evaluating result is
        /// evaluated to <see cref="System.String"/> type.
        /// As for available functions, please see the scripting language documentation.
        /// In addition, note some inportant points:<br/>
        /// <list type="bullet">
        /// <item>
        /// The user defined parameter that you can use on the scripting is allowed to begin from
        /// a local  letter alphabet and contain local alphabet and arabic numbers.
        /// You can not use capital letters.
        /// </item>
        /// </list>
        /// </remarks>
        /// 
        public string ModeScript
        {
            get
            {
                return this.modeScript;
            }
            set
            {
                // The text is stored unchecked and Mode is not changed. An invalid script only
                // surfaces when Evaluate runs.
                this.modeScript = value;
            }
        }

        /// <summary>
        /// Gets or sets the A/D converter integrating time as <c>IIntegTimeScript</c> object.
        /// </summary>
        /// <value>
        /// An instance from <see cref="CmuAdcIntegTimeScript">CmuAdcIntegTimeScript</see> object.
        /// </value>
        /// <remarks>
        /// This property calls the <see cref="CmuAdcSetup.IntegTime">IntegTime</see> property and cast it to the 
        /// scripting version of <see cref="CmuAdcScript.IntegTime">IntegTime</see> property.
        /// Typically, the <see cref="CmuAdcScript.IntegTime">IntegTime</see> property value changes once you set the evaluated value of <see cref="CmuAdcScript.ModeScript">ModeScript</see> property.
        /// In some cases that you do not use the <see cref="CmuAdcScript.Evaluate">Evaluate</see> method or you assign a value of <see cref="CmuAdcSetup.IntegTime">IntegTime</see> property
        /// before evaluating, the value of <see cref="CmuAdcScript.ModeScript">ModeScript</see> property will be discarded and will be a null reference. 
        /// To select the target value, you must remove the target object from the class. To do this, you need to set a null reference to 
        /// the not-selected that is <see cref="CmuAdcSetup.IntegTime">IntegTime</see> property or <see cref="CmuAdcScript.IntegTime">IntegTime</see> property.
        /// </remarks>
        /// 
        [XmlIgnore]
        public new ICmuAdcIntegTimeScript IntegTime
        {
            get
            {
                // Throws InvalidCastException if the base holds a setup that does not implement
                // ICmuAdcIntegTimeScript.
                return (ICmuAdcIntegTimeScript)base.IntegTime;
            }
            set
            {
                // The assigned value must also implement ICmuAdcIntegTimeSetup, or the cast
                // throws; null passes through the cast.
                base.IntegTime = (ICmuAdcIntegTimeSetup)value;
            }
        }    //end of property

        /// <summary>
        /// Gets the scripting version of "Auto&amp;Ratio" setup.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="CmuAdcAutoIntegTimeScript"/>.
        /// The value will be a null reference when not in use.
        /// </value>
        ///
        /// <remarks>
        /// This property is hidden by <see cref="CmuAdcScript.ScriptableAutoIO">ScriptableAutoIO</see> property for serialization. To dump/load 
        /// form an XML file use <see cref="CmuAdcScript.ScriptableAutoIO">ScriptableAutoIO</see> property of object graph dumping/loading.
        /// </remarks>

        [XmlIgnore]
        ICmuAdcAutoIntegTimeScript ICmuAdcScript.Auto
        {
            get
            {
                return (ICmuAdcAutoIntegTimeScript)base.Auto;
            }
        }

        /// <summary>
        /// Gets the scripting version of "Auto&amp;Ratio" setup.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="CmuAdcAutoIntegTimeScript"/>.
        /// </value>
        ///
        /// <seealso cref="CmuAdcScript.Auto"> Auto Property </seealso>
        ///
        /// <remarks>
        /// This property gets the current value of the <see cref="CmuAdcScript.Auto">Auto</see> property as the actual type, so the instance 
        /// can be accessed its full functionarity which is not accessed via interface.
        /// This property is hidden by <see cref="CmuAdcScript.ScriptableAutoIO">ScriptableAutoIO</see> property for serialization. To dump/load 
        /// form an XML file use <see cref="CmuAdcScript.ScriptableAutoIO">ScriptableAutoIO</see> property of object graph dumping/loading.
        /// </remarks>

        [XmlIgnore]
        public CmuAdcAutoIntegTimeScript Auto
        {
            get
            {
                return (CmuAdcAutoIntegTimeScript)base.Auto;
            }
        }      //end of property

        /// <summary>
        /// (see <see cref="CmuAdcScript.Auto">Auto</see>)
        /// </summary>
        [XmlIgnore]
        public override CmuAdcAutoIntegTimeSetup AutoIO
        {
            get
            {
                // Returns null and ignores assignments, so the base-typed accessor exposes
                // nothing. ScriptableAutoIO reads and writes base.AutoIO directly, bypassing this
                // override, and carries the setup through XML.
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// Provides setup object the scripting that measures high resolution capacitance.
        /// </summary>
        /// <returns>
        /// This property returns a <see cref="CmuAdcAutoIntegTimeScript"/> instance.
        /// </returns>
        /// <remarks>
        /// This property is used for serialization/deserialization the value of high resolution capacitance measurement ADC setup for scripting. 
        /// It dumps and load the target values of script and properties directly.
        /// </remarks>

        public virtual CmuAdcAutoIntegTimeScript ScriptableAutoIO
        {
            get
            {
                // Throws InvalidCastException when the stored setup is not a
                // CmuAdcAutoIntegTimeScript; null passes through.
                return (CmuAdcAutoIntegTimeScript)base.AutoIO;
            }
            set
            {
                base.AutoIO = value;
            }
        }

        /// <summary>
        /// Gets the scripting version of "PowerLineCycles method" setup.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="CmuAdcPlcIntegTimeScript"/>.
        /// The value will be a null reference when not in use.
        /// </value>
        ///
        /// <remarks>
        /// This property is hidden by <see cref="CmuAdcScript.ScriptablePlcIO">ScriptablePlcIO</see> property for serialization. To dump/load 
        /// form an XML file use <see cref="CmuAdcScript.ScriptablePlcIO">ScriptablePlcIO</see> property of object graph dumping/loading.
        /// </remarks>
        ///
        /// <exception cref="System.InvalidCastException">
        /// Thrown when the <see cref="CmuAdcScript.Plc">Plc</see> property does not contain scripting level object of inherited object.
        /// </exception>

        [XmlIgnore]
        ICmuAdcPlcIntegTimeScript ICmuAdcScript.Plc
        {
            get
            {
                return (ICmuAdcPlcIntegTimeScript)base.Plc;
            }
        }

        /// <summary>
        /// Gets the scripting version of "PowerLineCycles method" setup.
        /// </summary>
        ///
        /// <value>
        /// An instance of <see cref="CmuAdcPlcIntegTimeScript"/>.
        /// </value>
        ///
        /// <seealso cref="CmuAdcScript.Plc"> Plc Property </seealso>
        ///
        /// <remarks>
        /// This property gets the current value of the <see cref="CmuAdcScript.Plc">Plc</see> property as the actual type, so the instance 
        /// can be accessed its full functionarity which is not accessed via interface.
        /// This property is hidden by <see cref="CmuAdcScript.ScriptablePlcIO">ScriptablePlcIO</see> property for serialization. To dump/load 
        /// form an XML file use <see cref="CmuAdcScript.ScriptablePlcIO">ScriptablePlcIO</see> property of object graph dumping/loading.
        /// </remarks>
        ///
        /// <exception cref="System.InvalidCastException">
        /// Thrown whenthe <see cref="CmuAdcScript.Plc">Plc</see> property does not contain the instance of 
        /// actual type like being of inherited object.
        /// </exception>

        [XmlIgnore]
        public CmuAdcPlcIntegTimeScript Plc
        {
            get
            {
                return (CmuAdcPlcIntegTimeScript)base.Plc;
            }
        }      //end of property

        /// <summary>
        /// (see <see cref="CmuAdcScript.Plc">Plc</see>)
        /// </summary>
        [XmlIgnore]
        public override CmuAdcPlcIntegTimeSetup PlcIO
        {
            get
            {
                // Returns null and ignores assignments, as AutoIO does. ScriptablePlcIO reaches
                // base.PlcIO directly and carries the setup through XML.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Provides setup object the scripting that measures high resolution capacitance using power line cycle by default setup.
        /// </summary>
        /// <returns>
        /// This property returns a <see cref="CmuAdcPlcIntegTimeScript"/> instance.
        /// </returns>
        /// <remarks>
        /// This property is used for serialization/deserialization the value of high resolution capacitance measurement ADC setup for scripting. 
        /// It dumps and load the target values of script and properties directly.
        /// </remarks>
        /// 
        public virtual CmuAdcPlcIntegTimeScript ScriptablePlcIO
        {
            get
            {
                // Throws InvalidCastException when the stored setup is not a
                // CmuAdcPlcIntegTimeScript; null passes through.
                return (CmuAdcPlcIntegTimeScript)base.PlcIO;
            }
            set
            {
                base.PlcIO = value;
            }
        }
        #endregion
    }      //end of class
}
