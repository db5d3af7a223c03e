/*
 * Key strings for C-V sweep parameter packs, built by joining scope prefixes: for example,
 * Measurement.Primary.Start is "Measurement.Primary.Start". Measurement and Monitor derive from
 * the base traits, so inherited keys such as Port.Unit and Monitor.Unit, which Import uses, are
 * reachable through this class.
 */
using System;
using Agilent.B1500.Transport; 
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{ 
	public class CvSweepTestSetupTransportTraits
		: PrimitiveTestSetupTransportTraits
	{
		public class Channel
		{
			public const string Scope = "Channel.";
			
			/// <summary>
			/// Upper-case "SMU" and "CMU", unlike the mixed-case Adc.UnitTypes values in the base
			/// traits.
			/// </summary>
			public class UnitTypes
			{
				public const string Smu = "SMU" ;
				public const string Cmu = "CMU" ;
			}

			/// <summary>
			/// The key is "Channel.UnitTyp", spelled as it stands, so any change to the text
			/// changes the pack key.
			/// </summary>
			public const string UnitType = Scope + "UnitTyp";
			public const string Unit = Scope + "Unit";
			public const string IName = Scope + "IName";
			public const string VName = Scope + "VName";
			public const string Mode = Scope + "Mode";
			public const string Func = Scope + "Func";
			public const string Time = Scope + "Time";
			public const string Index = Scope + "Index";
		}

		public class Measurement : PrimitiveTestSetupTransportTraits.Measurement
		{
			public class ImpedanceMode 
			{
				/// <summary>
				/// Measurement.Scope resolves to the inherited "Measurement.", so Model becomes
				/// "Measurement.ImpedanceMode.Model".
				/// </summary>
				public const string Scope = Measurement.Scope + "ImpedanceMode.";
				public const string Model = Scope + "Model";
				public const string CName = Scope + "CName";
				public const string LName = Scope + "LName";
				public const string GName = Scope + "GName";
				public const string RName = Scope + "RName";
				public const string QName = Scope + "QName";
				public const string DName = Scope + "DName";
				public const string YName = Scope + "YName";
				public const string ZName = Scope + "ZName";
				public const string ThName = Scope + "ThName";
				public const string BName = Scope + "BName";
				public const string XName = Scope + "XName";
			}

			public class Primary 
			{
				public const string Scope = Measurement.Scope + "Primary.";
				public const string Locus = Scope + "Locus";
				public const string Scale = Scope + "Scale";
				public const string Start = Scope + "Start";
				public const string Stop = Scope + "Stop";
				public const string Step = Scope + "Step";
				public const string Compliance = Scope + "Compliance";
			}

			public class Secondary 
			{
				public const string Scope = Measurement.Scope + "Secondary.";
				public const string ACLevel = Scope + "ACLevel";
				public const string FName = Scope + "FName";
				public const string Frequency = Scope + "Frequency";
			}

			public class Timing 
			{
				public const string Scope = Measurement.Scope + "Timing.";
				public const string Hold = Scope + "Hold";
				public const string Delay = Scope + "Delay";
			}

			public class Aborting 
			{
				public const string Scope = Measurement.Scope + "Aborting.";
				public const string Condition = Scope + "Condition";
			}

			public class PostOutput 
			{
				public const string Scope = Measurement.Scope + "PostOutput.";
				public const string Value = Scope + "Value";
				public const string Retention = Scope + "Retention";
			}

			/// <summary>
			/// Redeclares Scope with the same text as the base Monitor. Inherited keys such as Unit
			/// resolve to "Measurement.Monitor.Unit".
			/// </summary>
			public class Monitor : PrimitiveTestSetupTransportTraits.Measurement.Monitor 
			{
				public const string Scope = Measurement.Scope + "Monitor.";
				public const string AcMonitorSymbol = Scope + "AcMonitorSymbol" ;
				public const string DcMonitorSymbol = Scope + "DcMonitorSymbol" ;
			}
		}
	}
}
