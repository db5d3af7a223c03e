using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <l>ja</l><c>MultiChannelIvPulseScript</c>
    /// <l>en</l><c>MultiChannelIvPulseScript</c>
    /// クラスは、SMUパルス発生のためのマルチ・チャネルIV同時パルス設定情報を表します。
    /// <l>ja</l>
    /// <para>マルチ・パルシング設定では、Measurement.Pulse.AveragingCountが現在サポートされていないことに注意する必要があります。
    /// <para>例：
    /// <code>
    /// MultiChannelIvPulseScript setup = new MultiChannelIvPulseScript();
    /// 
    /// setup.Period = "1.0E-3"; 
    /// setup.MeasurementDelayTime = "0.45E-3";
    /// setup.PulseAveragingCount = "28";
    ///
    /// // SMU7
    /// SmuIvPulseChannelScript smu7pulse = new SmuIvPulseChannelScript();
    /// smu7pulse.ChannelNumber = "ChDef1.Ch-1";
    /// smu7pulse.Mode = "VoltagePulsed";
    /// smu7pulse.MeasurementQuantity = "Current";
    /// smu7pulse.Range = "[CHDef0.CurrentRanging]";
    /// smu7pulse.BiasValue = "0";
    /// smu7pulse.PulseBase("0");
    /// MetricPrefiedValue smu7pulsewidth = new MetricPrefiedValue(50, "E-6");
    /// smu7pulse.PulseWidth = "smu7pulsewidth.Mantissa";
    /// smu7pulse.MeasurementTiming = SmuPulsedMeasurementTiming.PeakOnly;
    ///
    /// // SMU8
    /// SmuIvPulseChannelScript smu8pulse = new SmuIvPulseChannelScript();
    /// smu8pulse.ChannelNumber = "ChDef1.Ch-2";
    /// smu8pulse.Mode = "Disable";
    /// smu8pulse.BiasValue = "[Ch7.Bias]";
    ///
    /// // Setup the sequence
    /// setup.Sequence.Add(smu7pulse);
    /// setup.Sequence.Add(smu8pulse);
    /// </code>
    /// </para>
    /// <para>スクリプティング：
    /// <code>import Agilent.B1500.Test.Methods.PrimitiveTest
    /// 
    /// setup = MultiChannelIvPulseScript()
    /// 
    /// setup.Period = "1.0E-3"
    /// setup.MeasurementDelayTime = "0.45E-3"
    /// setup.PulseAveragingCount = "28"
    ///
    /// // SMU7
    /// smu7pulse = SmuIvPulseChannelScript()
    /// smu7pulse.ChannelNumber = "ChDef1.Ch-1"
    /// smu7pulse.Mode = "VoltagePulsed"
    /// smu7pulse.MeasurementQuantity = "Current"
    /// smu7pulse.Range = "[CHDef0.CurrentRanging]"
    /// smu7pulse.BiasValue = "0"
    /// smu7pulse.PulseBase("0")
    /// smu7pulsewidth = MetricPrefiedValue(50, "E-6")
    /// smu7pulse.PulseWidth = smu7pulsewidth.Mantissa
    /// smu7pulse.MeasurementTiming = SmuPulsedMeasurementTiming.PeakOnly
    ///
    /// // SMU8
    /// smu8pulse = SmuIvPulseChannelScript()
    /// smu8pulse.ChannelNumber = "ChDef1.Ch-2"
    /// smu8pulse.Mode = "Disable"
    /// smu8pulse.BiasValue = "[Ch7.Bias]"
    ///
    /// // Setup the sequence
    /// setup.Sequence.Add(smu7pulse)
    /// setup.Sequence.Add(smu8pulse)
    /// </code>
    /// </para>
    /// </l>
    /// </summary>
    public class MultiChannelIvPulseScript : MultiChannelIvPulseSetup, IMultiChannelIvPulseScript, IMultiChannelIvPulseSetup, IScript, IPackable
    {
        /// <summary>
        /// A non-null script string takes precedence over the matching numeric property in Pack and
        /// is evaluated into it by Evaluate. Null means the numeric value stands.
        /// </summary>
        private string periodScript;
        private string measurementDelayTimeScript;
        private string pulseAveragingCountScript;

        /// <summary>
        /// <l>ja</l>
        /// <c>MultiChannelIvPulseScript</c> クラスのインスタンスを目的に.
        /// </l>
        /// <l>en</l>
        /// Initializes a new <c>MultiChannelIvPulseScript</c> instance.
        /// </l>
        /// </summary>
        public MultiChannelIvPulseScript() : 
            base(new NullSetupContext(), new SmuIvPulseChannelScriptSequence())
        {
            // The base is given a SmuIvPulseChannelScriptSequence, which the cast in
            // IMultiChannelIvPulseScript.Sequence and the SmuIvPulseChannelScript casts during
            // evaluation rely on.
            periodScript = null;
            measurementDelayTimeScript = null;
            pulseAveragingCountScript = null;
        }
        /// <summary>
        /// Initializes the clone.
        /// </summary>
        protected MultiChannelIvPulseScript(MultiChannelIvPulseScript x) :
            base(x)
        {
            // Script strings are copied together with the base state, so a clone evaluates and
            // packs the same expressions.
            periodScript = x.periodScript;
            measurementDelayTimeScript = x.measurementDelayTimeScript;
            pulseAveragingCountScript = x.pulseAveragingCountScript;
        }

        /// <summary>
        /// Gets or sets nothing.
        /// This property is intended for XML serialization only.
        /// </summary>
        [XmlIgnore]
        public override SmuIvPulseChannelSetup[] SetupSequenceIO
        {
            get
            { 
                // Hiding the base sequence from XML makes serialization go through
                // ScriptSetupSequecenIO, whose items are typed as SmuIvPulseChannelScript.
                return null;
            }
            set
            {
                // Do nothing
            }
        }
        /// <summary>
        /// <l>ja</l>
        /// スクリプト、シミュレーションおよび検証に必要な目的で、
        /// <see cref="MultiChannelIvPulseScript.SetupSequence">SetupSequence</see>
        /// プロパティの値を取得または設定します。
        /// </l>
        /// <l>en</l>
        /// Gets or sets the value of the <see cref="MultiChannelIvPulseScript.SetupSequence">SetupSequence</see> property,
        /// which is intended for scripting, simulation and validation.
        /// </l>
        /// </summary>
        [XmlArrayItem(typeof(SmuIvPulseChannelScript))]
        public virtual SmuIvPulseChannelSetup[] ScriptSetupSequecenIO
        { 
            get
            {
                // This passes through to the base sequence, so XML reads and writes the same
                // channels that Sequence holds.
                return base.SetupSequenceIO;
            }
            set
            {
                base.SetupSequenceIO = value;
            }
        }

        /// <summary>
        /// Gets the sequence as a script sequence.
        /// This property is intended for internal use only.
        /// </summary>
        [XmlIgnore]
        ISmuIvPulseChannelScriptSequence IMultiChannelIvPulseScript.Sequence
        {
            get
            {
                // The cast holds because both the constructor and CreateSequence build a
                // SmuIvPulseChannelScriptSequence.
                return (ISmuIvPulseChannelScriptSequence)Sequence;
            }
        }
        
        /// <summary>
        /// Gets or sets the value of the <see cref="MultiChannelIvPulseSetup.Period"/> property.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble Period
        {
            get
            {
                return base.Period;
            }
            set
            {
                // Setting a number discards any script, so the explicit value is what gets packed
                // and is not overwritten by a later Evaluate.
                base.Period = value;
                periodScript = null;
            }
        }
        /// <summary>
        /// <l>ja</l>
        /// スクリプトの目的で、パルス発生間の時間を含む検収や計測に期間を設定または取得します。
        /// </l>
        /// <l>en</l>
        /// Sets or gets the period, which is the time in including acceptance and measurement between pulse occurrences, for actual use in scipt.
        /// </l>
        /// </summary>
        public string PeriodScript
        {
            get
            {
                return periodScript;
            }
            set
            {
                try
                {
                    // The string is kept as a script only when ParseAsAutoPeriod rejects it with
                    // an ArgumentException. When it parses, periodScript is left as it was. Other
                    // exception types reach the caller.
                    ParseAsAutoPeriod(value);
                }
                catch (ArgumentException)
                {
                    periodScript = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of the <see cref="MultiChannelIvPulseSetup.MeasurementDelayTime"/> property.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble MeasurementDelayTime
        {
            get
            {
                return base.MeasurementDelayTime;
            }
            set
            {
                // Setting a number discards any script, so the explicit value is what gets packed
                // and is not overwritten by a later Evaluate.
                base.MeasurementDelayTime = value;
                measurementDelayTimeScript = null;
            }
        }
        /// <summary>
        /// <l>ja</l>
        /// スクリプトの目的の測定遅延時間を設定または取得します。
        /// </l>
        /// <l>en</l>
        /// Sets or gets the measurement delay time, for actual use in script.
        /// </l>
        /// </summary>
        public string MeasurementDelayTimeScript
        {
            get
            {
                return measurementDelayTimeScript;
            }
            set
            {
                try
                {
                    // The string is kept as a script only when ParseAsAutoMeasurementDelayTime
                    // rejects it with an ArgumentException. When it parses, the stored script is
                    // left as it was.
                    ParseAsAutoMeasurementDelayTime(value);
                }
                catch (ArgumentException)
                {
                    measurementDelayTimeScript = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of the <see cref="MultiChannelIvPulseSetup.PulseAveragingCount"/> property.
        /// </summary>
        [XmlIgnore]
        public override IQualifiedDouble PulseAveragingCount
        {
            get
            {
                return base.PulseAveragingCount;
            }
            set
            {
                // Setting a number discards any script, so the explicit value is what gets packed
                // and is not overwritten by a later Evaluate.
                base.PulseAveragingCount = value;
                pulseAveragingCountScript = null;
            }
        }
        /// <summary>
        /// <l>ja</l>
        /// スクリプトの目的の測定平均化カウントを設定または取得します。
        /// </l>
        /// <l>en</l>
        /// Sets or gets the measurement averaging count, for actual use in script.
        /// </l>
        /// </summary>
        public string PulseAveragingCountScript
        {
            get
            {
                return pulseAveragingCountScript;
            }
            set
            {
                // Unlike the other two script setters, this one stores any string, including null,
                // without trying to parse it first.
                pulseAveragingCountScript = value;
            }
        }

        /// <summary>
        /// Makes a deep copy.
        /// </summary>
        public override object Clone()
        {
            return new MultiChannelIvPulseScript(this);
        }
        
        /// <summary>
        /// Evaluates scripts in this setup.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            
            // An empty sequence evaluates nothing, including the period and count scripts. A
            // single channel takes its own path.
            if (Sequence.Count == 0)
            {
                return;
            }
            if (Sequence.Count == 1)
            {
                EvaluateForSingleChannel(context);
                return;
            }
            EvaluateForMultiChannel(context);
        }
        /// <summary>
        /// Stores the members to the specified parameter pack.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            // Channels are packed at their position in the sequence, and items that are not
            // IPackableItem are skipped.
            for (int i = 0; i < Sequence.Count; ++i)
            {
                IPackableItem item = Sequence[i] as IPackableItem;
                if (item != null)
                {
                    item.Pack(package, i);
                }
            }

            // Each pulse parameter is packed at index 0, as the script text when one is set and as
            // the numeric value otherwise.
            if (PeriodScript != null)
            {
                package.AddParameter("Measurement.Pulse.Period", 0, this.PeriodScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.Period", 0, this.Period.Value);
            }

            if (MeasurementDelayTimeScript != null)
            {
                package.AddParameter("Measurement.Pulse.MeasurementDelay", 0, this.MeasurementDelayTimeScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.MeasurementDelay", 0, this.MeasurementDelayTime.Value);
            }

            if (PulseAveragingCountScript != null)
            {
                package.AddParameter("Measurement.Pulse.AveragingCount", 0, this.PulseAveragingCountScript);
            }
            else
            {
                package.AddParameter("Measurement.Pulse.AveragingCount", 0, this.PulseAveragingCount.Value);
            }
        }
        /// <summary>
        /// Sets the members from the specified parameter pack.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            
            // Channels are matched to the Measurement.Pulse.Duration entries by position. With 3
            // entries and 2 channels, only the first 2 entries are used; extras on either side are
            // ignored.
            int[] duration = package.Parameters.IndicesOf("Measurement.Pulse.Duration");
            for (int i = 0, count = Math.Min(duration.Length, Sequence.Count); i < count; ++i)
            {
                IPackableItem item = Sequence[i] as IPackableItem;
                if (item != null)
                {
                    Parameter p = package.Parameters[duration[i]];
                    // The channel unpacks at the parameter's own Index, not at i, so gaps in the
                    // packed indices are followed.
                    item.Unpack(package, p.Index);
                }
            }

            Parameter period = package.Parameters["Measurement.Pulse.Period"];
            if (period != null)
            {
                // A string value is read first. If one is present it is taken as a script through
                // PeriodScript. Otherwise the numeric value is read, using the current Period as
                // the default.
                string script = null;
                period.GetValue(ref script);
                if (script != null)
                {
                    PeriodScript = script;
                }
                else
                {
                    double value = Period.Value;
                    period.GetValue(ref value);
                    Period = new FullScaleQualifiedDouble(value);
                }
            }

            Parameter measurementDelayTime = package.Parameters["Measurement.Pulse.MeasurementDelay"];
            if (measurementDelayTime != null)
            {
                string script = null;
                measurementDelayTime.GetValue(ref script);
                if (script != null)
                {
                    // This goes through the property setter, so a string that
                    // ParseAsAutoMeasurementDelayTime accepts is not stored as a script.
                    MeasurementDelayTimeScript = script;
                }
                else
                {
                    double value = MeasurementDelayTime.Value;
                    measurementDelayTime.GetValue(ref value);
                    MeasurementDelayTime = new FullScaleQualifiedDouble(value);
                }
            }

             // A missing parameter leaves both the count and its script unchanged.
             Parameter pulseAveragingCount = package.Parameters["Measurement.Pulse.AveragingCount"];
             if (pulseAveragingCount != null)
            {
                string script = null;
                pulseAveragingCount.GetValue(ref script);
                if (script != null)
                {
                    PulseAveragingCountScript = script;
                }
                else
                {
                    double value = PulseAveragingCount.Value;
                    pulseAveragingCount.GetValue(ref value);
                    PulseAveragingCount = new FullScaleQualifiedDouble(value);
                }
            }
        }
        /// <summary>
        /// Creates a new <c>SmuIvPulseChannelScriptSequence</c> instance.
        /// </summary>
        /// <param name="setups">
        /// An array of <see cref="SmuIvPulseChannelSetup">SmuIvPulseChannelSetup</see>
        /// to be contained by the sequence instance.
        /// </param>
        protected override SmuIvPulseChannelSetupSequence CreateSequence(SmuIvPulseChannelSetup[] setups)
        {
            // Sequences rebuilt by the base class must stay script sequences for the casts used in
            // evaluation.
            return new SmuIvPulseChannelScriptSequence(setups);
        }
        /// <summary>
        /// Evaluates scripts in this setup for single channel.
        /// </summary>
        private void EvaluateForSingleChannel(IScriptContext context)
        {
            EvaluateSequenceForSingleChannel(context);
            // The single-channel path does not evaluate MeasurementDelayTimeScript; only the
            // multi-channel path does.
            EvaluatePeriodScript(context);
            EvaluatePulseAveragingCountScript(context);
        }
        /// <summary>
        /// Evaluates scripts in this setup for multi-channel.
        /// </summary>
        private void EvaluateForMultiChannel(IScriptContext context)
        {
            EvaluateSequenceForMultiChannel(context);
            EvaluatePeriodScript(context);
            EvaluateMeasurementDelayTimeScript(context);
            EvaluatePulseAveragingCountScript(context);
        }
        /// <summary>
        /// Evaluates the sequence for single channel.
        /// </summary>
        private void EvaluateSequenceForSingleChannel(IScriptContext context)
        { 
            // This cast throws InvalidCastException if the only item is not a
            // SmuIvPulseChannelScript.
            SmuIvPulseChannelScript setup = (SmuIvPulseChannelScript)Sequence[0];
            setup.EvaluateForSingle(context);
        }
        /// <summary>
        /// Evaluates the sequence for multi-channel.
        /// </summary>
        private void EvaluateSequenceForMultiChannel(IScriptContext context)
        {
            for (int i = 0; i < Sequence.Count; ++i)
            {
                // Items that are not IScript are skipped and keep their current values.
                IScript setup = Sequence[i] as IScript;
                if (setup != null)
                {
                    setup.Evaluate(context);
                }
            }
        }
        /// <summary>
        /// Evaluates the period script, if available.
        /// </summary>
        private void EvaluatePeriodScript(IScriptContext context)
        {
            if (periodScript == null)
            {
                return;
            }
            try
            {
                // The value is assigned through base.Period because the override would set
                // periodScript to null and drop the script.
                base.Period = context.EvaluateAsNumeric(periodScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        /// <summary>
        /// Evaluates the Measurement Delay Time script, if available.
        /// </summary>
        private void EvaluateMeasurementDelayTimeScript(IScriptContext context)
        {
            if (measurementDelayTimeScript == null)
            {
                return;
            }
            try
            {
                // The value is assigned through base so the override does not set
                // measurementDelayTimeScript to null.
                base.MeasurementDelayTime = context.EvaluateAsNumeric(measurementDelayTimeScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }
        ///  <summary>
        /// Evaluates the PulseAveragingCount script, if available.
        /// </summary>
        private void EvaluatePulseAveragingCountScript(IScriptContext context)
        {
            if (pulseAveragingCountScript == null)
            {
                return;
            }
            try
            {
                // The value is assigned through base so the override does not set
                // pulseAveragingCountScript to null.
                base.PulseAveragingCount = context.EvaluateAsNumeric(pulseAveragingCountScript);
            }
            catch (NonNumericScriptException)
            {
                throw;
            }
        }

    }
}
