using System;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
   {
   /// <summary>
   /// A class that obviates channel arrangements that require concretizing
   /// and subsequent remapping of virtual channel unit assignments to
   /// concrete.
   /// </summary>
   public class IvListSweepChannelUnitBypass : IDisposable
      {
      private readonly IvListSweepChannelDefinition definition;

      private readonly ResourceDescriptor[] concretes;
      private readonly Translation translation;

      /// <summary>
      /// Temporarily assigns virtual channels to units, concretizes the
      /// definition Unit-s to avoid unraveling the sweeper in the implementor,
      /// and builds a translation table that associates channels with the
      /// originally requested virtual channel units.
      /// </summary>
      /// <param name="definition">channel assignments</param>
      public IvListSweepChannelUnitBypass( IvListSweepChannelDefinition definition )
         {
         // Captures, before anything else, the units of channels that have no unit script, and
         // writes a script for each one. The array is kept so the same slots can be restored and
         // mapped later.
         Throw.ForNull( definition );

         this.definition = definition;
         this.concretes = AvoidConcretes( this.definition );

         // If assignment fails, the scripts written by AvoidConcretes are put back before
         // rethrowing, so a failed construction leaves the definition as it was.
         try
            {
            // temporarily assign virtual channel units so concrete-ness sticks
            this.definition.AssignChannels();
            }
         catch
            {
            // re-establish original channel unit assignments as concretized
            // above
            Restore( this.definition, concretes );
            // Rethrows with "throw;" so the caller sees the original exception and stack.
            throw;
            }

         // Built only after AssignChannels. Each key is a unit captured before assignment and each
         // value is that channel's Unit after assignment.
         translation = Map( concretes, this.definition );
         }

      /// <summary>
      /// Gets a translation table that associates plan channels/units with the
      /// virtual channel units requested in the channel assignments given to
      /// the constructor.
      /// </summary>
      public ITranslation Translation
         {
         get { return translation; }
         }

      /// <summary>
      /// Restores the initially requested channel unit assignments, virtual
      /// channels if given, or unassigned units.
      /// </summary>
      public void Dispose()
         {
         // Restore must run before AssignChannels so the reassignment parses the restored scripts
         // rather than the ones written in the constructor.
         Restore( definition, concretes );

         // channels into the units, units without the just restored virtual
         // channels
         definition.AssignChannels();
         }

      private static ResourceDescriptor[] AvoidConcretes( IvListSweepChannelDefinition definition )
         {
         // One slot per channel, indexed like the definition. Slots stay null for channels that
         // already had a unit script.
         ResourceDescriptor[] units = new ResourceDescriptor[definition.Count];

         for( int index = 0; index < definition.Count; index++ )
            {
            IvListSweepChannelAssignment channel = definition[index];

            // Channels that already have a script are left untouched, and Restore and Map skip
            // their null slots.
            if( channel.UnitScript == null )
               {
               units[index] = channel.Unit;

               // note the use of an unqualified ResourceDescriptor to not invite
               // id string conversions ("unit" -> "SMU" for example)
               channel.UnitScript = units.Length + "" + units[index];
               }
            }

         return units;
         }

      /// <summary>
      /// Restores the given {channel, unit} assignements.
      /// </summary>
      /// <param name="definition">given channel assignments (definition)</param>
      /// <param name="units">set of units to be restored</param>
      private static void Restore( IvListSweepChannelDefinition definition, ResourceDescriptor[] units )
         {
         // Bounded by both lengths so a definition that no longer matches the captured array
         // cannot index past either one.
         for( int index = 0; index < definition.Count && index < units.Length; index++ )
            {
            if( units[index] != null )
               {
               // note that modifying the unit script string restores the
               // assigment, but does not drive a reassignment since the
               // channel definition parses each time the unit script is used
               // so when channel assignments are remade they are made with
               // parsed units
               definition[index].UnitScript = units[index] + "";
               }
            }
         }

      /// <summary>
      /// Converts the list of concetized channel units back to originally
      /// requested unit assignments based on the given channel definition.
      /// </summary>
      /// <param name="units">concretized units for each channel</param>
      /// <param name="definition">channel assignments</param>
      /// <returns>a translation from channel to original, perhaps virtual,
      ///   unit</returns>
      private static Translation Map( ResourceDescriptor[] units, IvListSweepChannelDefinition definition )
         {
         Translation translation = new Translation();

         for( int index = 0; index < definition.Count && index < units.Length; index++ )
            {
            ResourceDescriptor unit = units[index];

            // Duplicate captured units keep the entry from the first channel that has them,
            // because a later duplicate is not entered.
            if( unit != null && !translation.ContainsEntry( unit + "" ) )
               {
               translation.Enter( unit + "", definition[index].Unit + "" );
               }
            }

         return translation;
         }
      }
   }
