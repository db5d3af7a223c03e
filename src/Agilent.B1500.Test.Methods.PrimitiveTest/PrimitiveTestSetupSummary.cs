using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	// テストパターンのサマリーを表示するクラスです。
	public class PrimitiveTestSetupSummary
	{

		protected struct SummaryFormat
		{
			public const string Separator = ": ";
			public const string Delimiter = "; ";
			public const string IntervalOpen = "[ ";
			public const string IntervalDelimiter = ", ";
			public const string IntervalClose = "] ";
			public const string StepPrefix = " / ";
		}
	}	//class

	public class IvSweepTestSetupSummary : PrimitiveTestSetupSummary
	{
		/// <summary>
		/// Returns one line per part: [VAR1], then [VAR1'] if the synchronous sweep is enabled,
		/// then [VAR2] if the secondary sweep is enabled, then one [CONSTANTS] line per listed
		/// bias. A null function throws ArgumentNullException.
		/// </summary>
		public static IList<string> Summarize(IvSweepSetupFunctionBase function)
		{
			if (function == null)
			{
				throw new System.ArgumentNullException();
			}

			IList<string> summaries = new List<string>();

			// The line order is fixed: primary, secondary, then biases.
			Summarize(summaries, function.Sweep.Primary);
			Summarize(summaries, function.Sweep.Secondary);
			Summarize(summaries, function.Bias.Sequence);

			return summaries;
		}

		// プライマリ掃引
		private static void Summarize(IList<string> summaries, Instrumentation.Models.AgB1500A.Primitives.PrimaryIvSweepSetup primary)
		{
			Instrumentation.Models.AgB1500A.Primitives.PrimaryIvSweepSetup.SetupSwitch es;
			DataModels.PhysicalUnit effecitveUu;
			DataModels.PhysicalUnit effecitveXu;

			es = primary.Effective;

			// With the Normal switch, Start, Stop and Step get the voltage unit and Compliance
			// gets the current unit. Any other switch value swaps the two.
			effecitveUu = es == Instrumentation.Models.AgB1500A.Primitives.PrimaryIvSweepSetup.SetupSwitch.Normal ?
				DataModels.PhysicalUnit.Voltage : DataModels.PhysicalUnit.Current;

			effecitveXu = es == Instrumentation.Models.AgB1500A.Primitives.PrimaryIvSweepSetup.SetupSwitch.Normal ?
				DataModels.PhysicalUnit.Current : DataModels.PhysicalUnit.Voltage;

			Instrumentation.Models.AgB1500A.Primitives.SmuPrimarySweepSetup pri = primary.Sweep;
			string[] pris =
			{
				string.Format("Unit={0}",
					((Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor)(pri.SmuDscr)).Name),
				string.Format("Name={0}",
					(pri.DatumName)),
				string.Format("Direction={0}",
					(pri.Locus.Name)),
				string.Format("Linear/Log={0}",
					(pri.Scale.Name)),
				string.Format("Start={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(pri.Start), (effecitveUu)),
				string.Format("Stop={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(pri.Stop), (effecitveUu)),
				string.Format("Step={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(pri.StepWidth), (effecitveUu)),
				string.Format("No. of Steps={0}",
					(pri.StepCount.Value)),
				string.Format("Compliance={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(pri.Compliance), (effecitveXu)),
				string.Format("Pwr Comp={0}",
					(pri.PowerCompliance))
			};
			summaries.Add("[VAR1] " + string.Join(", ", pris));

			Instrumentation.Models.AgB1500A.Primitives.SmuSynchronousSweepSetup sync = pri.Synchronous;
			// The synchronous line uses the primary sweep's units for Offset and Compliance.
			if (sync.Enabled)
			{
				string[] synchs =
				{
					string.Format("Unit={0}",
						((Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor)(sync.SmuDscr)).Name),
					string.Format("Name={0}",
						(sync.DatumName)),
					string.Format("Offset={0}{1}",
						DataModels.UnitPrefixConverter.ConvertToString(sync.Offset), (effecitveUu)),
					string.Format("Ratio={0}",
						(sync.Ratio)),
					string.Format("Compliance={0}{1}",
						DataModels.UnitPrefixConverter.ConvertToString(sync.Compliance), (effecitveXu)),
					string.Format("Pwr Comp={0}",
						(sync.PowerCompliance.Value))
				};
				summaries.Add("[VAR1'] " + string.Join(", ", synchs));
			}
		}

		// セカンダリ掃引
		private static void Summarize(IList<string> summaries, Instrumentation.Models.AgB1500A.Primitives.SecondaryIvSweepSetup secondary)
		{
			// A disabled secondary sweep adds no line.
			if (!secondary.Sweep.Enabled)
			{
				return;
			}

			Instrumentation.Models.AgB1500A.Primitives.SecondaryIvSweepSetup.SetupSwitch es;
			DataModels.PhysicalUnit effecitveUu;
			DataModels.PhysicalUnit effecitveXu;

			es = secondary.Effective;

			effecitveUu = es == Instrumentation.Models.AgB1500A.Primitives.SecondaryIvSweepSetup.SetupSwitch.Normal ?
				DataModels.PhysicalUnit.Voltage : DataModels.PhysicalUnit.Current;

			effecitveXu = es == Instrumentation.Models.AgB1500A.Primitives.SecondaryIvSweepSetup.SetupSwitch.Normal ?
				DataModels.PhysicalUnit.Current : DataModels.PhysicalUnit.Voltage;

			Instrumentation.Models.AgB1500A.Primitives.SmuSecondarySweepSetup sec = secondary.Sweep;
			string[] secs =
			{
				string.Format("Unit={0}",
					((Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor)(sec.SmuDscr)).Name),
				string.Format("Name={0}",
					(sec.DatumName)),
				string.Format("Start={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(sec.Start), (effecitveUu)),
				string.Format("Stop={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(sec.Stop), (effecitveUu)),
				string.Format("Step={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(sec.StepWidth), (effecitveUu)),
				string.Format("No. of Steps={0}",
					(sec.StepCount.Value)),
				string.Format("Compliance={0}{1}",
					DataModels.UnitPrefixConverter.ConvertToString(sec.Compliance), (effecitveXu)),
				string.Format("Pwr Comp={0}",
					(sec.PowerCompliance))
			};
			summaries.Add("[VAR2] " + string.Join(", ", secs));
		}

		// バイアス
		private static void Summarize(IList<string> summaries, Instrumentation.Models.AgB1500A.Primitives.BiasSetupSequence biases)
		{
			for (int i = 0; i < biases.Count; ++i)
			{
				// Only SmuIvBiasScript entries that are not Dependent are listed. Other bias types
				// are skipped without a line.
				SmuIvBiasScript bias = biases[i] as SmuIvBiasScript;
				if (bias != null && !bias.Dependent)
				{
					Instrumentation.Models.AgB1500A.Primitives.SmuIvBiasSetup.SetupSwitch es;
					DataModels.PhysicalUnit effecitveUu;
					DataModels.PhysicalUnit effecitveXu;

					es = bias.Effective;

					effecitveUu = es == Instrumentation.Models.AgB1500A.Primitives.SmuIvBiasSetup.SetupSwitch.Normal ?
						DataModels.PhysicalUnit.Voltage : DataModels.PhysicalUnit.Current;

					effecitveXu = es == Instrumentation.Models.AgB1500A.Primitives.SmuIvBiasSetup.SetupSwitch.Normal ?
						DataModels.PhysicalUnit.Current : DataModels.PhysicalUnit.Voltage;

					Instrumentation.Models.AgB1500A.Primitives.SmuBiasSetup b = bias.Bias;
					string[] biasdetail =
					{
						string.Format("Unit={0}",
							((Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor)(b.SmuDscr)).Name),
						string.Format("Name={0}",
							(b.DatumName)),
						string.Format("Source Mode={0}",
							(b.SourceMode.Name)),
						string.Format("Source={0}{1}",
							(DataModels.UnitPrefixConverter.ConvertToString(b.Source)), (effecitveUu)),
						string.Format("Compliance={0}{1}",
							DataModels.UnitPrefixConverter.ConvertToString(b.Compliance), (effecitveXu))
					};
					summaries.Add("[CONSTANTS] " + string.Join(", ", biasdetail));
				}
			}
		}
	}	//class
}
