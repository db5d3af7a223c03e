using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using IPostOutputScript = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IPostOutputScript;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <p>A script implementation of the <see cref="IPrimaryIvSweepScript"/> interface. It supports both expression and plain script evaluation.</p>
    /// <p>The factory methods return <see cref="PrimaryIvSweepScript"/> instances if an automatic deserialization is necessary.</p>
    /// </summary>
    [System.Xml.Serialization.XmlRoot("SmuPrimaryISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class PrimaryIvSweepScript : PrimaryIvSweepSetup, IPrimaryIvSweepScript, IPostOutputScript
    {
        /// <summary>
        /// Each script field pairs with a descriptor property. Null means the descriptor holds the
        /// value. Otherwise the field holds expression text that Evaluate resolves into the
        /// descriptor and that Pack writes in place of the descriptor's name.
        /// </summary>
        private string stopConditionScript;

        private string postOutputScript;
        private string biasRetentionScript;

        /// <summary>
        /// Builds an instance.
        /// </summary>
        public PrimaryIvSweepScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), new SmuPrimaryISweepScript(), new SmuPrimaryVSweepScript())
        {
            // A new instance has no pending scripts, so the base descriptors are what Pack writes
            // until a script is set or unpacked.
            this.stopConditionScript = null;
            this.postOutputScript = null;
            this.biasRetentionScript = null;
   }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="x">A <see cref="PrimaryIvSweepScript"/> instance from which the new instance is copied.</param>
        protected PrimaryIvSweepScript(PrimaryIvSweepScript/*!*/ x)
            : base(x)
        {
            // Script texts are strings, so sharing them with the source does not tie the two
            // copies together.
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

            // The active sweep is evaluated first, so an exception there leaves the three
            // descriptor scripts unresolved. Each later step is skipped when its script is null.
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
            // Only the active sweep is packed. Both sides are interface-typed, so this compares
            // references. If Sweep is neither setup, no sweep parameters are written.
            if (base.Sweep == (IChannelUnitSweepSetup)this.ISweep)
            {
                this.ISweep.Pack(package);
            }
            else if (base.Sweep == (IChannelUnitSweepSetup)this.VSweep)
            {
                this.VSweep.Pack(package);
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
            // Unpacks into whichever sweep is active now, so Sweep has to be chosen before Unpack.
            // The other sweep keeps its settings.
            if (base.Sweep == (IChannelUnitSweepSetup)this.ISweep)
            {
                this.ISweep.Unpack(package);
            }
            else if (base.Sweep == (IChannelUnitSweepSetup)this.VSweep)
            {
                this.VSweep.Unpack(package);
            }

            // A missing parameter leaves the stop condition and its script as they are.
            Agilent.B1500.Transport.Parameter param = package.Parameters["Measurement.Aborting.Condition"];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);

                // A value naming a known stop condition becomes the descriptor, and the setter
                // clears any script. Anything else is kept verbatim as a script and resolved only
                // in Evaluate, so an unknown name does not fail here.
                Agilent.B1500.DataModels.IDescriptor descriptor = SweepCondition.FindStopCondition(value);
                if (descriptor != null)
                {
                    this.StopCondition = descriptor;
                }
                else
                {
                    // The descriptor keeps its previous value, and Pack writes this text instead.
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

                // Bias retention is matched against the Switch set, not a list exposed by this
                // setup.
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
        /// Clones the script PrimaryIvSweepScript.
        /// </summary>
        /// <returns>Resulting script PrimaryIvSweepScript.</returns>
        public override object Clone()
        {
            return new PrimaryIvSweepScript(this);
        }
        #endregion


        #region IPrimaryIvSweepScript Members
        /// <summary>
        /// The access to the current sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        ISmuPrimaryISweepScript IPrimaryIvSweepScript.ISweep
        {
            get
            {
                return this.ISweep;
            }
        }

        /// <summary>
        /// The access to the current sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new SmuPrimaryISweepScript ISweep
        {
            get
            {
                // The cast throws InvalidCastException if the base sweep is not a
                // SmuPrimaryISweepScript. The default constructor passes one to the base.
                return (SmuPrimaryISweepScript)base.ISweep;
            }
        }

        /// <summary>
        /// The access to the current sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override SmuPrimaryISweepSetup/*!*/ ISweepIO
        {
            // Hidden from XML and inert: reads give null and writes are dropped. Serialization
            // goes through ScriptableISweepIO, which is typed as the script setup.
            get
            {
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// The access to the current sweep settings.
        /// </summary>
        public new virtual SmuPrimaryISweepScript/*!*/ ScriptableISweepIO
        {
            get
            {
                return (SmuPrimaryISweepScript)base.ISweepIO;
            }

            set
            {
                base.ISweepIO = value;
            }
        }

        /// <summary>
        /// The access to the voltage sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        ISmuPrimaryVSweepScript IPrimaryIvSweepScript.VSweep
        {
            get
            {
                return this.VSweep;
            }
        }

        /// <summary>
        /// The access to the voltage sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new SmuPrimaryVSweepScript VSweep
        {
            get
            {
                return (SmuPrimaryVSweepScript)base.VSweep;
            }
        }

        /// <summary>
        /// The access to the voltage sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override SmuPrimaryVSweepSetup/*!*/ VSweepIO
        {
            // Same as ISweepIO: inert and hidden, with ScriptableVSweepIO carrying the voltage
            // sweep in XML.
            get
            {
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// The access to the voltage sweep settings.
        /// </summary>
        public new virtual SmuPrimaryVSweepScript/*!*/ ScriptableVSweepIO
        {
            get
            {
                return (SmuPrimaryVSweepScript)base.VSweepIO;
            }

            set
            {
                base.VSweepIO = value;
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
                // Choosing a descriptor discards a pending script, so Pack and Evaluate no longer
                // override it.
                base.StopCondition = value;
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
                // Assigns base.StopCondition rather than this.StopCondition so the override does
                // not clear the script. The expression stays in place and is evaluated again on
                // the next call. The result must name one of StopConditions.
                base.StopCondition = DescriptorResolver.Resolve(context.EvaluateAsString(this.stopConditionScript), base.StopConditions);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                // An unmatched name is reported with the list of allowed stop conditions. A
                // non-string result propagates unchanged.
                throw new SmuSweepStopConditionOutOfOptionsException(e.Value, this.StopConditions);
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
                // Like the other scripts, this is assigned through base to keep the script. The
                // allowed values are Switch.Set.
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
