/*
 * Names the transport parameter keys for I/V-t sampling setups: channel entries, sampling settings
 * with their stop condition, and post-output settings. Each Scope constant is the dotted prefix
 * shared by the full keys beside it, so the two must change together.
 */
using System;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <see cref="PrimitiveTestSetupTransportTraits"/>
    /// </summary>
    /// <remarks>
    /// </remarks>
    public class IvtSamplingTestSetupTransportTraits : PrimitiveTestSetupTransportTraits
    {
        public IvtSamplingTestSetupTransportTraits()
        {
        }

        /// <summary>
        /// Primitive setup - Channel related.
        /// </summary>
        public class Channel
        {
            /// <summary>
            /// Prefix of every key in this class; for example, Unit is this prefix followed by
            /// "Unit".
            /// </summary>
            public const string Scope = "Channel.";

            public const string UnitType = "Channel.UnitType";
            public const string Unit = "Channel.Unit";
            /// <summary>
            /// Application name for the IxI.
            /// </summary>
            public const string IName = "Channel.IName";
            /// <summary>
            /// Application name for the VxI.
            /// </summary>
            public const string VName = "Channel.VName";
            public const string Mode = "Channel.Mode";
            public const string Time = "Channel.Time";
            /// <summary>
            /// 配列インデックス
            /// </summary>
            public const string Index = "Channel.Index";

            /// <summary>
            /// トランスポートでタグとして使われるユニット種の文字列
            /// </summary>
            public class UnitTypes
            {
                public const string Smu = "SMU";
                public const string Spgu = "SPGU";
            }
        }

        /// <summary>
        /// Derives from the base Measurement traits, so keys declared there are also reachable
        /// through this class alongside the sampling and post-output keys.
        /// </summary>
        public class Measurement : PrimitiveTestSetupTransportTraits.Measurement
        {
            // for IV-T
            public class Sampling
            {
                /// <summary>
                /// Prefix shared by the sampling keys below; the stop-condition keys extend it with
                /// "StopCondition.".
                /// </summary>
                public const string Scope = "Measurement.Sampling.";

                public const string Scale = "Measurement.Sampling.Scale";
                public const string Interval = "Measurement.Sampling.Interval";
                public const string Count = "Measurement.Sampling.Count";
                public const string HoldTime = "Measurement.Sampling.HoldTime";
                public const string BaseHoldTime = "Measurement.Sampling.BaseHoldTime";
                public const string OutputSequence = "Measurement.Sampling.OutputSequence";

                public class StopCondition
                {
                    /// <summary>
                    /// All six stop-condition keys start with this prefix, which itself begins with
                    /// the sampling Scope.
                    /// </summary>
                    public const string Scope = "Measurement.Sampling.StopCondition.";

                    public const string Enabled = "Measurement.Sampling.StopCondition.Enabled";
                    public const string EnableDelay = "Measurement.Sampling.StopCondition.EnableDelay";
                    public const string Name = "Measurement.Sampling.StopCondition.Name";
                    public const string Threshold = "Measurement.Sampling.StopCondition.Threshold";
                    public const string Event = "Measurement.Sampling.StopCondition.Event";
                    public const string EventCount = "Measurement.Sampling.StopCondition.EventCount";
                }
                
            }
            public class PostOutput
            {
                /// <summary>
                /// Prefix of the two post-output keys below.
                /// </summary>
                public const string Scope = "Measurement.PostOutput.";

                public const string Value = "Measurement.PostOutput.Value";
                public const string Retention = "Measurement.PostOutput.Retention";
            }
        }
    }
}
