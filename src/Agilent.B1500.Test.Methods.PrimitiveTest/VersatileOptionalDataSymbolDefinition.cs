using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Represents a container of optional data items that might appear in the root of the measurement data,
    /// which are associated with the setups of <see cref="VersatileMonitorSetup"/>.
    /// </summary>
    [XmlRoot("VersatileOptionalDataSymbolDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class VersatileOptionalDataSymbolDefinition : OptionalDataSymbolDefinitionBase
    {
        /// <summary>
        /// One monitor carries both the index and timestamp names, so both SetUp overrides write to
        /// it.
        /// </summary>
        private VersatileMonitorSetup monitor;

        /// <summary>
        /// Initializes a new OptionalDataSymbolDefinition instance.
        /// </summary>
        public VersatileOptionalDataSymbolDefinition() : this(null, null) { }
        /// <summary>
        /// Initializes a new OptionalDataSymbolDefinition instance.
        /// </summary>
        public VersatileOptionalDataSymbolDefinition(VersatileMonitorSetup monitor, object obj)
            : base(monitor == null ? string.Empty : monitor.IndexName, monitor == null ? string.Empty : monitor.TimeStampName)
        {
            // The initial symbols are read from the monitor, and a null monitor gives empty
            // symbols. Nothing is written back here.
            this.monitor = monitor;
        }
        /// <summary>
        /// Initializes the clone.
        /// </summary>
        protected VersatileOptionalDataSymbolDefinition(VersatileOptionalDataSymbolDefinition x) : base(x)
        {
            // A clone keeps the symbols but starts detached, writing to no monitor until Associate
            // is called.
            this.monitor = null;
        }

        /// <summary>
        /// Makes a duplicated copy of the current instance.
        /// </summary>
        public override object Clone()
        {
            return new VersatileOptionalDataSymbolDefinition(this);
        }

        /// <summary>
        /// Associates to the specified project resources.
        /// </summary>
        public void Associate(VersatileMonitorSetup monitor)
        {
            // The field is set before the SetUp calls so both symbols overwrite the names on the
            // new monitor.
            this.monitor = monitor;

            SetUpIndexDataSymbol(indexDataSymbol);
            SetUpTimeStampSymbol(timeStampSymbol);
        }
        /// <summary>
        /// Sets up the index value to the pertinent setups.
        /// </summary>
        protected override void SetUpIndexDataSymbol(string value)
        {
            if (monitor != null)
            {
                monitor.IndexName = value;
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
