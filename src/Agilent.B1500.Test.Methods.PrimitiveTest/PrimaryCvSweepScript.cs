using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using IPostOutputScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IPostOutputScript;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <p>A script implementation of the <see cref="IPrimaryCvSweepScript"/> interface. It supports both expression and plain script evaluation.</p>
    /// <p>The factory methods return <see cref="PrimaryCvSweepScript"/> instances if an automatic deserialization is necessary.</p>
    /// </summary>
    /// <stereotype>Model.Primitives</stereotype>
    /// <supplier>Program</supplier>
    [System.Xml.Serialization.XmlRoot("PrimaryCvSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class PrimaryCvSweepScript : PrimaryCvSweepSetup, IPrimaryCvSweepScript, IPostOutputScript
    {
        /// <summary>
        /// Null means the StopCondition descriptor is in effect. Non-null text is resolved against
        /// StopConditions by Evaluate and is packed in place of the descriptor.
        /// </summary>
        private string stopConditionScript;

        /// <summary>
        /// The same null-means-descriptor rule as stopConditionScript, for PostOutput and
        /// BiasRetention respectively.
        /// </summary>
        private string postOutputScript;
        private string biasRetentionScript;

        /// <summary>
        /// Builds an instance.
        /// </summary>
        public PrimaryCvSweepScript()
            : base(new NullSetupContext(), CmuDescriptor.CreateVirtual(), new CmuPrimarySweepScript(), SmuDescriptor.CreateVirtual(), new SmuPrimaryCvSweepScript())
        {
            // All three start as null, so each setting starts in descriptor mode.
            this.stopConditionScript = null;
            this.postOutputScript = null;
            this.biasRetentionScript = null;
       }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="x">A <see cref="PrimaryCvSweepScript"/> instance from which the new instance is copied.</param>
        protected PrimaryCvSweepScript(PrimaryCvSweepScript/*!*/ x)
            : base(x)
        {
            // Strings are immutable, so sharing the references gives the copy independent script
            // state.
            this.stopConditionScript = x.stopConditionScript;

            this.postOutputScript = x.postOutputScript;
            this.biasRetentionScript = x.biasRetentionScript;
        }

        #region IScript Members

        /// <summary>
        /// Evaluates script symbols into values.
        /// </summary>
        /// <param name="context">Context in which symbols are evaluated.</param>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            // The sweep is evaluated first, then the three settings in order. An exception from
            // any step skips the rest and leaves earlier results already applied.
            EvaluateSweep(context);

            EvaluateStopConditionScript(context);
            EvaluatePostOutputScript(context);
            EvaluateBiasRetentionScript(context);
        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// <p>Packs the object state into a package.</p>
        /// <p>For each property there is a single parameter, so the index is always 0.</p>
        /// </summary>
        /// <param name="package">Package to which the object state is packed.</param>
        public void Pack(Agilent.B1500.Transport.IParameterPack package)
        {
            // Only the active sweep, found by reference identity, is packed. The three settings
            // after it are written as script text when a script is set, otherwise as the
            // descriptor's ToString(), which Unpack maps back with FindInSet.
            if (base.Sweep == (IChannelUnitSweepSetup)this.CmuSweep)
            {
                this.CmuSweep.Pack(package);
            }
            else if (base.Sweep == (IChannelUnitSweepSetup)this.SmuSweep)
            {
                this.SmuSweep.Pack(package);
            }

            package.AddParameter("Measurement.Aborting.Condition", 0, this.stopConditionScript == null ? this.StopCondition.ToString() : this.stopConditionScript);
            package.AddParameter("Measurement.PostOutput.Value", 0, this.postOutputScript == null ? this.PostOutput.ToString() : this.postOutputScript);
            package.AddParameter("Measurement.PostOutput.Retention", 0, this.biasRetentionScript == null ? this.BiasRetention.ToString() : this.biasRetentionScript);
        }

        /// <summary>
        /// <p>Unpacks the object state from a package.</p>
        /// <p>For each property there is a single parameter, so the index is always 0.</p>
        /// </summary>
        /// <param name="package">Package from which the object state is unpacked.</param>
        public void Unpack(Agilent.B1500.Transport.IParameterPack package)
        {
            // Which sweep is unpacked depends on the Sweep already active, matched by reference.
            // If it is neither the CMU nor the SMU sweep, no sweep parameters are read.
            if (base.Sweep == (IChannelUnitSweepSetup)this.CmuSweep)
            {
                this.CmuSweep.Unpack(package);
            }
            else if (base.Sweep == (IChannelUnitSweepSetup)this.SmuSweep)
            {
                this.SmuSweep.Unpack(package);
            }

            Agilent.B1500.Transport.Parameter param = package.Parameters["Measurement.Aborting.Condition"];
            // A missing parameter leaves both the descriptor and the script unchanged.
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);

                Agilent.B1500.DataModels.IDescriptor descriptor = PrimaryCvSweepSetup.StopCriterion.FindInSet(value);
                if (descriptor != null)
                {
                    // The overriding setter also clears stopConditionScript, so a packed value
                    // that names a known descriptor always ends script mode.
                    this.StopCondition = descriptor;
                }
                else
                {
                    // Unknown text is kept as a script, and the current StopCondition stays as it
                    // was until Evaluate resolves the text.
                    this.stopConditionScript = value;
                }
            }

            param = package.Parameters["Measurement.PostOutput.Value"];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);

                Agilent.B1500.DataModels.IDescriptor descriptor = PostSweepOutput.FindInSet(value);
                if (descriptor != null)
                {
                    this.PostOutput = descriptor;
                }
                else
                {
                    this.postOutputScript = value;
                }
            }

            param = package.Parameters["Measurement.PostOutput.Retention"];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);

                Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Switch descriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Switch.FindInSet(value);
                if (descriptor != null)
                {
                    this.BiasRetention = descriptor;
                }
                else
                {
                    this.BiasRetentionScript = value;
                }
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones the script PrimaryCvSweepScript.
        /// </summary>
        /// <returns>Resulting script PrimaryCvSweepScript.</returns>
        public override object Clone()
        {
            return new PrimaryCvSweepScript(this);
        }
        #endregion


        #region IPrimaryCvSweepScript Members

        /// <summary>
        /// The access to sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        IChannelUnitPrimaryCvSweepScript IPrimaryCvSweepScript.Sweep
        {
            get
            {
                // Throws InvalidCastException if the active sweep is not an
                // IChannelUnitPrimaryCvSweepScript.
                return (IChannelUnitPrimaryCvSweepScript)base.Sweep;
            }
        }

        /// <summary>
        /// The access to the CMU sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new CmuPrimarySweepScript CmuSweep
        {
            get
            {
                return (CmuPrimarySweepScript)base.CmuSweep;
            }
        }

        /// <summary>
        /// The access to the CMU sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override CmuPrimarySweepSetup/*!*/ SweepIO
        {
            get
            {
                // Hidden from XML serialization, since the scripted sweep is serialized through
                // ScriptableSweepIO. Reads return null and writes are dropped.
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// The access to the CMU sweep settings.
        /// </summary>
        public new virtual CmuPrimarySweepScript/*!*/ ScriptableSweepIO
        {
            get
            {
                // base.SweepIO calls the base implementation and bypasses the null-returning
                // override above. The cast throws if the stored setup is not a
                // CmuPrimarySweepScript.
                return (CmuPrimarySweepScript)base.SweepIO;
            }

            set
            {
                base.SweepIO = value;
            }
        }

        /// <summary>
        /// The access to the SMU sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new SmuPrimaryCvSweepScript/*!*/ SmuSweep
        {
            get
            {
                return (SmuPrimaryCvSweepScript)base.SmuSweep;
            }
        }

        /// <summary>
        /// The access to the SMU sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override SmuPrimaryCvSweepSetup/*!*/ SmuSweepIO
        {
            get
            {
                // As with SweepIO, ScriptableSmuSweepIO carries the SMU sweep for serialization.
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// The access to the SMU sweep settings.
        /// </summary>
        public new virtual SmuPrimaryCvSweepScript/*!*/ ScriptableSmuSweepIO
        {
            get
            {
                // Calls the base getter, bypassing the null override, and throws on a non-script
                // setup.
                return (SmuPrimaryCvSweepScript)base.SmuSweepIO;
            }

            set
            {
                base.SmuSweepIO = value;
            }
        }
        /// <summary>
        /// The access to the stop condition.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override Agilent.B1500.DataModels.IDescriptor StopCondition
        {
            get
            {
                return base.StopCondition;
            }

            set
            {
                base.StopCondition = value;
                // A fixed descriptor replaces any script, so Pack writes the descriptor and
                // Evaluate no longer overrides it.
                this.StopConditionScript = null;
            }
        }

        /// <summary>
        /// The access to the stop condition scripting expression.
        /// </summary>
        public string StopConditionScript
        {
            get
            {
                return this.stopConditionScript;
            }
            set
            {
                this.stopConditionScript = value;
            }
        }

        #endregion

        #region IPostOutputSetup Members

        /// <summary>
        /// The access to the output after sweep.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override Agilent.B1500.DataModels.IDescriptor PostOutput
        {
            get
            {
                return base.PostOutput;
            }

            set
            {
                base.PostOutput = value;

                this.PostOutputScript = null;
            }
        }

        /// <summary>
        /// The access to the output after sweep scripting expression.
        /// </summary>
        public string PostOutputScript
        {
            get
            {
                return this.postOutputScript;
            }
            set
            {
                this.postOutputScript = value;
            }
        }

        /// <summary>
        /// The access to the bias retention switch.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override Agilent.B1500.DataModels.IDescriptor BiasRetention
        {
            get
            {
                return base.BiasRetention;
            }

            set
            {
                base.BiasRetention = value;

                this.BiasRetentionScript = null;
            }
        }

        /// <summary>
        /// The access to the bias retention switch scripting expression.
        /// </summary>
        public string BiasRetentionScript
        {
            get
            {
                return this.biasRetentionScript;
            }
            set
            {
                this.biasRetentionScript = value;
            }
        }
        #endregion

        #region Private Methods

        private void EvaluateSweep(IScriptContext context)
        {
            // A sweep that does not implement IScript is skipped without error.
            IScript script = base.Sweep as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }

        private void EvaluateStopConditionScript(IScriptContext context)
        {
            if (this.stopConditionScript == null)
            {
                return;
            }

            try
            {
                // Writes base.StopCondition, not the overriding property, so the script text
                // survives and is evaluated again on every Evaluate call. Going through the
                // override would null the script.
                base.StopCondition = DescriptorResolver.Resolve(context.EvaluateAsString(this.stopConditionScript), base.StopConditions);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                // Rethrown as is, so it is never wrapped by the out-of-options handler below.
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                // Turns an unmatched result into a setting-specific error carrying the evaluated
                // value and the allowed options.
                throw new CmuSweepStopConditionOutOfOptionsException(e.Value, this.StopConditions);
            }
        }

        private void EvaluatePostOutputScript(IScriptContext context)
        {
            if (this.postOutputScript == null)
            {
                return;
            }

            try
            {
                // As with the stop condition, the base setter keeps postOutputScript alive.
                base.PostOutput = DescriptorResolver.Resolve(context.EvaluateAsString(this.postOutputScript), base.PostOutputs);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new PostOutputOutOfOptionsException(e.Value, this.PostOutputs);
            }
        }

        private void EvaluateBiasRetentionScript(IScriptContext context)
        {
            if (this.biasRetentionScript == null)
            {
                return;
            }

            try
            {
                // The base setter keeps the script. The option list is the fixed Switch.Set, not a
                // per-instance list.
                base.BiasRetention = DescriptorResolver.Resolve(context.EvaluateAsString(this.biasRetentionScript), Switch.Set);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new BiasRetentionOutOfOptionsException(e.Value, Switch.Set);
            }
        }
        #endregion
    }
}
