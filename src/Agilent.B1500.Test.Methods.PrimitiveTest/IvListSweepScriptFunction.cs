using System;
using System.Runtime.InteropServices;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;

using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
   {
   /// <summary>
   /// A function that initiates an IV list sweep measurement.
   /// </summary>
   [FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl = false )]
   [Guid("C43A9DE1-F06B-409d-A322-EBF8FBF1C8DA")]
   [XmlRoot( "IvListSweepScriptFunction", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
   public class IvListSweepScriptFunction : IvListSweepSetupFunctionBase, IIvListSweepScriptFunction
      {
      #region IvListSweepScriptFunction Members

      /// <summary>
      /// Creates a new IV list sweep script instance for the given setup context.
      /// </summary>
      /// <param name="context">given context</param>
      /// <returns>canned IV list sweep script</returns>
      public static IvListSweepScriptFunction CreateMinimum( ISetupContext context )
         {
         Throw.ForNull( context );

         // Builds a setup from the context's available units, falling back to a virtual channel
         // when there are none.
         return FabricateMinimum( context );
         }
      #endregion

      /// <summary>
      /// Creates a new IV list sweep script function.
      /// </summary>
      public IvListSweepScriptFunction() : this( Setup.GlobalContext )
         {
         }

      /// <summary>
      /// Creates a new IV list sweep script function with the given setup
      /// context.
      /// </summary>
      /// <param name="context">given context</param>
      public IvListSweepScriptFunction( ISetupContext context )
         : base( context, new MultiChannelPortScript(), new IvListSweepSourceScript(), new MultiChannelBiasScript(), new MultiChannelIvPulseScript(), new IvListSweepMonitorScript(), new IvListSweepTimingScript(), new AdcScript(), new WaitTimeScript(), new MultiChannelSpguScript(), new SelectorSemiconductorRelayScript() )
         {
         }

      /// <summary>
      /// Creates a new IV list sweep script function from the given one.
      /// </summary>
      /// <param name="x">given function</param>
      protected IvListSweepScriptFunction( IvListSweepScriptFunction x )
         : base( x )
         {
         }

      #region IIvListSweepScriptFunction Members

      /// <summary>
      /// Gets a multi-channel port script.
      /// </summary>
      /// <value>multi-channel port script</value>
      [XmlIgnore]
      IMultiChannelPortScript IIvListSweepScriptFunction.Port
         {
         get { return Port; }
         }

      /// <summary>
      /// Gets a multi-channel port script.
      /// </summary>
      /// <value>multi-channel port script</value>
      [XmlIgnore]
      public new MultiChannelPortScript Port
         {
         // This cast, and the others like it, rely on the constructor passing exactly these
         // concrete script types to the base class.
         get { return (MultiChannelPortScript)base.Port; }
         }

      /// <summary>
      /// Gets an IV list sweep script.
      /// </summary>
      /// <value>IV list sweep script</value>
      [XmlIgnore]
      IIvListSweepSourceScript IIvListSweepScriptFunction.Sweep
         {
         get { return Sweep; }
         }

      /// <summary>
      /// Gets an IV list sweep script.
      /// </summary>
      /// <value>IV list sweep script</value>
      [XmlIgnore]
      public new IvListSweepSourceScript Sweep
         {
         get { return (IvListSweepSourceScript)base.Sweep; }
         }

      /// <summary>
      /// Gets the multi-channel bias script.
      /// </summary>
      /// <value>multi-channel bias script</value>
      [XmlIgnore]
      IMultiChannelBiasScript IIvListSweepScriptFunction.Bias
         {
         get { return Bias; }
         }

      /// <summary>
      /// Gets the multi-channel bias script.
      /// </summary>
      /// <value>multi-channel bias script</value>
      [XmlIgnore]
      public new MultiChannelBiasScript Bias
         {
         get { return (MultiChannelBiasScript)base.Bias; }
         }

      /// <summary>
      /// Gets the multi-channel IV pulse script.
      /// </summary>
      /// <value>multi-channel IV pulse script</value>
      [XmlIgnore]
      IMultiChannelIvPulseScript IIvListSweepScriptFunction.Pulse
         {
         get { return Pulse; }
         }

      /// <summary>
      /// Gets the multi-channel IV pulse script.
      /// </summary>
      /// <value>multi-channel IV pulse script</value>
      [XmlIgnore]
      public new MultiChannelIvPulseScript Pulse
         {
         get { return (MultiChannelIvPulseScript)base.Pulse; }
         }

      /// <summary>
      /// Gets the monitor script.
      /// </summary>
      /// <value>monitor script</value>
      [XmlIgnore]
      IIvListSweepMonitorScript IIvListSweepScriptFunction.Monitor
         {
         get { return Monitor; }
         }

      /// <summary>
      /// Gets the monitor script.
      /// </summary>
      /// <value>monitor script</value>
      [XmlIgnore]
      public new IvListSweepMonitorScript Monitor
         {
         get { return (IvListSweepMonitorScript)base.Monitor; }
         }

      /// <summary>
      /// Gets the timing script.
      /// </summary>
      /// <value>timing script</value>
      [XmlIgnore]
      IIvListSweepTimingScript IIvListSweepScriptFunction.Timing
         {
         get { return Timing; }
         }

      /// <summary>
      /// Gets the timing script.
      /// </summary>
      /// <value>timing script</value>
      [XmlIgnore]
      public new IvListSweepTimingScript Timing
         {
         get { return (IvListSweepTimingScript)base.Timing; }
         }

      /// <summary>
      /// Gets the ADC timing script.
      /// </summary>
      /// <value>ADC timing script</value>
      [XmlIgnore]
      IAdcScript IIvListSweepScriptFunction.Adc
         {
         get { return Adc; }
         }

      /// <summary>
      /// Gets the ADC timing script.
      /// </summary>
      /// <value>ADC timing script</value>
      [XmlIgnore]
      public new AdcScript Adc
         {
         get { return (AdcScript)base.Adc; }
         }

      /// <summary>
      /// Gets the settling time script.
      /// </summary>
      /// <value>settling time script</value>
      [XmlIgnore]
      IWaitTimeScript IIvListSweepScriptFunction.Wait
         {
         get { return Wait; }
         }

      /// <summary>
      /// Gets the settling time script.
      /// </summary>
      /// <value>settling time script</value>
      [XmlIgnore]
      public new WaitTimeScript Wait
         {
         get { return (WaitTimeScript)base.Wait; }
         }

      /// <summary>
      /// Gets the semiconductor selector relay script.
      /// </summary>
      /// <value>semiconductor selector relay script</value>
      [XmlIgnore]
      ISelectorSemiconductorRelayScript IIvListSweepScriptFunction.SelectorRelay
         {
         get { return SelectorRelay; }
         }

      /// <summary>
      /// Gets the semiconductor selector relay script.
      /// </summary>
      /// <value>semiconductor selector relay script</value>
      [XmlIgnore]
      public new SelectorSemiconductorRelayScript SelectorRelay
         {
         get { return (SelectorSemiconductorRelayScript)base.SelectorRelay; }
         }

      /// <summary>
      /// Gets the multi-channel SPGU setup parameters.
      /// </summary>
      /// <value>multi-channel SPGU setup parameters</value>
      [XmlIgnore]
      IMultiChannelSpguScript IIvListSweepScriptFunction.Spgu
         {
         get { return Spgu; }
         }

      /// <summary>
      /// Gets the multi-channel SPGU setup parameters.
      /// </summary>
      /// <value>multi-channel SPGU setup parameters</value>
      [XmlIgnore]
      public new MultiChannelSpguScript Spgu
         {
         get { return (MultiChannelSpguScript)base.Spgu; }
         }
      #endregion

      #region IScript Members

      /// <summary>
      /// Creates a new IV list script function that duplicates this one.
      /// </summary>
      /// <returns>IV list script function</returns>
      public override object Clone()
         {
         return new IvListSweepScriptFunction( this );
         }

      /// <summary>
      /// Inspects this function script; there is nothing to inspect.
      /// </summary>
      public void Inspect()
         {
         }

      /// <summary>
      /// Evaluates this and all enclosed script objects in the given context.
      /// </summary>
      /// <param name="context">given context</param>
      public void Evaluate( IScriptContext context )
         {
         Throw.ForNull( context );

         // Evaluation runs in a fixed order. Monitor is evaluated after the sweep, bias and pulse
         // scripts, Adc before Timing, and SelectorRelay before Spgu.
         Port.Evaluate( context );
         Sweep.Evaluate( context );
         Bias.Evaluate( context );

         Pulse.Evaluate( context );

         Monitor.Evaluate( context );

         Adc.Evaluate( context );
         Timing.Evaluate( context );
         Wait.Evaluate( context );
         SelectorRelay.Evaluate( context );
         Spgu.Evaluate( context );
         }
      #endregion

      #region IPackable Members

      /// <summary>
      /// Packs the function setup into the given package.
      /// </summary>
      /// <param name="package">given package</param>
      public void Pack( IParameterPack package )
         {
         // Pack writes Timing before Adc and Spgu before SelectorRelay, which differs from the
         // order used by Evaluate.
         Port.Pack( package );
         Sweep.Pack( package );
         Bias.Pack( package );

         Pulse.Pack( package );

         Monitor.Pack( package );
         Timing.Pack( package );
         Adc.Pack( package );
         Wait.Pack( package );
         Spgu.Pack( package );
         SelectorRelay.Pack( package );
         }

      /// <summary>
      /// Unpacks the function setup from the given package without translation.
      /// </summary>
      /// <param name="package">given package</param>
      public void Unpack( IParameterPack package )
         {
         Unpack( package, new TranslationSet() );
         }

      /// <summary>
      /// Unpacks the function setup from the given package with the given set
      /// of translations.
      /// </summary>
      /// <param name="package">given package</param>
      /// <param name="translations">given translations</param>
      public void Unpack( IParameterPack package, TranslationSet translations )
         {
         // Only Port and Monitor receive the translations. Every other script is unpacked with its
         // unit ids as saved.
         Port.Unpack( package, translations );
         Sweep.Unpack( package );
         Bias.Unpack( package );

         Pulse.Unpack( package );

         Monitor.Unpack( package, translations );
         Timing.Unpack( package );
         Adc.Unpack( package );
         Wait.Unpack( package );
         Spgu.Unpack( package );

         SelectorRelay.Unpack( package );
         }

      private static IvListSweepScriptFunction FabricateMinimum( ISetupContext context )
         {
         // Only units that support the list sweep operating mode are considered, so unitSet may
         // hold fewer units than the configuration.
         SmuDescriptorSet unitSet = SmuOutputModeFilter.Filter( context.Configuration.Map.GetSmuDescriptors(), IvListSweepSmuChannelAssignment.OpMode.Set );
         IvListSweepScriptFunction function = new IvListSweepScriptFunction( context );

         // assign the fourth available unit to a common bias config
         if( unitSet.Count > 3 )
            {
            // Index 3 is the fourth unit. It gets a common-mode bias, and the next two units get
            // voltage biases.
            SmuDescriptor unit = unitSet[3];

            // Units are inserted at the front in the order 3, 2, 1, 0, so Port ends ascending.
            // With four units, Port is [u0, u1, u2, u3] while Bias receives u3, u2, u1.
            function.Port.Sequence.Insert( 0, unit );
            var bias = function.Bias.Sequence.Add( unit ) as SmuIvBiasSetup;

            if( bias != null )
               {
               SmuIvBiasSetupFabricator.Fabricate( bias, SmuOutputModeDescriptor.Common, unit.Qualifier.OutputModes );
               }
            }

         // push next two into the list of up to four units, bias configs
         for( int index = 2; index >= 1; index-- )
            {
            // This guard covers configurations with fewer than three units. With two units, only
            // index 1 gets a bias.
            if( index < unitSet.Count )
               {
               SmuDescriptor unit = unitSet[index];

               function.Port.Sequence.Insert( 0, unit );
               var bias = function.Bias.Sequence.Add( unit ) as SmuIvBiasSetup;

               if( bias != null )
                  {
                  SmuIvBiasSetupFabricator.Fabricate( bias, SmuOutputModeDescriptor.V, unit.Qualifier.OutputModes );
                  }
               }
            }

         // assign first available unit to sweep-1, voltage sweep with first
         // available output mode
         if( unitSet.Count > 0 )
            {
            SmuDescriptor unit = unitSet[0];

            function.Port.Sequence.Insert( 0, unit );

            // The first unit always becomes the primary sweep and never gets a bias setup.
            SmuIvListSweepSetup sweep = function.Sweep.Primary.Sequence.Add( unit );

            Fabricate( sweep, SmuOutputModeDescriptor.V, unit.Qualifier.OutputModes );
            }

         // This path is reached only when no unit was assigned above. Virtual channel 1 takes the
         // voltage sweep directly, without the output-mode check.
         if( unitSet.Count == 0 )
            {
            // i.e., none available and assigned above: allocate a virtual
            // channel unit with a voltage sweep
            SmuDescriptor unit = SmuDescriptor.CreateVirtual( 1 );

            function.Port.Sequence.Insert( 0, unit );

            SmuIvListSweepSetup sweep = function.Sweep.Primary.Sequence.Add( unit );

            sweep.Sweep = sweep.VSweep;
            }

         return function;
         }

      private static void Fabricate( SmuIvListSweepSetup setup, DataModels.IDescriptor mode, DataModels.IDescriptorSet modes )
         {
         // The requested mode is used if the unit supports it or if no modes are listed. Otherwise
         // the unit's first listed mode is used. Example: V requested with modes {I, IPulse}
         // yields I, so the sweep becomes a current sweep.
         Fabricate( setup, modes.Contains( mode ) || modes.Count < 1 ? mode : modes[0] );
         }

      private static void Fabricate( SmuIvListSweepSetup setup, DataModels.IDescriptor mode )
         {
         // Only I, IPulse and VPulse are singled out. Every other mode, including V and Common,
         // falls to the voltage sweep.
         if( mode == SmuOutputModeDescriptor.I )
            {
            setup.Sweep = setup.ISweep;
            }
         else if( mode == SmuOutputModeDescriptor.IPulse )
            {
            setup.Sweep = setup.ISweep;
            // PulseSourced is set on the sweep just selected, so the sweep must be chosen first.
            setup.Sweep.PulseSourced = true;
            }
         else if( mode == SmuOutputModeDescriptor.VPulse )
            {
            setup.Sweep = setup.VSweep;
            setup.Sweep.PulseSourced = true;
            }
         else
            {
            setup.Sweep = setup.VSweep;
            }
         }
      #endregion
      }
   }
