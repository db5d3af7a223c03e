using System.Xml.Serialization;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Represents a container of optional data items that might appear in the root of the measurement data,
    /// which are associated with the setups of <see cref="IvSweepSourceSetup"/>.
    /// </summary>
    [XmlRoot("OptionalDataSymbolDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class OptionalDataSymbolDefinition : OptionalDataSymbolDefinitionBase
    {
        /// <summary>
        /// Either setup may be null or left unset; the SetUp overrides then skip it and only keep
        /// the symbol in the base fields.
        /// </summary>
        private IvSweepSourceSetup sweep;
        private IvSweepMonitorSetup monitor;

        /// <summary>
        /// Initializes a new OptionalDataSymbolDefinition instance.
        /// </summary>
        public OptionalDataSymbolDefinition() : this(null, null) { }
        /// <summary>
        /// Initializes a new OptionalDataSymbolDefinition instance.
        /// </summary>
        public OptionalDataSymbolDefinition(IvSweepSourceSetup sweep, IvSweepMonitorSetup monitor)
            : base(sweep == null ? string.Empty : sweep.IndexName, monitor == null ? string.Empty : monitor.TimeStampName)
        {
            // The initial symbols are read from the setups, and a null setup gives an empty
            // symbol. Nothing is written back to the setups here.
            this.sweep = sweep;
            this.monitor = monitor;
        }
        /// <summary>
        /// Initializes the clone.
        /// </summary>
        protected OptionalDataSymbolDefinition(OptionalDataSymbolDefinition x) : base(x)
        {
            // A clone keeps the symbols but starts detached. It writes to no setup until Associate
            // is called, so editing the clone leaves the original's setups untouched.
            this.sweep = null;
            this.monitor = null;
        }

        /// <summary>
        /// Makes a duplicated copy of the current instance.
        /// </summary>
        public override object Clone()
        {
            return new OptionalDataSymbolDefinition(this);
        }

        /// <summary>
        /// Associates to the specified project resources.
        /// </summary>
        public void Associate(IvSweepSourceSetup sweep, IvSweepMonitorSetup monitor)
        {
            // The fields are set before the SetUp calls so the overrides write to the new setups.
            // The stored symbols then overwrite the names those setups already carried.
            this.sweep = sweep;
            this.monitor = monitor;

            SetUpIndexDataSymbol(indexDataSymbol);
            SetUpTimeStampSymbol(timeStampSymbol);
        }
        /// <summary>
        /// Sets up the index value to the pertinent setups.
        /// </summary>
        protected override void SetUpIndexDataSymbol(string value)
        {
            if (sweep != null)
            {
                sweep.IndexName = value;
            }
        }
        /// <summary>
        /// Sets up the timestamp value to the pertinent setups.
        /// </summary>
        protected override void SetUpTimeStampSymbol(string value)
        {
            if (monitor != null)
            {
                monitor.TimeStampName = value;
            }
        }
    }
}
