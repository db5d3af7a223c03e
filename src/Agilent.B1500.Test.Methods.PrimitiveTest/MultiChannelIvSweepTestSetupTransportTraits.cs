/*
 * Defines the parameter names that this test reads and writes in transport packages. Each nested
 * class joins a dotted scope prefix with a field name, for example "Channel." plus "Unit" gives
 * "Channel.Unit".
 */
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

  /// <summary>
  /// Contains definition of parameter names in the package.
  /// </summary>
  // No interface implementation
  public class MultiChannelIvSweepTestSetupTransportTraits: PrimitiveTestSetupTransportTraits {
    public MultiChannelIvSweepTestSetupTransportTraits() {
    }

    public class Channel {
      /// <summary>
      /// Prefix shared by all per-channel parameter names; the values are stored per channel index.
      /// </summary>
      public const string Scope="Channel.";
      public const string UnitType=Scope+"UnitType";
      /// <summary>
      /// Gives "Channel.Unit", the name MultiChannelIvSweepSpguChannelAssignment packs and unpacks.
      /// </summary>
      public const string Unit=Scope+"Unit";
      public const string IName=Scope+"IName";
      public const string VName=Scope+"VName";
      public const string Mode=Scope+"Mode";
      public const string Func=Scope+"Func";
      public const string Time=Scope+"Time";
      public const string Index=Scope+"Index";

      /// <summary>
      /// Values that tell an SMU channel from an SPGU channel.
      /// </summary>
      public class UnitTypes {
        public const string Smu="SMU";
        public const string Spgu="SPGU";
      }
    } // class Channel

    /// <summary>
    /// Adds scopes to the base Measurement traits; base members remain reachable through this
    /// class.
    /// </summary>
    public class Measurement: PrimitiveTestSetupTransportTraits.Measurement {
      public Measurement() {
      }

      public class Primary {
        /// <summary>
        /// Primary sweep settings such as shape, scale, range, point count and compliance.
        /// </summary>
        public const string Scope="Measurement.Primary.";
        public const string Locus=Scope+"Locus";
        public const string Scale=Scope+"Scale";
        public const string Start=Scope+"Start";
        public const string Stop=Scope+"Stop";
        public const string Count=Scope+"Count";
        public const string Compliance=Scope+"Compliance";
        public const string PowerCompliance=Scope+"PowerCompliance";
      } // class Primary

      public class Secondary {
        /// <summary>
        /// Secondary sweep names, described by start, step and count rather than a stop value.
        /// </summary>
        public const string Scope="Measurement.Secondary.";
        public const string Start=Scope+"Start";
        public const string Step=Scope+"Step";
        public const string Count=Scope+"Count";
        public const string Compliance=Scope+"Compliance";
        public const string PowerCompliance=Scope+"PowerCompliance";
      } // class Secondary

      public class Pulse {
        /// <summary>
        /// Pulse settings share the "Measurement.Pulse." scope.
        /// </summary>
        public const string Scope="Measurement.Pulse.";
        public const string Period=Scope+"Period";
        public const string MeasurementDelay=Scope+"MeasurementDelay";
        public const string AveragingCount=Scope+"AveragingCount";
        public const string Delay=Scope+"Delay";
        public const string Duration=Scope+"Duration";
        public const string Base=Scope+"Base";
      }

      public class Timing {
        public const string Scope="Measurement.Timing.";
        public const string Hold=Scope+"Hold";
        public const string Delay=Scope+"Delay";
      }

      public class Aborting {
        /// <summary>
        /// Abort condition setting.
        /// </summary>
        public const string Scope="Measurement.Aborting.";
        public const string Condition=Scope+"Condition";
      } // class Aborting

      public class PostOutput {
        /// <summary>
        /// Output value applied after the measurement, with its retention setting.
        /// </summary>
        public const string Scope="Measurement.PostOutput.";
        public const string Value=Scope+"Value";
        public const string Retention=Scope+"Retention";
      } // class PostOutput
    } // class Measurement
  } // class MultiChannelIvSweepTestSetupTransportTraits
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
