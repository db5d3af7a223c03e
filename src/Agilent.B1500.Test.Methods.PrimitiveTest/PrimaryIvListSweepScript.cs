using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <p>A script implementation of <see cref="IPrimaryIvListSweepScript"/> interface. It supports both expression and plain script evaluation.</p>
    /// <p>The factory methods return PrimaryIvListSweepScript instances if an automatic deserialization is necessary.</p>
    /// </summary>
    /// <stereotype>Model.Primitives</stereotype>
    /// <supplier>Program</supplier>
    [System.Xml.Serialization.XmlRoot("PrimaryIvListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class PrimaryIvListSweepScript : PrimaryIvListSweepSetup, IPrimaryIvListSweepScript, IPostOutputScript
    {
        /// <summary>
        /// A non-null script overrides the matching descriptor for Pack and Evaluate. Null means
        /// the descriptor value itself is used.
        /// </summary>
        private string stopConditionScript;
        private string biasRetentionScript;

        /// <summary>
        /// Builds an instance.
        /// </summary>
        public PrimaryIvListSweepScript()
            : base(new NullSetupContext(), new SmuIvListSweepScriptSequence())
        {
            this.stopConditionScript = null;
            this.biasRetentionScript = null;
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="x">A <see cref="PrimaryIvListSweepScript"/> instance from which the new instance is copied.</param>
        protected PrimaryIvListSweepScript(PrimaryIvListSweepScript/*!*/ x)
            : base(x)
        {
            this.stopConditionScript = x.stopConditionScript;
            this.biasRetentionScript = x.biasRetentionScript;
        }

        #region IPrimaryIvListSweepScript Members

        /// <summary>
        /// The access to list sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        ISmuIvListSweepScriptSequence IPrimaryIvListSweepScript.Sequence
        {
            get
            {
                return this.Sequence;
            }
        }

        /// <summary>
        /// The access to list sweep settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new SmuIvListSweepScriptSequence/*!*/ Sequence
        {
            get
            {
                return (SmuIvListSweepScriptSequence)base.Sequence;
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
                // Assigning a concrete descriptor discards the script, so the descriptor is what
                // gets packed.
                this.stopConditionScript = null;
            }
        }

        /// <summary>
        /// The access to the stop condition scripting expression.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string StopConditionScript
        {
            get
            {
                return this.stopConditionScript;
            }
            // Setting the script leaves base.StopCondition unchanged until Evaluate resolves it.
            set
            {
                this.stopConditionScript = value;
            }
        }
        #endregion

        #region IPrimaryIvListSweepAbortingCondition Members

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
            // Assignments are ignored; the post-sweep output is never changed through this class.
            set
            {
            }
        }

        /// <summary>
        /// The access to the output after sweep scripting expression.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PostOutputScript
        {
            // There is no post-output script, so this always returns null and ignores assignments.
            get
            {
                return null;
            }
            set
            {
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
                this.biasRetentionScript = null;
            }
        }

        /// <summary>
        /// The access to the bias retention switch scripting expression.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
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

        #region IScript Members

        /// <summary>
        /// Evaluates script symbols into values.
        /// </summary>
        /// <param name="context">Context in which symbols are evaluated.</param>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            for (int i = 0; i < base.Sequence.Count; i++)
            {
                // Sequence items that are not scripts have nothing to evaluate and are skipped.
                IScript script = base.Sequence[i] as IScript;

                if (script != null)
                {
                    script.Evaluate(context);
                }
            }

            // The stop condition and bias retention are resolved after the sweep items, each only
            // when its script is set.
            EvaluateStopConditionScript(context);
            EvaluateBiasRetentionScript(context);
        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// <p>Packs the object state into a package.</p>
        /// <p>The sweep list is packed into multiple parameters.</p>
        /// <p>For each property there is a single parameter, so the index is always 0.</p>
        /// </summary>
        /// <param name="package">Package to which the object state is packed.</param>
        public void Pack(Agilent.B1500.Transport.IParameterPack package)
        {
            for (int i = 0; i < base.Sequence.Count; i++)
            {
                IPackableItem item = this.Sequence[i];

                if (item != null)
                {
                    // Each item packs at its own position i, so the packed order matches the
                    // sequence order.
                    item.Pack(package, i);
                }
            }
            package.AddParameter("Measurement.Aborting.Condition", 0, this.stopConditionScript == null ? this.StopCondition.ToString() : this.stopConditionScript);
            package.AddParameter("Measurement.PostOutput.Retention", 0, this.biasRetentionScript == null ? this.BiasRetention.ToString() : this.biasRetentionScript);
        }

        /// <summary>
        /// <p>Unpacks the object state from a package.</p>
        /// <p>The sweep list is packed into multiple parameters.</p>
        /// <p>For each property there is a single parameter, so the index is always 0.</p>
        /// </summary>
        /// <param name="package">Package from which the object state is unpacked.</param>
        public void Unpack(Agilent.B1500.Transport.IParameterPack package)
        {
            Throw.ForNull(package);

            int[] indices = package.Parameters.IndicesOf("Measurement.Primary.Sources");
            int index;
            int count;
            // Pairs the i-th "Measurement.Primary.Sources" parameter with the i-th item, and
            // surplus on either side is ignored. Example: 3 parameters and 2 items unpack 2 items.
            // The item reads at the parameter's own Index, not at i.
            for (index = 0, count = Math.Min(indices.Length, base.Sequence.Count); index < count; index++)
            {
                IPackableItem item = this.Sequence[index];

                if (item != null)
                {
                    Agilent.B1500.Transport.Parameter param = package.Parameters[indices[index]];
                    item.Unpack(package, param.Index);
                }
            }

            Agilent.B1500.Transport.Parameter cond = package.Parameters["Measurement.Aborting.Condition"];
            if (cond != null)
            {
                string value = null;
                cond.GetValue(ref value);

                // Text naming a known stop criterion becomes the descriptor and clears the script.
                // Any other text is kept as a script, while the previous descriptor stays until
                // Evaluate.
                Agilent.B1500.DataModels.IDescriptor descriptor = PrimaryIvListSweepSetup.StopCriterion.FindInSet(value);
                if (descriptor != null)
                {
                    this.StopCondition = descriptor;
                }
                else
                {
                    this.stopConditionScript = value;
                }
            }
            cond = package.Parameters["Measurement.PostOutput.Retention"];
            if (cond != null)
            {
                string value = null;
                cond.GetValue(ref value);

                // Same rule as for the stop condition: a known switch value is applied directly,
                // and anything else is kept as script text.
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
        /// Clones the script IV list sweep.
        /// </summary>
        /// <returns>Resulting IV list sweep script.</returns>
        public override object Clone()
        {
            return new PrimaryIvListSweepScript(this);
        }

        #endregion

        #region Private Methods

        private void EvaluateStopConditionScript(IScriptContext context)
        {
            if (this.stopConditionScript == null)
            {
                return;
            }

            try
            {
                // Writes base.StopCondition directly because the override would clear the script,
                // which would lose it for Pack and for later evaluations. The evaluated string
                // must name one of StopConditions.
                base.StopCondition = DescriptorResolver.Resolve(context.EvaluateAsString(this.stopConditionScript), base.StopConditions);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                // A script that does not evaluate to a string propagates unchanged.
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                // An unresolvable value is reported together with the allowed stop conditions.
                throw new Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuSweepStopConditionOutOfOptionsException(e.Value, this.StopConditions);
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
                // Bypasses the overriding setter for the same reason as the stop condition. Only
                // values in Switch.Set are accepted.
                base.BiasRetention = DescriptorResolver.Resolve(context.EvaluateAsString(this.biasRetentionScript), Switch.Set);
            }
            catch (Agilent.B1500.Test.Methods.ServiceInterface.NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                throw new Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.BiasRetentionOutOfOptionsException(e.Value, Switch.Set);
            }
        }
        #endregion
    }
}
