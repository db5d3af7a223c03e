namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using System.Collections.Generic;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;



    public class MultiChannelIvSweepTestSetupSummary : PrimitiveTestSetupSummary
    {
        /// <summary>
        /// Returns one [VAR1] line per primary range, then at most one [VAR2] line, then one
        /// [CONSTANTS] line per listed bias, in that order. A null function throws
        /// ArgumentNullException, and an empty sequence adds no lines.
        /// </summary>
        public static IList<String> Summarize (MultiChannelIvSweepSetupFunctionBase function)
        {
            if (function == null)
            {
                throw new System.ArgumentNullException();
            }

            IList<String> summaries = new List<String>();

            Summarize(summaries, function.Sweep.Primary);
            Summarize(summaries, function.Sweep.Secondary);
            Summarize(summaries, function.Bias.Sequence);

            return summaries;
        }


        private static void Summarize (IList<String> summaries, PrimaryMultiChannelIvSweepSetup primary)
        {
            Int32 count = primary.StepCount;

            SmuIvSweepRangeSetupSequence ranges = primary.Sequence;
            for (int i = 0; i < ranges.Count; i++)
            {
                SmuIvSweepRangeSetup range = ranges[i];
                SmuSweepRangeSetup sweep = range.Sweep;

                // The unit follows Effective, and any switch value other than Voltage is reported
                // as current. Compliance takes the opposite unit, since a voltage-forced channel
                // is limited by current and vice versa.
                Agilent.B1500.DataModels.PhysicalUnit unitSweep = (range.Effective == SmuIvSweepRangeSetup.SetupSwitch.Voltage) ?
                    Agilent.B1500.DataModels.PhysicalUnit.Voltage : Agilent.B1500.DataModels.PhysicalUnit.Current;
                Agilent.B1500.DataModels.PhysicalUnit unitOther = (unitSweep == Agilent.B1500.DataModels.PhysicalUnit.Voltage) ?
                    Agilent.B1500.DataModels.PhysicalUnit.Current : Agilent.B1500.DataModels.PhysicalUnit.Voltage;

                String[] desc = new String[] {
                    String.Format("Unit={0}", sweep.SmuDscr.Name),
                    String.Format("Name={0}", sweep.DatumName),
                    String.Format("Start={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Start), unitSweep),
                    String.Format("Stop={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Stop), unitSweep),
                    String.Format("Compliance={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Compliance), unitOther),
                    String.Format("Pwr Comp={0}", sweep.PowerCompliance),
                };

                // Each range adds its own [VAR1] line, so a sweep over several channels yields
                // several such lines.
                summaries.Add("[VAR1] " + String.Join(", ", desc));
            }
        }

        private static void Summarize (IList<String> summaries, SecondaryIvSweepSetup secondary)
        {
            // A disabled secondary sweep contributes no line at all.
            if (secondary.Sweep.Enabled == false)
            {
                return;
            }

            Agilent.B1500.DataModels.PhysicalUnit unitSweep = (secondary.Effective == SecondaryIvSweepSetup.SetupSwitch.Voltage) ?
                Agilent.B1500.DataModels.PhysicalUnit.Voltage : Agilent.B1500.DataModels.PhysicalUnit.Current;
            Agilent.B1500.DataModels.PhysicalUnit unitOther = (unitSweep == Agilent.B1500.DataModels.PhysicalUnit.Voltage) ?
                Agilent.B1500.DataModels.PhysicalUnit.Current : Agilent.B1500.DataModels.PhysicalUnit.Voltage;

            SmuSecondarySweepSetup sweep = secondary.Sweep;
            String[] desc = new String[] {
                String.Format("Unit={0}", sweep.SmuDscr.Name),
                String.Format("Name={0}", sweep.DatumName),
                String.Format("Start={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Start), unitSweep),
                String.Format("Stop={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Stop), unitSweep),
                String.Format("Step={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.StepWidth), unitSweep),
                String.Format("No. of Steps={0}", sweep.StepCount.Value),
                String.Format("Compliance={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(sweep.Compliance), unitOther),
                String.Format("Pwr Comp={0}", sweep.PowerCompliance),
            };

            summaries.Add("[VAR2] " + String.Join(", ", desc));
        }

        private static void Summarize (IList<String> summaries, BiasSetupSequence biases)
        {
            for (int i = 0; i < biases.Count; i++)
            {
                // Only SmuIvBiasScript entries are listed. Other entry types and dependent biases
                // are skipped without a line, so there can be fewer CONSTANTS lines than entries
                // in the sequence.
                SmuIvBiasScript bias = biases[i] as SmuIvBiasScript;
                if (bias == null)
                {
                    continue;
                }

                if (bias.Dependent == true)
                {
                    continue;
                }

                Agilent.B1500.DataModels.PhysicalUnit unitSource = (bias.Effective == SmuIvBiasSetup.SetupSwitch.Voltage) ?
                    Agilent.B1500.DataModels.PhysicalUnit.Voltage : Agilent.B1500.DataModels.PhysicalUnit.Current;
                Agilent.B1500.DataModels.PhysicalUnit unitOther = (unitSource == Agilent.B1500.DataModels.PhysicalUnit.Voltage) ?
                    Agilent.B1500.DataModels.PhysicalUnit.Current : Agilent.B1500.DataModels.PhysicalUnit.Voltage;

                SmuBiasSetup props = bias.Bias;
                String[] desc = new String[] {
                    String.Format("Unit={0}", props.SmuDscr.Name),
                    String.Format("Name={0}", props.DatumName),
                    String.Format("Source Mode={0}", props.SourceMode.Name),
                    String.Format("Source={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(props.Source), unitSource),
                    String.Format("Compliance={0}{1}", Agilent.B1500.DataModels.UnitPrefixConverter.ConvertToString(props.Compliance), unitOther),
                };

                summaries.Add("[CONSTANTS] " + String.Join(", ", desc));
            }
        }
    }
}
