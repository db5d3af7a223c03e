/*
 * Marks each channel assignment that has no unit script with a generated script, lets the
 * definition reassign channels, then maps each marked assignment's previous unit to the unit it
 * now holds. The constructor runs these steps in that order. Dispose writes the recorded units
 * back as unit scripts and reassigns channels again.
 */
using System;
using System.Security.Cryptography;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
		public class IvtSamplingChannelUnitBypass : IDisposable
		{
				// instantiates
				public IvtSamplingChannelUnitBypass( IvtSamplingChannelDefinition definition )
				{
						Throw.ForNull( definition );
						this.definition = definition;
						// Must run before AssignChannels, because it records the units the
						// assignments hold beforehand; the returned array keeps null at every
						// index whose assignment already had a unit script.
						concretes = AvoidConcretes( this.definition );
						try
						{
								this.definition.AssignChannels();
						}
						catch
						{
								// A failed assignment still gets the recorded units written back
								// as unit scripts before the exception propagates.
								Restore( this.definition, concretes );
								throw;
						}
						translation = Map( concretes, this.definition );
				}
				// disposes
				public void Dispose()
				{
						Restore( definition, concretes );
						definition.AssignChannels();
				}

				private static ResourceDescriptor[] AvoidConcretes( IvtSamplingChannelDefinition definition )
				{
						ResourceDescriptor[] units = new ResourceDescriptor[ definition.Count ];
						for ( int i = 0; i < definition.Count; i++ )
						{
								IvtSamplingChannelAssignment assignment = definition[ i ];
								if ( assignment.UnitScript == null )
								{
										units[ i ] = assignment.Unit;
										// The generated script is the assignment count followed by
										// the unit's text; with 3 assignments and a unit printing
										// as SMU2 it becomes "3SMU2".
										assignment.UnitScript = string.Concat( units.Length, units[ i ] );
								}
						}
						return units;
				}

				private static void Restore( IvtSamplingChannelDefinition definition, ResourceDescriptor[] units )
				{
						// Only indices recorded by AvoidConcretes are touched, and the bound on
						// units.Length keeps a definition that grew since recording from
						// overrunning the array.
						for ( int i = 0; i < definition.Count && i < units.Length; i++ )
						{
								if ( units[ i ] != null )
										definition[ i ].UnitScript = units[ i ].ToString();
						}
				}

				private static Translation Map( ResourceDescriptor[] units, IvtSamplingChannelDefinition definition )
				{
						Translation trans = new Translation();
						for ( int i = 0; i < definition.Count && i < units.Length; i++ )
						{
								ResourceDescriptor orgUnit = units[ i ];
								// When several assignments shared one original unit, only the
								// first one's new unit is entered.
								if ( orgUnit != null && !trans.ContainsEntry( orgUnit.ToString() ) )
								{
										trans.Enter( orgUnit.ToString(), definition[ i ].Unit.ToString() );
								}
						}
						return trans;
				}

				public ITranslation Translation
				{
						get { return translation; }
				}

				private readonly IvtSamplingChannelDefinition definition;
				private readonly ResourceDescriptor[] concretes;

				private readonly Translation                  translation;
		}
}
