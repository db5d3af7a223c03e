using System;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;

using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
   {
   /// <summary>
   /// Defines the IV list sweep measurement monitors.
   /// </summary>
   [XmlRoot( "IvListSweepMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
   public class IvListSweepMonitorScript : IvListSweepMonitorSetup, IIvListSweepMonitorScript
      {
      /// <summary>
      /// Creates a new channel unit monitor setup script object.
      /// </summary>
      public IvListSweepMonitorScript() : base( new NullSetupContext(), new MonitorScriptSequence() )
         {
         }

      /// <summary>
      /// Creates a new list sweep monitor script object from the given one.
      /// </summary>
      /// <param name="x">given </param>
      protected IvListSweepMonitorScript( IvListSweepMonitorScript x )
         : base( x )
         {
         }

      #region IMultiChannelSmuMonitorScript Members

      /// <summary>
      /// Gets a monitor script sequence.
      /// </summary>
      /// <value>monitor script sequence</value>
      [XmlIgnore]
      IMonitorScriptSequence IMultiChannelSmuMonitorScript.Sequence
         {
         // This cast holds because both constructors and CreateSequence supply a
         // MonitorScriptSequence.
         get { return (IMonitorScriptSequence)Sequence; }
         }
      #endregion

      #region IScript Members

      /// <summary>
      /// Creates a new IV list sweep monitor script that duplicates this.
      /// </summary>
      /// <returns>new IV list sweep monitor script</returns>
      public override object Clone()
         {
         return new IvListSweepMonitorScript( this );
         }

      /// <summary>
      /// Evaluates this and all enclosed scripting objects in the given context.
      /// </summary>
      /// <param name="context">given context</param>
      public void Evaluate( IScriptContext context )
         {
         Throw.ForNull( context );

         // Sequence entries that are not scripts are skipped rather than failing evaluation.
         for( int index = 0; index < Sequence.Count; index++ )
            {
            IScript script = Sequence[index] as IScript;

            if( script != null )
               {
               script.Evaluate( context );
               }
            }
         }
      #endregion

      #region IPackable Members

      /// <summary>
      /// Packs this into the given package with unit follower parameter
      /// placement.
      /// </summary>
      /// <param name="package">package into which to save this</param>
      public void Pack( IParameterPack package )
         {
         // Each monitor's unit goes under "Measurement.Monitor.Unit" at its sequence index, and
         // its own parameters share that index. Entries that are not SmuIvMonitorScript leave a
         // gap at their index.
         for( int index = 0; index < Sequence.Count; index++ )
            {
            SmuIvMonitorScript monitorScript = Sequence[index] as SmuIvMonitorScript;

            if( monitorScript != null )
               {
               package.AddParameter( "Measurement.Monitor.Unit", index, monitorScript.SmuDscr + "" );
               monitorScript.Pack( package, index );
               }
            }
         }

      /// <summary>
      /// Unpacks this from the given package without translations.
      /// </summary>
      /// <param name="package">package from which to restore this</param>
      public void Unpack( IParameterPack package )
         {
         Unpack( package, new TranslationSet() );
         }

      /// <summary>
      /// Unpacks this from the given package with the given translations.
      /// </summary>
      /// <param name="package">package from which to restore this</param>
      /// <param name="translations">given translations</param>
      public void Unpack( IParameterPack package, TranslationSet translations )
         {
         // Unit parameters are looked up by name, so their order in the package need not match the
         // sequence.
         int[] unitIndices = package.Parameters.IndicesOf( "Measurement.Monitor.Unit" );

         // protective from damaged/tampered packages/wild programming errors
         for( int followerIndex = 0, followerLimit = Math.Min( unitIndices.Length, Sequence.Count ); followerIndex < followerLimit; followerIndex++ )
            {
            // The loop is capped by the smaller of the parameter count and the sequence length.
            // Extra unit parameters are ignored.
            Parameter parameter = package.Parameters[unitIndices[followerIndex]];

            // An index beyond the current sequence is skipped, so the Move below stays in range.
            if( parameter.Index < Sequence.Count )
               {
               string unit = null;

               parameter.GetValue( ref unit );

               // is it a known unit?
               SmuDescriptor descriptor = null;
               // The saved id is translated before parsing, so a remapped unit is matched under
               // its new id.
               string unitId = translations["Measurement.Monitor.Unit"].Translate( unit );

               try
                  {
                  // An id that fails to parse as a unit is treated as a virtual channel id, so the
                  // follower can still be matched.
                  descriptor = SmuDescriptor.Parse( unitId );
                  }
               catch( ArgumentException )
                  {
                  // from a rethinking of what gets saved in a method script file
                  // when channel mapping has no effect: from concrete to
                  // (possibly) virtual to concrete first evaluation a
                  // subsequent save/restore becomes problematic as concrete
                  // unit id as above fails then: assume it's virtual, not the
                  // case for {smu,pgu}_to_akima examples as now set
                  descriptor = SmuDescriptor.CreateVirtual( unitId );
                  }

               // need this follower?
               int descriptorIndex = Sequence.IndexOf( descriptor );

               // Only followers already in the sequence are restored. A unit in the package with
               // no matching follower is dropped, and none is added.
               if( descriptorIndex >= 0 )
                  {
                  // move it into place if it's already present
                  Sequence.Move( descriptorIndex, parameter.Index );

                  // After the move, the follower sits at the saved index, so its parameters are
                  // read at that same index.
                  SmuIvMonitorScript smuIvScript = Sequence[parameter.Index] as SmuIvMonitorScript;

                  smuIvScript.Unpack( package, parameter.Index );
                  }
               }
            }
         }
      #endregion

      #region IvListSweepMonitorSetup Members

      /// <summary>
      /// Creates a monitor script sequence.
      /// </summary>
      /// <param name="setups">monitor setups</param>
      /// <returns>monitor script sequence</returns>
      protected override MonitorSetupSequence CreateSequence( ChannelUnitMonitorSetup[] setups )
         {
         // Supplies the MonitorScriptSequence type that the explicit Sequence cast relies on.
         return new MonitorScriptSequence( setups );
         }
      #endregion
      }
   }
