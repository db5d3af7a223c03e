/*
 * Combines the port, bias, SPGU, monitor and selector relay script parts of an SPGU control
 * function, and passes script evaluation and parameter packing to each part in a fixed order. The
 * base class stores the parts. The typed properties here cast them back to the script classes
 * supplied in the constructor, and the explicit interface members return those same objects.
 * CreateMinimum builds a function on the first SPGU in the setup context's port map, or on a
 * virtual SPGU when the map has none. It also switches that SPGU's bias to the pulse bias with
 * pulse sampling off.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Define script extension behaviors for <see cref="SpguControlSetupFunctionBase"/>.
    /// </summary>
    [XmlRoot( "SpguControlScriptFunction", Namespace = @"Agilent.B1500.Test.Methods.PrimitiveTest" ), FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( Agilent.B1500.Library.ServiceInterface.PrivateProfile ), ModificationControl = false ), Guid( "6A4FD974-885D-375c-B81E-344D0604AFE7" )]
    public class SpguControlScriptFunction : SpguControlSetupFunctionBase, ISpguControlScriptFunction
    {
        /// <remarks>
        /// must provide full quantity of Guid attribute to comply COM interface requirement
        /// </remarks>

        /// <summary>
        /// Create a primitive value for monitoring task.
        /// Use the smallest resource available in the system 
        /// by enumerating the port map of the system.
        /// </summary>
        public static SpguControlScriptFunction CreateMinimum( ISetupContext context )
        {
            // Checked here because FabricateMinimum reads context.Configuration straight away.
            Throw.ForNull( context );
            return FabricateMinimum( context );
        }

        /// <summary>
        /// Binds the new function to the process-wide Setup.GlobalContext.
        /// </summary>
        public SpguControlScriptFunction()
            : this( Setup.GlobalContext )
        {
        }

        /// <summary>
        /// These instances are what the typed properties below cast back to. A part of another type
        /// would make those casts throw InvalidCastException.
        /// </summary>
        public SpguControlScriptFunction( ISetupContext context )
            : base(
                context,
                new MultiChannelPortScript(),
                new MultiChannelBiasScript(),
                new MultiChannelSpguScript(),
                new SpguControlMonitorScript(),
                new SelectorSemiconductorRelayScript()
            )
        {
        }

        /// <summary>
        /// a Clone constructor
        /// </summary>
        protected SpguControlScriptFunction( SpguControlScriptFunction x )
            : base( x )
        {
        }

        /// <summary>
        /// The copy constructor passes the source to the base, which copies the parts held there.
        /// </summary>
        public override object Clone()
        {
            return new SpguControlScriptFunction( this );
        }
        #region ISpguControlScriptFunction implementations

        /// <summary>
        /// Each explicit interface member returns the same object as the matching public property
        /// that hides the base member.
        /// </summary>
        IMultiChannelPortScript ISpguControlScriptFunction.Port
        {
            get
            {
                return Port;
            }
        }

        /// <summary>
        /// The cast holds because the constructor supplied a MultiChannelPortScript. The same
        /// reasoning covers the Bias, Spgu, Monitor and SelectorRelay properties below.
        /// </summary>
        public new MultiChannelPortScript Port
        {
            get
            {
                return (MultiChannelPortScript)base.Port;
            }
        }

        IMultiChannelBiasScript ISpguControlScriptFunction.Bias
        {
            get
            {
                return Bias;
            }
        }

        public new MultiChannelBiasScript Bias
        {
            get
            {
                return (MultiChannelBiasScript)base.Bias;
            }
        }

        IMultiChannelSpguScript ISpguControlScriptFunction.Spgu
        {
            get
            {
                return Spgu;
            }
        }

        public new MultiChannelSpguScript Spgu
        {
            get
            {
                return (MultiChannelSpguScript)base.Spgu;
            }
        }

        ISpguControlMonitorScript ISpguControlScriptFunction.Monitor
        {
            get
            {
                return Monitor;
            }
        }

        public new SpguControlMonitorScript Monitor
        {
            get
            {
                return (SpguControlMonitorScript)base.Monitor;
            }
        }

        ISelectorSemiconductorRelayScript ISpguControlScriptFunction.SelectorRelay
        {
            get
            {
                return SelectorRelay;
            }
        }

        public new SelectorSemiconductorRelayScript SelectorRelay
        {
            get
            {
                return (SelectorSemiconductorRelayScript)base.SelectorRelay;
            }
        }



        #endregion

        #region IMeasurementFunction implementations

        /// <summary>
        /// no implementation
        /// </summary>
        public new void Inspect()
        {
        }

        #endregion

        #region IScript implementations

        /// <summary>
        /// Parts are evaluated one after another in this order. An exception from one part stops
        /// the parts after it, while the parts before it keep their newly evaluated values.
        /// </summary>
        public new void Evaluate( IScriptContext context )
        {
            Throw.ForNull( context );

            Port.Evaluate( context );
            Bias.Evaluate( context );
            Spgu.Evaluate( context );
            Monitor.Evaluate( context );
            SelectorRelay.Evaluate( context );
        }


        #endregion

        #region IPackable implementations

        /// <summary>
        /// Every part writes its own parameter names into the same package. Unpack reads them back
        /// in the same part order.
        /// </summary>
        public new void Pack( IParameterPack package )
        {
            Port.Pack( package );
            Bias.Pack( package );
            Spgu.Pack( package );
            Monitor.Pack( package );
            SelectorRelay.Pack( package );
        }

        public new void Unpack( IParameterPack package )
        {
            // Uses an empty translation set, so port parameters are read under their names as they
            // stand.
            Unpack( package, new TranslationSet() );
        }

        public new void Unpack( IParameterPack package, TranslationSet translations )
        {
            // Only the port part takes translations. The other parts read their parameters without
            // renaming.
            Port.Unpack( package, translations );
            Bias.Unpack( package );
            Spgu.Unpack( package );
            Monitor.Unpack( package );
            SelectorRelay.Unpack( package );
        }

        #endregion

        /// <summary>
        /// choose the first SPGU available in system.
        /// if no SPGU is available, use a virtual one.
        /// Set PULSE mode and disable sampling of the pulse bias.
        /// </summary>
        private static SpguControlScriptFunction FabricateMinimum( ISetupContext context )
        {
            var descriptors = context.Configuration.Map.GetSpguDescriptors();
            var function = new SpguControlScriptFunction( context );
            // An empty port map falls back to a virtual SPGU descriptor, so a minimum function can
            // still be built.
            var descriptor = descriptors.Count == 0 ? SpguDescriptor.CreateVirtual( 1 ) : descriptors[0];

            // Inserting at index 0 puts this SPGU at the head of the port sequence even if the
            // sequence already holds entries.
            function.Port.Sequence.Insert( 0, descriptor );//first port should be the smallest resource id
            // Adding the descriptor returns the new bias setup. The as-cast yields null when it is
            // not an SpguVBiasSetup, and in that case the bias keeps its defaults.
            var voltage = function.Bias.Sequence.Add( descriptor ) as SpguVBiasSetup;
            if ( voltage != null )
            {
                // The bias is switched to the pulse bias setting before sampling of that pulse
                // bias is turned off.
                voltage.Bias = voltage.PulseBias;
                voltage.PulseBias.Sampling = false;
            }
            return function;
        }
    }
}
