/*
 * Key strings for primitive test setup parameter packs. Nested classes join their scope onto the
 * parent's to form dotted paths, for example "Measurement.Adc.HighSpeed.Mode". Derived traits such
 * as the C-V sweep set extend Measurement and Monitor and inherit these keys. Several class names
 * differ from their scope text (PulseMode, PulseSwitch, AlwgMode, MeasurementType), so the class
 * name is not the key.
 */
using System;
using Agilent.B1500.Transport ;
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class PrimitiveTestSetupTransportTraits
		: TransportTraits
	{
		public class Context
		{
			/// <summary>
			/// Private, unlike the other scopes; only MainFrame, "Context.MainFrame", is exposed.
			/// </summary>
			private const string Scope = "Context." ;
			public const string MainFrame = Scope + "MainFrame";
		}

		public class Measurement 
		{
			public const string Scope = "Measurement.";

			public class Bias
			{
				/// <summary>
				/// Gives "Measurement.Bias.Base", "Measurement.Bias.Source" and
				/// "Measurement.Bias.Compliance".
				/// </summary>
				public const string Scope = Measurement.Scope + "Bias." ;
				public const string Base = Scope + "Base" ;
				public const string Source = Scope + "Source" ;
				public const string Compliance = Scope + "Compliance" ; 
			}

			public class Port
			{
				public const string Scope = Measurement.Scope + "Port." ;
				public const string Unit = Scope + "Unit" ;
				public const string SeriesResistor = Scope + "SeriesResistor" ;
				public const string Filter = Scope + "Filter" ;
				public const string OutputVoltageComparison = Scope + "OutputVoltageComparison" ;
				public const string LowState = Scope + "LowState" ;
				public const string HighCapacitance = Scope + "HighCapacitance" ;
			}

			public class Monitor 
			{
				public const string Scope = Measurement.Scope + "Monitor." ;
				public const string Unit = Scope + "Unit" ;
				public const string Adc = Scope + "Adc" ; 
				/// <summary>
				/// The key is "Measurement.Monitor.Measurement", not "...MeasurementType".
				/// </summary>
				public const string MeasurementType = Scope + "Measurement";
				public const string RangingMode = Scope + "RangingMode";
				public const string RangeBoundary = Scope + "RangeBoundary";
				public const string RangeRating = Scope + "RangeRating";
				public const string RangeRatingCoeff = Scope + "RangeRatingCoeff";
			}

			public class Adc 
			{
				public const string Scope = Measurement.Scope + "Adc." ;
				public const string UnitType = Scope + "UnitType" ;

				public class HighResolution 
				{
					public const string Scope = Adc.Scope + "HighResolution." ;
					public const string AutoZero = Scope + "AutoZero" ; 
					public const string Mode = Scope + "Mode" ;
					public const string Coeff = Scope + "Coeff" ;
				}

				public class HighSpeed 
				{
					public const string Scope = Adc.Scope + "HighSpeed." ;
					public const string Mode = Scope + "Mode" ;
					public const string Coeff = Scope + "Coeff" ;
				}

				public class Cmu 
				{
					public const string Scope = Adc.Scope + "Cmu." ;
					public const string Mode = Scope + "Mode" ;
					public const string Coeff = Scope + "Coeff" ;
				}
	
				/// <summary>
				/// Mixed-case "Smu" and "Cmu", unlike the C-V sweep Channel.UnitTypes.
				/// </summary>
				public class UnitTypes
				{
					public const string Smu = "Smu" ;
					public const string Cmu = "Cmu" ;
				}
			}
			
			/// <summary>
			/// Source and Monitor each have Coeff, Offset and State, separated by scope, for
			/// example "Measurement.WaitTime.Source.Coeff". This Monitor is distinct from
			/// Measurement.Monitor.
			/// </summary>
			public class WaitTime 
			{
				public const string Scope = Measurement.Scope + "WaitTime." ;

				public class Source 
				{
					public const string Scope = WaitTime.Scope + "Source." ;
					public const string Coeff = Scope + "Coeff" ;
					public const string Offset = Scope + "Offset" ;
					public const string State = Scope + "State" ;
				}

				public class Monitor 
				{
					public const string Scope = WaitTime.Scope + "Monitor." ;
					public const string Coeff = Scope + "Coeff" ;
					public const string Offset = Scope + "Offset" ;
					public const string State = Scope + "State" ;
				}
			}

		

			public class Spgu 
			{
				public const string Scope = Measurement.Scope + "Spgu." ;
				
				public class Load 
				{
					public const string Scope = Spgu.Scope + "Load." ;
					public const string Value = Scope + "Value" ;
				}

				public class RunControl 
				{
					public const string Scope = Spgu.Scope + "RunControl." ;
					public const string Type = Scope + "Type" ;
					public const string Count = Scope + "Count" ;
					public const string Duration = Scope + "Duration" ;
				}
		
				public class PulseMode 
				{
					/// <summary>
					/// The scope text is "Pulse.", so Period is "Measurement.Spgu.Pulse.Period".
					/// </summary>
					public const string Scope		= Spgu.Scope + "Pulse." ;
					public const string Period = Scope + "Period" ;
	
					public class PulseUnit 
					{
						public const string Scope = PulseMode.Scope + "PulseUnit." ;
						public const string PulseType = Scope + "PulseType" ;

						public class PrimaryPulseSource 
						{
							/// <summary>
							/// A full key is
							/// "Measurement.Spgu.Pulse.PulseUnit.PrimaryPulseSource.Base".
							/// SecondaryPulseSource has the same suffixes under its own scope.
							/// </summary>
							public const string Scope = PulseUnit.Scope + "PrimaryPulseSource." ;
							public const string Base = Scope + "Base" ;
							public const string Peak = Scope + "Peak" ;
							public const string Delay = Scope + "Delay" ;
							public const string Width = Scope + "Width" ;
							public const string Leading = Scope + "Leading" ;
							public const string Trailing = Scope + "Trailing" ;
						}

						public class SecondaryPulseSource 
						{
							public const string Scope = PulseUnit.Scope + "SecondaryPulseSource." ;
							public const string Base = Scope + "Base" ;
							public const string Peak = Scope + "Peak" ;
							public const string Delay = Scope + "Delay" ;
							public const string Width = Scope + "Width" ;
							public const string Leading = Scope + "Leading" ;
							public const string Trailing = Scope + "Trailing" ;
						}

						public class PulseSwitch 
						{
							/// <summary>
							/// The scope text is "OpenDrainSwitch.", not the class name.
							/// </summary>
							public const string Scope = PulseUnit.Scope + "OpenDrainSwitch." ;
							public const string Mode = Scope + "Mode" ;
							public const string Delay = Scope + "Delay" ;
							public const string Width = Scope + "Width" ;
							public const string Normal = Scope + "Normal" ;
						}
					}
				}

				public class AlwgMode
				{
					/// <summary>
					/// The scope text is "Alwg.", so Source is "Measurement.Spgu.Alwg.Source".
					/// </summary>
					public const string Scope = Spgu.Scope + "Alwg." ;
					public const string Source = Scope + "Source" ;
					public const string SourceScript = Scope + "SourceScript" ;
				}

				public class OutputImpedance
				{
					public const string Scope = Spgu.Scope + "OutputImpedance." ;
					public const string Impedance = Scope + "Impedance" ;
				}
			}
	
			public class Ag16440ASelector 
			{
				/// <summary>
				/// Its relay keys are "Measurement.Ag16440ASelector.SemiconductorRelay.Channel1"
				/// and "...Channel3".
				/// </summary>
				public const string Scope = Measurement.Scope + "Ag16440ASelector." ;
	
				public class SemiconductorRelay 
				{
					public const string Scope = Ag16440ASelector.Scope + "SemiconductorRelay." ;
					public const string Channel1 = Scope + "Channel1" ;
					public const string Channel3 = Scope + "Channel3" ;
				}
			}
		}//end of measurement

		/// <summary>
		/// User and Analysis share the Name, Unit and Definition suffixes and differ only by scope,
		/// for example "Function.User.Name" versus "Function.Analysis.Name".
		/// </summary>
		public class Function 
		{
			public const string Scope = "Function.";

			public class User 
			{
				public const string Scope = Function.Scope + "User.";
				public const string Name = Scope + "Name" ;
				public const string Unit = Scope + "Unit" ;
				public const string Definition = Scope + "Definition" ;
			}

			public class Analysis 
			{
				public const string Scope = Function.Scope + "Analysis.";
				public const string Name = Scope + "Name" ;
				public const string Unit = Scope + "Unit" ;
				public const string Definition = Scope + "Definition" ;
			}
		}

		public class AutoAnalysis
		{ 
			/// <summary>
			/// Same text as the literal that CvSweepTestSetup passes to the auto-analysis Pack and
			/// Unpack.
			/// </summary>
			public const string Prefix = "AutoAnalysis" ;		 
		}
	}//end of class
}
