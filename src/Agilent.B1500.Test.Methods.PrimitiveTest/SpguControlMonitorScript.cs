/*
 * Holds the monitor settings of an SPGU control task and adds a script expression for bias
 * retention on top of the descriptor kept by the base setup. The effective retention is the base
 * descriptor unless a script is pending. Assigning the descriptor through this class clears the
 * script, and assigning the script leaves the descriptor as it is. Evaluate resolves a pending
 * script into the base descriptor and keeps the script for later runs. Pack writes the graph flag,
 * the list flag and the retention under fixed parameter names, and Unpack reads them back,
 * deciding for each retention value whether it is a known switch or script text.
 */
using System;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class SpguControlMonitorScript : SpguControlMonitorSetup, ISpguControlMonitorScript
    {
        /// <summary>
        /// Pending script text for bias retention. Null means the base descriptor is the effective
        /// value. It is cleared whenever BiasRetention is assigned through this class's setter.
        /// </summary>
        private string biasRetentionScript;

        /// <summary>
        /// Starts with no script, so the base default descriptor applies. The base is built against
        /// a NullSetupContext rather than a live setup context.
        /// </summary>
        public SpguControlMonitorScript()
            : base( new NullSetupContext() )
        {
            biasRetentionScript = null;
        }

        /// <summary>
        /// Copies the pending script along with the base state, so a clone evaluates the same
        /// expression.
        /// </summary>
        protected SpguControlMonitorScript( SpguControlMonitorScript x )
            : base( x )
        {
            biasRetentionScript = x.biasRetentionScript;
        }

        public override Agilent.B1500.DataModels.IDescriptor BiasRetention
        {
            get
            {
                return base.BiasRetention;
            }
            set
            {
                base.BiasRetention = value;
                // Assigning a concrete descriptor discards any script. Otherwise a later Evaluate
                // would overwrite the new value with the script result.
                biasRetentionScript = null;
            }
        }

        /// <value>Script expression that evaluates to the bias retention setting. </value>
        public string BiasRetentionScript
        {
            get
            {
                return biasRetentionScript;
            }
            set
            {
                biasRetentionScript = value;
            }
        }

        public string PostOutputScript
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public override object Clone()
        {
            return new SpguControlMonitorScript( this );
        }

        /// <summary>
        /// Bias retention is the only script this part resolves.
        /// </summary>
        public void Evaluate( IScriptContext context )
        {
            Throw.ForNull( context );

            EvaluateBiasRetentionScript( context );
        }

        public void Pack( IParameterPack package )
        {
            Throw.ForNull( package );

            package.AddParameter( SpguControlTestSetupTransportTraits.Measurement.Progress.Graph, 0, GraphEnabled );
            package.AddParameter( SpguControlTestSetupTransportTraits.Measurement.Progress.List, 0, ListEnabled );

            // A pending script is written as text so it survives a round trip. Otherwise the
            // descriptor's string form is written. Both go under the same Retention name, and
            // Unpack tells them apart with Switch.FindInSet.
            if ( BiasRetentionScript != null )
            {
                package.AddParameter( SpguControlTestSetupTransportTraits.Measurement.PostOutput.Retention, 0, BiasRetentionScript );
            }
            else
            {
                package.AddParameter( SpguControlTestSetupTransportTraits.Measurement.PostOutput.Retention, 0, BiasRetention.ToString() );
            }
        }

        public void Unpack( IParameterPack package )
        {
            Throw.ForNull( package );

            // Each parameter is optional, and a missing entry leaves the current value unchanged.
            Parameter parameterGraph = package.Parameters[SpguControlTestSetupTransportTraits.Measurement.Progress.Graph];
            if ( parameterGraph != null )
            {
                bool value = false;
                parameterGraph.GetValue( ref value );
                GraphEnabled = value;
            }

            Parameter parameterList = package.Parameters[SpguControlTestSetupTransportTraits.Measurement.Progress.List];
            if ( parameterList != null )
            {
                bool value = false;
                parameterList.GetValue( ref value );
                ListEnabled = value;
            }

            Parameter parameterRetention = package.Parameters[SpguControlTestSetupTransportTraits.Measurement.PostOutput.Retention];
            if ( parameterRetention != null )
            {
                string value = null;
                parameterRetention.GetValue( ref value );
                // A value found in the switch set becomes the descriptor, and the setter clears
                // any script. Any other value is kept as script text to be resolved on the next
                // Evaluate.
                Switch retention = Switch.FindInSet( value );
                if ( retention != null )
                {
                    BiasRetention = retention;
                }
                else
                {
                    BiasRetentionScript = value;
                }
            }
        }

        private void EvaluateBiasRetentionScript( IScriptContext context )
        {
            // With no pending script there is nothing to resolve, and the current descriptor
            // stays.
            if ( biasRetentionScript == null )
            {
                return;
            }

            try
            {
                // Writes to base.BiasRetention rather than the override, so the script stays
                // attached and is evaluated again on the next Evaluate. The evaluated string must
                // name an entry of Switch.Set.
                base.BiasRetention = DescriptorResolver.Resolve( context.EvaluateAsString( biasRetentionScript ), Switch.Set );
            }
            catch ( NonStringScriptException )
            {
                // A result that is not a string propagates unchanged to the caller.
                throw;
            }
            catch ( UnresolvedDescriptorException re )
            {
                // A string that names no switch is reported as a bias retention error carrying the
                // offending value and the allowed set.
                throw new BiasRetentionOutOfOptionsException( re.Value, Switch.Set );
            }
        }
    }
}
