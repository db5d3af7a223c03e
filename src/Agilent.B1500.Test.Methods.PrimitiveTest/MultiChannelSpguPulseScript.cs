/*
 * Script form of the SPGU pulse setup, where the period is either a concrete value or script text
 * and the sequence holds one SpguPulseScript per channel. Evaluate resolves the period script
 * first and then each pulse script. Pack writes the period and every channel under positional
 * indices. Unpack restores them and keeps a period the setup rejects as text.
 */
using System;

using System.Linq;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using IMp = Agilent.B1500.Test.Methods.ServiceInterface;
using Ispi = Agilent.B1500.Instrumentation.Models.Spa;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class MultiChannelSpguPulseScript
        : MultiChannelSpguPulseSetup,
        IMultiChannelSpguPulseScript
    {
        public MultiChannelSpguPulseScript( )
            : this(new NullSetupContext( ))
        {
        }

        public MultiChannelSpguPulseScript(ISetupContext context)
            : base(context, new SpguPulseScriptSequence( ))
        {
            periodScript   = null;
        }

        protected MultiChannelSpguPulseScript(MultiChannelSpguPulseScript x)
            : base(x)
        {
            periodScript   = x.periodScript;
        }

        #region ISpguRunControlSetup Members

        ISpguPulseScriptSequence IMultiChannelSpguPulseScript.Sequence
        {
            get
            {
                return (ISpguPulseScriptSequence)Sequence;
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Setting a concrete period discards any period script, so Pack writes the numeric value.
        /// </summary>
        public override IQualifiedDouble Period
        {
            get
            {
                return base.Period;
            }
            set
            {
                base.Period    = value;
                periodScript   = null;
            }
        }

        /// <summary>
        /// Setting this leaves Period unchanged; the text takes effect only when Evaluate runs.
        /// </summary>
        public string PeriodScript
        {
            get
            {
                return periodScript;
            }
            set
            {
                periodScript = value;
            }
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            return new MultiChannelSpguPulseScript(this);
        }

        #endregion

        #region Public methods
        #region IScript Members

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            EvaluatePeriodScript(context);

            for (int i = 0; i < Sequence.Count; ++i)
            {
                SpguPulseScript script = Sequence[i] as SpguPulseScript;

                if (script != null)
                {
                    script.Evaluate(context);
                }
            }
        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// An empty sequence writes nothing at all, not even the period. Otherwise the period goes
        /// to index 0 of Measurement.Spgu.Pulse.Period, as script text when one is set or else as
        /// the numeric Period value.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            if (Sequence.Count == 0)
            {
                return;
            }

            if (periodScript != null)
            {
                package.AddParameter("Measurement.Spgu.Pulse.Period", 0, PeriodScript);
            }
            else
            {
                package.AddParameter("Measurement.Spgu.Pulse.Period", 0, Period.Value);
            }

            for (int i = 0; i < Sequence.Count; ++i)
            {
                SpguPulseScript script = Sequence[i] as SpguPulseScript;

                if (script != null)
                {
                    script.Pack(package, i);
                }
            }
        }

        /// <summary>
        /// A period that reads as a string becomes the period script. Otherwise it is read as a
        /// number, starting from the current Period, and applied through SetPeriod. If that throws
        /// SetupException, the number is kept as script text and is evaluated again in Evaluate.
        /// Channels then follow the same pattern as the load setup: one per PulseType parameter,
        /// with virtual descriptors added for missing positions.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            Parameter para = package.Parameters["Measurement.Spgu.Pulse.Period"];
            if (para != null)
            {
                string pvalue = null;

                para.GetValue(ref pvalue);

                if (pvalue != null)
                {
                    periodScript = pvalue;
                }
                else
                {
                    double period = Period.Value;
                    para.GetValue(ref period);

                    try
                    {
                        SetPeriod(new FullScaleQualifiedDouble(period));
                    }
                    catch (Ispi.Primitives.ServiceInterface.SetupException)
                    {
                        periodScript = period.ToString( );
                    }
                }
            }

            int[ ] pulseTypes = package.Parameters.IndicesOf("Measurement.Spgu.Pulse.PulseUnit.PulseType");

            for (int index = 0; index < pulseTypes.Length; ++index)
            {
                if (index >= Sequence.Count)
                {
                    Sequence.Add(SpguDescriptor.CreateVirtual(index));
                }

                SpguPulseScript script = Sequence[index] as SpguPulseScript;

                if (script == null)
                {
                    throw new InvalidOperationException( );
                }

                Parameter pulseType = package.Parameters[pulseTypes[index]];
                script.Unpack(package, pulseType.Index);
            }

        }

        #endregion
        #region Private methods
        /// <summary>
        /// Without a script, the current period is left untouched. A script that is not numeric
        /// lets NonNumericScriptException reach the caller.
        /// </summary>
        private void EvaluatePeriodScript(IScriptContext context)
        {
            if (periodScript == null)
            {
                return;
            }

            try
            {
                SetPeriod(context.EvaluateAsNumeric(periodScript));
            }
            catch (IMp.NonNumericScriptException)
            {
                throw;
            }
        }
        #endregion
        #endregion

        #region Private fields

        /// <summary>
        /// Period as script text; null means the base Period is the value in force.
        /// </summary>
        private string             periodScript;

        #endregion

    }
}
