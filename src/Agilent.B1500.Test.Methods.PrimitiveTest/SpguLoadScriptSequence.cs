namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Diagnostics.CodeAnalysis;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

    // <summary>
    // Represents the setup primitive with script capability for a SPGU's
    // measurement pulse load sequence.
    // </summary>
    public class SpguLoadScriptSequence : SpguLoadSetupSequence, ISpguLoadScriptSequence
    {    
        #region Service Interface by explicit implementation 
        /// <summary>
        /// Returns the script-typed element. Every element reached through this indexer must be a
        /// SpguLoadScript, or the cast throws InvalidCastException.
        /// </summary>
        ISpguLoadScript ISpguLoadScriptSequence.this[int index]
        {
            get
            {
                return (ISpguLoadScript)this[index];
            }
        }
        #endregion

        #region Public Members
        // <summary>
        // Initializes a new instance of the SpguLoadScriptSequence class. This
        // initializes an instance of seqeucne to no settings.
        // </summary>
        public SpguLoadScriptSequence() { }

        // <summary>
        // Initializes a new instance of the SpguLoadScriptSequence class
        // within the specified list of pulse load settings.
        // </summary>
        // <param name="setups">The list of settings to store.</param>
        public SpguLoadScriptSequence(SpguLoadSetup[] setups) : base(setups) {}

        // <summary>
        // Initializes a new instance of the SpguLoadScriptSequence class
        // within the specified load script sequence setting.
        // </summary>
        // <param name="x">The load script sequence setting.</param>
        public SpguLoadScriptSequence(SpguLoadScriptSequence x) : base(x) { }

        // <summary>
        // Clones the SpguLoadScriptSequence and return the copy.
        // </summary>
        // <returns>
        // A new, independent copy of SpguLoadScriptSequence whose values are 
        // equal to this instance.
        // </returns>
        public override object Clone()
        {
            // Uses the copy constructor, so the clone is a SpguLoadScriptSequence rather than the
            // base sequence type.
            return new SpguLoadScriptSequence(this);
        }
        #endregion

        #region SpguLoadSetupSequence Overrides
        // <summary>
        // Creates an instance of the pulse load setup for the specified index.
        // </summary>
        // <param name="context">The setup context to use.</param>
        // <param name="spguDscr">The SPGU descriptor.</param>
        // <returns>
        // A new instance of the pulse load setup for the specified index.
        // </returns>
        protected override SpguLoadSetup Create(ISetupContext context, 
          SpguDescriptor spguDscr)
        {
            // Elements the base sequence creates are script-capable, which keeps the cast in the
            // interface indexer valid for them.
            return new SpguLoadScript(context, spguDscr);
        }
        #endregion
    }
}
