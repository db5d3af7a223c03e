/*
 * Defines the parameter-key strings under which an I/V list sweep setup is packed into and read
 * from a transport parameter pack. Each nested class groups keys under a dotted scope, so every
 * key is a full path string, and the Timing keys are the ones IvListSweepTimingScript uses in Pack
 * and Unpack. Measurement derives from the base traits' Measurement class so its inherited keys
 * stay reachable through the same nested path.
 */
using System;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestSetupTransportTraits holds the specifications passed by the IvListSweepTestSetup transport object.
    /// </summary>
    public class IvListSweepTestSetupTransportTraits : PrimitiveTestSetupTransportTraits
    {
        /// <summary>
        /// Channel keys are written as full literals rather than built from Scope, so a change to
        /// Scope does not change them.
        /// </summary>
        public class Channel
        {
            public const string Scope = "Channel.";
            public const string UnitType = "Channel.UnitType";
            public const string Unit = "Channel.Unit";
            public const string IName = "Channel.IName";
            public const string VName = "Channel.VName";
            public const string Mode = "Channel.Mode";
            public const string Func = "Channel.Func";
            public const string Time = "Channel.Time";
            public const string Index = "Channel.Index";

            /// <summary>
            /// Text values for the unit type of a channel, as opposed to key names.
            /// </summary>
            public class UnitTypes
            {
                public const string Smu = "SMU";
                public const string Spgu = "SPGU";
            }
        }

        /// <summary>
        /// Leaf keys are built as Scope plus a name at compile time, so Primary.Sources is
        /// "Measurement.Primary.Sources".
        /// </summary>
        public class Measurement : PrimitiveTestSetupTransportTraits.Measurement
        {
            public class Primary
            {
                public const string Scope = "Measurement.Primary.";
                public const string Sources = Scope + "Sources";
                public const string Compliance = Scope + "Compliance";
                public const string PowerCompliance = Scope + "PowerCompliance";
            }

            public class Secondary
            {
                public const string Scope = "Measurement.Secondary.";
                public const string Sources = Scope + "Sources";
                public const string Compliance = Scope + "Compliance";
                public const string PowerCompliance = Scope + "PowerCompliance";
            }

            /// <summary>
            /// Hold and Delay are also used as the zip entry name for the packed delay data, so
            /// renaming Delay changes both the key and the entry name.
            /// </summary>
            public class Timing
            {
                public const string Scope = "Measurement.Timing.";
                public const string Hold = Scope + "Hold";
                public const string Delay = Scope + "Delay";
            }

            public class Aborting
            {
                public const string Scope = "Measurement.Aborting.";
                public const string Condition = Scope + "Condition";
            }

            public class PostOutput
            {
                public const string Scope = "Measurement.PostOutput.";
                public const string Value = Scope + "Value";
                public const string Retention = Scope + "Retention";
            }
        }
    }
}
