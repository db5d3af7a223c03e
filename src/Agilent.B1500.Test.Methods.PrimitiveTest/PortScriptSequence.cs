using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <p>A script implementation of the <see cref="IPortScriptSequence"/> interface. It supports both expression and plain script evaluation.</p>
    /// <p>The factory methods return <see cref="PortScriptSequence"/> instances if an automatic deserialization is necessary.</p>
    /// </summary>
    /// <stereotype>Model.Primitives</stereotype>
    /// <supplier>Program</supplier>
    public class PortScriptSequence : PortSetupSequence, IPortScriptSequence
    {
        #region Constructors

        /// <summary>
        /// Builds a PortScriptSequence.
        /// </summary>
        public PortScriptSequence()
            : base(new ChannelUnitPortScriptProviderSet())
        {
        }

        /// <summary>
        /// Builds a PortScriptSequence from an array of channel unit descriptors.
        /// </summary>
        /// <param name="setups"></param>
        public PortScriptSequence(ChannelUnitPortSetup[]/*!*/ setups)
            : base(setups, new ChannelUnitPortScriptProviderSet())
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Explicit implementation: callers reach this typed indexer only through
        /// IPortScriptSequence, while the class's own indexer stays the base one.
        /// </summary>
        IChannelUnitPortScript IPortScriptSequence.this[int index]
        {
            get
            {
                // Throws InvalidCastException if the element at this index is not an
                // IChannelUnitPortScript; every constructor shown here gives the base a
                // ChannelUnitPortScriptProviderSet.
                return (IChannelUnitPortScript)base[index];
            }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones the script port sequence.
        /// </summary>
        /// <returns>Resulting script port sequence.</returns>
        public override object Clone()
        {
            // Goes through the protected copy constructor so the clone stays a PortScriptSequence
            // rather than the base sequence type.
            return new PortScriptSequence(this);
        }

        #endregion
        #region Protected Methods Protected

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="x">A <see cref="PortScriptSequence"/> instance from which the instance is copied.</param>
        protected PortScriptSequence(PortScriptSequence/*!*/ x)
            : base(x)
        {
        }
        #endregion

    }
}
