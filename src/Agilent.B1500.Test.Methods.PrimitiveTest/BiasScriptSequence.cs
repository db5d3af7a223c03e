using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// An array of instances of scripting version (<see cref="ChannelUnitBiasScript"> ChannelUnitBiasScript </see>) for 
    /// source channel unit setups.
    /// </summary>
    /// <remarks>
    /// This class is a scripting version of <see cref="BiasSetupSequence"/> class.
    /// </remarks>

    public class BiasScriptSequence : BiasSetupSequence, IBiasScriptSequence
    {
        #region Constructors (public)
        /// <summary>
        /// Initializes a new instance of the <see cref="BiasScriptSequence"/> with with default property values.
        /// </summary>

        public BiasScriptSequence()
            : base( new ChannelUnitBiasScriptProviderSet() )
        {
        }

        /// <summary>
        /// Initializes a new instance of the<see cref="BiasScriptSequence"/> with the array of source setups.
        /// </summary>
        /// <param name="setups">
        /// An array of instances of SMU I/V bias setup settings.
        /// It cannot be a null reference.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="setups">setups</paramref> is null.
        /// </exception>

        public BiasScriptSequence( ChannelUnitBiasSetup[] setups )
            : base( setups, new ChannelUnitBiasScriptProviderSet() )
        {
        }
        #endregion

        #region Constructors (protected)
        /// <summary>
        /// Initializes a new instance of the <see cref="BiasScriptSequence"/> with property values copied from the specified object.
        /// </summary>
        /// <param name="x">
        /// An instance of <see cref="BiasScriptSequence"/> to copy the property values from.
        /// It cannot be a null reference.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="x">x</paramref> is null.
        /// </exception>
        /// <remarks>
        /// This is a protected constructor to assit implementing <see cref="BiasScriptSequence.Clone">Clone</see> method.
        /// </remarks>

        protected BiasScriptSequence( BiasScriptSequence x )
            : base( x )
        {
        }
        #endregion

        #region Inherited methods
        /// <summary>
        /// Makes a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A deep copy of the current instance.
        /// </returns>
        /// <remarks>
        /// This method returns an instance of <see cref="BiasScriptSequence"/>.
        /// </remarks>

        public override object Clone()
        {
            // This returns the derived type, so the explicit interface indexer's cast to
            // IChannelUnitBiasScript keeps working on clones.
            return new BiasScriptSequence( this );
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the scripting version of setup setting of either SMU I/V, SPGU, CMU or SGSU.
        /// </summary>
        /// <value>
        /// An instance of <see cref="IChannelUnitBiasScript"/> which is a interface to access SMUIV setup setting. 
        /// </value>
        /// <remarks>
        /// This property getter returns the current value of <see cref="ChannelUnitBiasScriptSequence"></see> property as interface (<see cref="IChannelUnitBiasScript"/>),
        /// so that only SMUIV setup setting can be accessed.
        /// After evaluted by the method, <see cref="BiasScriptSequence.Evaluate"> Evaluate </see>, a setup setting of the value set to
        /// <see cref="ChannelUnitBiasScript"></see> property at runtime can be accessed via this read-only property.
        /// </remarks>
        
        IChannelUnitBiasScript IBiasScriptSequence.this[int index]
        {
            get
            {
                // Range checking is left to the base indexer. The cast throws InvalidCastException
                // if an element is not a script-capable bias setup, for example one passed in a
                // plain ChannelUnitBiasSetup array.
                return (IChannelUnitBiasScript)base[index];
            }
        }
        #endregion
    }
}
