/*
 * Defines the string keys under which an I/V sweep setup's channel and measurement parameters are
 * stored in a transport parameter pack, plus two power constants. Each nested class groups its
 * keys under a shared Scope prefix and builds each key by appending a suffix to it, so the pack
 * sees dotted names. Code that writes a value and code that reads it back, such as the timing
 * script's Pack and Unpack, must use the same key for the value to round-trip.
 */
using IMapping = System.Collections.IDictionary;
using System.Collections;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Ithildir = Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// This class defines trait values pertaining to
	/// particular test setup package elements.
	/// </summary>
	/// 
	public class IvSweepTestSetupTransportTraits : PrimitiveTestSetupTransportTraits
	{
		/// <summary>
		/// Default construction.
		/// </summary>
		///
		public IvSweepTestSetupTransportTraits() {}


		#region Nested types


		/// <summary>
		/// Keys for per-channel entries; for example UnitType is "Channel." + "UnitType", giving
		/// "Channel.UnitType".
		/// </summary>
		public class Channel
		{
			public const string Scope		  = "Channel.";
			public const string UnitType      = Scope+"UnitType";
			public const string Unit          = Scope+"Unit";
			public const string IName         = Scope+"IName";
			public const string VName         = Scope+"VName";
			public const string Mode          = Scope+"Mode";
			public const string Func          = Scope+"Func";
			public const string Time          = Scope+"Time";
			public const string Index		  = Scope+"Index";

			/// <summary>
			/// Values stored under the UnitType key to tell the two channel kinds apart.
			/// </summary>
			public class UnitTypes
			{
				public const string Smu  = "SMU";
				public const string Spgu = "SPGU";
			}
		}


		/// <summary>
		/// Deriving from the base traits' Measurement class keeps its inherited public members
		/// reachable through this nested name, alongside the sweep-specific groups below.
		/// </summary>
		public class Measurement: PrimitiveTestSetupTransportTraits.Measurement
		{
			public class Primary
			{
				public const string Scope				 = "Measurement.Primary.";
				public const string Locus                = Scope+"Locus";
				public const string Scale                = Scope+"Scale";
				public const string Start                = Scope+"Start";
				public const string Stop                 = Scope+"Stop";
				public const string Step                 = Scope+"Step";
				public const string Compliance           = Scope+"Compliance";
				public const string PowerCompliance      = Scope+"PowerCompliance";
			}


			public class Synchronous
			{
				public const string Scope				 = "Measurement.Synchronous.";
				public const string Offset               = Scope+"Offset";
				public const string Ratio                = Scope+"Ratio";
				public const string Compliance           = Scope+"Compliance";
				public const string PowerCompliance      = Scope+"PowerCompliance";
			}


			public class Secondary
			{
				public const string Scope				 = "Measurement.Secondary.";
				public const string Start                = Scope+"Start";
				public const string Step                 = Scope+"Step";
				public const string Count                = Scope+"Count";
				public const string Compliance           = Scope+"Compliance";
				public const string PowerCompliance      = Scope+"PowerCompliance";
			}


			public class Pulse
			{
				public const string Scope				 = "Measurement.Pulse.";
				public const string Period               = Scope+"Period";
				public const string Duration             = Scope+"Duration";
				public const string Base                 = Scope+"Base";
			}


			/// <summary>
			/// Hold and Delay are the keys IvSweepTimingScript writes and reads at index 0, holding
			/// either a script string or a number.
			/// </summary>
			public class Timing
			{
				public const string Scope				 = "Measurement.Timing.";
				public const string Hold                 = Scope+"Hold";
				public const string Delay                = Scope+"Delay";
			}


			public class Aborting
			{
				public const string Scope				 = "Measurement.Aborting.";
				public const string Condition            = Scope+"Condition";
			}


			public class PostOutput
			{
				public const string Scope				 = "Measurement.PostOutput.";
				public const string Value                = Scope+"Value";
				public const string Retention            = Scope+"Retention";
			}
		}


		/// <summary>
		/// Being const, these doubles, like every key above, are copied into calling code at
		/// compile time, so changing one needs its callers rebuilt.
		/// </summary>
		public class PowerComplianceRange {

			public const double WrongMaxPower	= 4.0;
			public const double RightMaxPower	= 2.0;
		}
		#endregion
	}		// class IvSweepTestSetupTransportTraits
}
