/*
 * Names the transport parameters used to pack and unpack an SPGU control setup. Channel-level
 * names sit under the Channel. prefix, and measurement names for the progress display and
 * post-output retention are nested inside the base Measurement traits.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Every name is a compile-time constant, so code that packs or reads a parameter embeds the
    /// literal. The Scope constant of each group is the common prefix of that group's names.
    /// </summary>
    public class SpguControlTestSetupTransportTraits : PrimitiveTestSetupTransportTraits
    {
        public SpguControlTestSetupTransportTraits()
        {
        }

        #region ITransportTraits

        /// <summary>
        /// channel parameter names
        /// </summary>
        public class Channel
        {
            /// <value>"Channel." </value>
            public const string Scope = "Channel.";
            /// <value>"Channel.Unit" </value>
            public const string Unit = "Channel.Unit";
            /// <value>"Channel.VName" </value>
            public const string VName = "Channel.VName";
            /// <value>"Channel.Mode" </value>
            public const string Mode = "Channel.Mode";
            /// <value>"Channel.Time" </value>
            public const string Time = "Channel.Time";
            /// <value>"Channel.Index" </value>
            public const string Index = "Channel.Index";

            public Channel()
            {
            }
        }

        /// <summary>
        /// measurement parameter names
        /// </summary>
        public new class Measurement : PrimitiveTestSetupTransportTraits.Measurement
        {
            /// <summary>
            /// Declared with new so that SpguControlTestSetupTransportTraits.Measurement resolves
            /// to this class, which still inherits the base Measurement names.
            /// </summary>
            public Measurement()
            {
            }

            /// <summary>
            /// progress display
            /// </summary>
            public class Progress
            {
                /// <summary>
                /// "Measurement.Progress."
                /// </summary>
                public const string Scope = "Measurement.Progress.";

                /// <summary>
                /// "Measurement.Progress.Graph"
                /// </summary>
                public const string Graph = "Measurement.Progress.Graph";

                /// <summary>
                /// "Measurement.Progress.List"
                /// </summary>
                public const string List = "Measurement.Progress.List";

                /// <summary>
                /// Graph and List are written and read as booleans by the monitor script's Pack and
                /// Unpack.
                /// </summary>
                public Progress()
                {
                }
            }

            /// <summary>
            /// post output data retention
            /// </summary>
            public class PostOutput
            {
                /// <summary>
                /// "Measurement.PostOutput."
                /// </summary>
                public const string Scope = "Measurement.PostOutput.";

                /// <summary>
                /// "Measurement.PostOutput.Retention"
                /// </summary>
                public const string Retention = "Measurement.PostOutput.Retention";

                /// <summary>
                /// Retention carries either a switch name or script text. Unpack tells them apart
                /// by looking the value up in the switch set.
                /// </summary>
                public PostOutput()
                {
                }
            }
        }
        #endregion
    }
}
