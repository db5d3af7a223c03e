/*
 * Lets each sweep-wide setting of a multi-channel primary IV sweep (locus, scale, step count, stop
 * condition, post output, bias retention) hold either a fixed descriptor or a script string to be
 * resolved later. Assigning a fixed value through an overridden property clears the matching
 * script field, while the script properties only store text. Evaluate resolves the locus and scale
 * scripts, then each channel's script in the sequence, then the remaining scripts, and writes
 * results into the base properties. Pack writes script text where present and fixed values
 * otherwise. Unpack reads them back, treating recognised option names as fixed values and anything
 * else as script.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot(ElementName = "PrimaryMultiChannelIvSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class PrimaryMultiChannelIvSweepScript : PrimaryMultiChannelIvSweepSetup,
                                                    IPrimaryMultiChannelIvSweepScript
    {
        #region IPrimaryMultiChannelIvSweepScript members

        /// <summary>
        /// Casts through object to the script sequence type; this holds because the default
        /// constructor and CreateSequence both supply an SmuIvSweepRangeScriptSequence.
        /// </summary>
        [XmlIgnore]
        ISmuIvSweepRangeScriptSequence IPrimaryMultiChannelIvSweepScript.Sequence
        {
            get { return (ISmuIvSweepRangeScriptSequence)(object)Sequence; }
        }

        #endregion

        /// <summary>
        /// Starts with a null setup context and an empty script sequence; all six script fields are
        /// null, so every setting begins as a plain base value.
        /// </summary>
        public PrimaryMultiChannelIvSweepScript()
            : base(new NullSetupContext(), new SmuIvSweepRangeScriptSequence())
        {
            locusScript = null;
            scaleScript = null;
            stepScript = null;
            stopConditionScript = null;
            postOutputScript = null;
            biasRetentionScript = null;
        }

        /// <summary>
        /// Copies the script strings by reference; strings are immutable, so the clone and the
        /// source stay independent for these fields.
        /// </summary>
        protected PrimaryMultiChannelIvSweepScript(PrimaryMultiChannelIvSweepScript x)
            : base(x)
        {
            locusScript = x.locusScript;
            scaleScript = x.scaleScript;
            stepScript = x.stepScript;
            stopConditionScript = x.stopConditionScript;
            postOutputScript = x.postOutputScript;
            biasRetentionScript = x.biasRetentionScript;
        }

        /// <summary>
        /// Hides the base sequence property from XML by returning null and discarding writes, so
        /// the sequence is serialized only through ScriptSetupSequenceIO.
        /// </summary>
        [XmlIgnore]
        public override SmuIvSweepRangeSetup[] SetupSequenceIO
        {
            set { }
            get { return null; }
        }

        /// <summary>
        /// Reads and writes the same base storage, but declares SmuIvSweepRangeScript as the item
        /// type so the serializer can write and read the script-capable channel entries.
        /// </summary>
        [XmlArrayItem(typeof(SmuIvSweepRangeScript))]
        public virtual SmuIvSweepRangeSetup[] ScriptSetupSequenceIO
        {
            set { base.SetupSequenceIO = value; }
            get { return base.SetupSequenceIO; }
        }

        [XmlIgnore]
        public override DataModels.IDescriptor Locus
        {
            // Assigning a fixed locus drops any locus script, so a later Evaluate leaves it alone
            // and Pack writes Locus.ToString() instead of script text.
            set
            {
                base.Locus = value;
                locusScript = null;
            }
            get { return base.Locus; }
        }

        /// <summary>
        /// Storing a script does not change base.Locus; a non-null script wins in Pack and is
        /// resolved into base.Locus by Evaluate.
        /// </summary>
        public string LocusScript
        {
            set { locusScript = value; }
            get { return locusScript; }
        }

        [XmlIgnore]
        public override DataModels.IDescriptor Scale
        {
            set
            {
                base.Scale = value;
                scaleScript = null;
            }
            get { return base.Scale; }
        }

        public string ScaleScript
        {
            set { scaleScript = value; }
            get { return scaleScript; }
        }

        [XmlIgnore]
        public override DataModels.IQualifiedDouble Step
        {
            // With a scale script present, the step is routed through SetStepForLinearSweepMode
            // instead of base.Step; in both cases any step script is dropped.
            set
            {
                if (scaleScript != null)
                {
                    SetStepForLinearSweepMode(value);
                }
                else
                {
                    base.Step = value;
                }

                stepScript = null;
            }
            get
            {                
                // Without a scale script the getter returns NaN with an invalid qualifier when the
                // step cannot be calculated (see IsStepNotCalculate), otherwise base.Step; with a
                // scale script it defers to GetStepForLinearSweepMode. Example: a log sweep whose
                // channel 0 has a start script and no scale script yields NaN.
                return scaleScript == null ?
                    (IsStepNotCalculate() ? new DataModels.IntegralQualifiedDouble(double.NaN, new DataModels.InvalidValidityQualifier()) : base.Step) :
                    GetStepForLinearSweepMode();
            }
        }

        public string StepScript
        {
            set { stepScript = value; }
            get { return stepScript; }
        }

        [XmlIgnore]
        public override DataModels.IDescriptor StopCondition
        {
            set
            {
                base.StopCondition = value;
                stopConditionScript = null;
            }
            get { return base.StopCondition; }
        }

        public string StopConditionScript
        {
            set { stopConditionScript = value; }
            get { return stopConditionScript; }
        }

        [XmlIgnore]
        public override DataModels.IDescriptor PostOutput
        {
            set
            {
                base.PostOutput = value;
                postOutputScript = null;
            }
            get { return base.PostOutput; }
        }

        public string PostOutputScript
        {
            set { postOutputScript = value; }
            get { return postOutputScript; }
        }

        [XmlIgnore]
        public override DataModels.IDescriptor BiasRetention
        {
            set
            {
                base.BiasRetention = value;
                biasRetentionScript = null;
            }
            get { return base.BiasRetention; }
        }

        public string BiasRetentionScript
        {
            set { biasRetentionScript = value; }
            get { return biasRetentionScript; }
        }

        /// <summary>
        /// Uses the copy constructor so the script strings are carried into the clone.
        /// </summary>
        public override object Clone()
        {
            return new PrimaryMultiChannelIvSweepScript(this);
        }

        /// <summary>
        /// Order matters to the result: locus and scale are resolved before the channels, and step,
        /// stop condition, post output and bias retention after them. Sequence entries that are not
        /// IScript are skipped without error.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            EvaluateLocusScript(context);

            EvaluateScaleScript(context);

            // Each channel is evaluated in sequence order with the same context.
            for (int i = 0; i < Sequence.Count; ++i)
            {
                var script = Sequence[i] as IScript;
                if (script != null)
                {
                    script.Evaluate(context);
                }
            }

            EvaluateStepScript(context);

            EvaluateStopConditionScript(context);

            EvaluatePostOutputScript(context);

            EvaluateBiasRetentionScript(context);
        }

        /// <summary>
        /// Channels are packed first, each with its sequence position as index; the sweep-wide
        /// parameters that follow all use index 0.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            // The loop index is the sequence position, so a skipped non-packable entry still
            // leaves the later channels at their own positions.
            for (int i = 0; i < Sequence.Count; ++i)
            {
                var script = Sequence[i] as IPackableItem;
                if (script != null)
                {
                    script.Pack(package, i);
                }
            }

            package.AddParameter("Measurement.Primary.Locus", 0, LocusScript == null ? Locus.ToString() : LocusScript);
            package.AddParameter("Measurement.Primary.Scale", 0, ScaleScript == null ? Scale.ToString() : ScaleScript);

            // The count goes in as script text when a step script exists, otherwise as the numeric
            // Step.Value, which may be NaN in the log-sweep case described on the Step getter.
            if (StepScript != null)
            {
                package.AddParameter("Measurement.Primary.Count", 0, StepScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Count", 0, Step.Value);
            }

            package.AddParameter("Measurement.Aborting.Condition", 0, stopConditionScript == null ? StopCondition.ToString() : stopConditionScript);

            package.AddParameter("Measurement.PostOutput.Value", 0, postOutputScript == null ? PostOutput.ToString() : postOutputScript);
            package.AddParameter("Measurement.PostOutput.Retention", 0, biasRetentionScript == null ? BiasRetention.ToString() : biasRetentionScript);
        }

        /// <summary>
        /// Reverses Pack: channel data first, then each sweep-wide setting if its parameter is
        /// present; absent parameters leave the current value unchanged.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            // Pairs the i-th "Measurement.Primary.Start" occurrence with the i-th sequence entry;
            // surplus on either side is ignored. Example: three start parameters and two channels
            // restore only channels 0 and 1.
            var indexList = package.Parameters.IndicesOf("Measurement.Primary.Start");
            for (int i = 0, indexLimit = Math.Min(indexList.Length, Sequence.Count); i < indexLimit; i++)
            {
                var item = Sequence[i] as IPackableItem;
                if (item != null)
                {
                    var parameter = package.Parameters[indexList[i]];
                    item.Unpack(package, parameter.Index);
                }
            }

            var locusParameter = package.Parameters["Measurement.Primary.Locus"];
            if (locusParameter != null)
            {
                string locus = null;

                locusParameter.GetValue(ref locus);

                // A recognised locus name becomes a fixed value through the setter, which also
                // clears any locus script; any other text is kept as a locus script.
                var loci = Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.FindInLoci(locus);
                if (loci != null)
                {
                    Locus = loci;
                }
                else
                {
                    LocusScript = locus;
                }
            }


            var scaleParameter = package.Parameters["Measurement.Primary.Scale"];
            if (scaleParameter != null)
            {
                string scale = null;

                scaleParameter.GetValue(ref scale);

                // Same rule as the locus: a known scale name is assigned as a fixed value,
                // anything else becomes the scale script.
                var scales = SweepScale.FindInSet(scale);
                if (scales != null)
                {
                    Scale = scales;
                }
                else
                {
                    ScaleScript = scale;
                }
            }

            var stepParameter = package.Parameters["Measurement.Primary.Count"];
            if (stepParameter != null)
            {
                // The count is first read as a string; a non-null string is taken as a step
                // script.
                string count = null;
                stepParameter.GetValue(ref count);
                if (count != null)
                {
                    StepScript = count;
                }
                else
                {
                    // Otherwise the value is read as a double, seeded with the current step, and
                    // assigned through the Step setter, which clears the step script and follows
                    // the scale-script routing.
                    double point = Step.Value;
                    stepParameter.GetValue(ref point);
                    Step = new DataModels.FullScaleQualifiedDouble(point);
                }
            }

            var stopConditionParameter = package.Parameters["Measurement.Aborting.Condition"];
            if (stopConditionParameter != null)
            {
                string condition = null;

                stopConditionParameter.GetValue(ref condition);

                // An unmatched stop condition is written straight to the field, with the same
                // effect as the StopConditionScript setter.
                var conditions = SweepCondition.FindStopCondition(condition);
                if (conditions != null)
                {
                    StopCondition = conditions;
                }
                else
                {
                    stopConditionScript = condition;
                }
            }

            var postOutputParameter = package.Parameters["Measurement.PostOutput.Value"];
            if (postOutputParameter != null)
            {
                string output = null;

                postOutputParameter.GetValue(ref output);

                var outputs = Instrumentation.Models.AgB1500A.Intrinsics.PostSweepOutput.FindInSet(output);
                if (outputs != null)
                {
                    PostOutput = outputs;
                }
                else
                {
                    postOutputScript = output;
                }
            }

            var biasRetentionParameter = package.Parameters["Measurement.PostOutput.Retention"];
            if (biasRetentionParameter != null)
            {
                string retention = null;

                biasRetentionParameter.GetValue(ref retention);

                var retentions = Instrumentation.Models.AgB1500A.Intrinsics.Switch.FindInSet(retention);
                if (retentions != null)
                {
                    BiasRetention = retentions;
                }
                else
                {
                    BiasRetentionScript = retention;
                }
            }
        }

        /// <summary>
        /// Keeps every sequence built from setups a script sequence, which the explicit Sequence
        /// property and the channel scripting rely on.
        /// </summary>
        protected override SmuIvSweepRangeSetupSequence CreateSequence(SmuIvSweepRangeSetup[] setups)
        {
            return new SmuIvSweepRangeScriptSequence(setups);
        }

        /// <summary>
        /// Does nothing without a locus script. The evaluated string must name one of the known
        /// loci, otherwise a CmuSweepLocusOutOfOptionsException listing the loci is thrown; writing
        /// base.Locus keeps the script for later evaluations.
        /// </summary>
        private void EvaluateLocusScript(IScriptContext context)
        {
            if (locusScript == null)
            {
                return;
            }

            try
            {
                var value = context.EvaluateAsString(locusScript);
                var locus = Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.FindInLoci(value);
                if (locus == null)
                {
                    throw new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuSweepLocusOutOfOptionsException(value, Instrumentation.Models.AgB1500A.Intrinsics.SweepMode.Loci);
                }

                base.Locus = locus;
            }
            catch (NonStringScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing without a scale script; the evaluated text is looked up among Scales, and
        /// an unknown value raises SmuSweepScaleOutOfOptionsException with the allowed scales.
        /// Writing base.Scale keeps the script in place.
        /// </summary>
        private void EvaluateScaleScript(IScriptContext context)
        {
            if (scaleScript == null)
            {
                return;
            }

            string value = string.Empty;

            try
            {
                value = context.EvaluateAsString(scaleScript);
            }
            catch (NonStringScriptException)
            {
                throw;
            }

            var desc = DataModels.DescriptorFinder.Find(value, Scales);
            if (desc == null)
            {
                throw new Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuSweepScaleOutOfOptionsException(value, Scales);
            }

            base.Scale = desc;
        }

        /// <summary>
        /// Assigns the numeric result to base.Step, bypassing the Step setter so the step script
        /// survives and the scale-script routing is not applied.
        /// </summary>
        private void EvaluateStepScript(IScriptContext context)
        {
            if (stepScript == null)
            {
                return;
            }

            try
            {
                base.Step = context.EvaluateAsNumeric(stepScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves the evaluated text against StopConditions; an unresolved value is reported as
        /// SmuSweepStopConditionOutOfOptionsException carrying that value and the allowed options.
        /// </summary>
        private void EvaluateStopConditionScript(IScriptContext context)
        {
            if (stopConditionScript == null)
            {
                return;
            }

            try
            {
                base.StopCondition = DescriptorResolver.Resolve(context.EvaluateAsString(stopConditionScript), StopConditions);
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new Instrumentation.Models.Spa.Primitives.ServiceInterface.
                    SmuSweepStopConditionOutOfOptionsException(e.Value, StopConditions);
            }
        }

        /// <summary>
        /// Same pattern as the stop condition, resolved against PostOutputs and reported as
        /// PostOutputOutOfOptionsException.
        /// </summary>
        private void EvaluatePostOutputScript(IScriptContext context)
        {
            if (postOutputScript == null)
            {
                return;
            }

            try
            {
                base.PostOutput = DescriptorResolver.Resolve(context.EvaluateAsString(postOutputScript), PostOutputs);
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new Instrumentation.Models.Spa.Primitives.ServiceInterface.
                    PostOutputOutOfOptionsException(e.Value, PostOutputs);
            }
        }

        /// <summary>
        /// Same pattern again, resolved against the switch set and reported as
        /// BiasRetentionOutOfOptionsException.
        /// </summary>
        private void EvaluateBiasRetentionScript(IScriptContext context)
        {
            if (biasRetentionScript == null)
            {
                return;
            }

            try
            {
                base.BiasRetention = DescriptorResolver.Resolve(context.EvaluateAsString(biasRetentionScript), Instrumentation.Models.AgB1500A.Intrinsics.Switch.Set);
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new Instrumentation.Models.Spa.Primitives.ServiceInterface.
                    BiasRetentionOutOfOptionsException(e.Value, Instrumentation.Models.AgB1500A.Intrinsics.Switch.Set);
            }
        }

        /// <summary>
        /// True only in log sweep mode when some channel has a scripted start or stop and there is
        /// no scale script, i.e. when the step cannot be computed from fixed values.
        /// </summary>
        private bool IsStepNotCalculate()
        {
            return (IsLogSweepMode() && HasScriptableStartOrStopValue() && scaleScript == null);
        }

        /// <summary>
        /// Returns at the first channel whose active sweep has a start or stop script; false when
        /// no channel has one, including an empty sequence.
        /// </summary>
        private bool HasScriptableStartOrStopValue()
        {
            for (int ch = 0; ch < Sequence.Count; ch++)
            {
                if (GetEffectiveStartScript(Sequence[ch] as SmuIvSweepRangeScript) != null
                    || GetEffectiveStopScript(Sequence[ch] as SmuIvSweepRangeScript) != null)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetEffectiveStartScript(SmuIvSweepRangeScript script)
        {
            // Chooses the current-sweep script when the channel's active Sweep equals its ISweep,
            // and the voltage-sweep script otherwise.
            return ((IChannelModeSupport)script.Sweep).Equals(script.ISweep)
                       ? script.ISweep.StartScript
                       : script.VSweep.StartScript;
        }

        private string GetEffectiveStopScript(SmuIvSweepRangeScript script)
        {
            return ((IChannelModeSupport)script.Sweep).Equals(script.ISweep)
                       ? script.ISweep.StopScript
                       : script.VSweep.StopScript;
        }

        // script properties
        private string locusScript;
        /// <summary>
        /// Like locusScript, each of these stays null while its setting uses the fixed base value;
        /// a non-null string takes precedence in Pack and is resolved by Evaluate.
        /// </summary>
        private string scaleScript;
        private string stepScript;
        private string stopConditionScript;
        private string postOutputScript;
        private string biasRetentionScript;
    }
}
