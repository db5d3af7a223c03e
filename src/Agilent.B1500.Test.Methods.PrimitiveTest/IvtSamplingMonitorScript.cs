/*
 * Holds the sequence of per-unit monitor scripts of an IVt sampling setup and evaluates, packs and
 * unpacks them. Packing writes a Measurement.Monitor.Unit parameter for each SMU monitor script,
 * tagged with its sequence position. Unpacking reads those parameters back, resolves each unit,
 * and moves the matching script to the packed position before it reads its own parameters. XML
 * serialization goes through ScriptSequenceIO, because the inherited SetupSequenceIO is hidden
 * here.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
		[XmlRoot( "IvtSamplingMonitorScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest" )]
		public class IvtSamplingMonitorScript : IvtSamplingMonitorSetup, IIvtSamplingMonitorScript
		{
				public IvtSamplingMonitorScript()
				: base( new NullSetupContext(), new MonitorScriptSequence() )
				{
				}
				protected IvtSamplingMonitorScript( IvtSamplingMonitorScript x )
				: base( x )
				{
				}

				/// <summary>
				/// Returns null and ignores writes, so the serializer writes the sequence only
				/// once, under ScriptSequenceIO.
				/// </summary>
				[XmlIgnore]
				public override ChannelUnitMonitorSetup[] SetupSequenceIO
				{
						get { return null; }
						set {}
				}

				[XmlArrayItem( typeof( SmuIvMonitorScript ) )]
				public virtual ChannelUnitMonitorSetup[] ScriptSequenceIO
				{
						get { return base.SetupSequenceIO; }
						set { base.SetupSequenceIO = value; }
				}

				[XmlIgnore]
				IMonitorScriptSequence IMultiChannelSmuMonitorScript.Sequence
				{
						get { return (IMonitorScriptSequence)Sequence; }
				}

				public override object Clone()
				{
						return new IvtSamplingMonitorScript( this );
				}

				public void Evaluate( IScriptContext context )
				{
						Throw.ForNull( context );
						// Entries that are not scripts are skipped rather than rejected.
						for ( int i = 0; i < Sequence.Count; i++ )
						{
								IScript script = Sequence[ i ] as IScript;
								if ( script != null )
										script.Evaluate( context );
						}
				}

				public void Pack( IParameterPack package )
				{
						for ( int i = 0; i < Sequence.Count; i++ )
						{
								SmuIvMonitorScript script = Sequence[ i ] as SmuIvMonitorScript;
								if ( script != null )
								{
										package.AddParameter( "Measurement.Monitor.Unit", i, script.SmuDscr.ToString() );
										script.Pack( package, i );
								}
						}
				}

				public void Unpack( IParameterPack package )
				{
						Unpack( package, new TranslationSet() );
				}

				public void Unpack( IParameterPack package, TranslationSet translations )
				{
						int[] setupIndices = package.Parameters.IndicesOf( "Measurement.Monitor.Unit" );
						// No more unit parameters are read than the sequence has entries; any
						// extra ones are ignored.
						for ( int i = 0, count = Math.Min( setupIndices.Length, Sequence.Count ); i < count; i++ )
						{
								Parameter setupIndex = package.Parameters[ setupIndices[ i ] ];
								if ( setupIndex.Index < Sequence.Count )
								{
										string unit = null;
										setupIndex.GetValue( ref unit );
										SmuDescriptor targetUnit = null;
										string translated = translations[ "Measurement.Monitor.Unit" ].Translate( unit );
										// Text that SmuDescriptor.Parse rejects with
										// ArgumentException becomes a virtual descriptor instead,
										// so it can still match a virtual unit in the sequence.
										try
										{
												targetUnit = SmuDescriptor.Parse( translated );
										}
										catch ( ArgumentException )
										{
												targetUnit = SmuDescriptor.CreateVirtual( translated );
										}
										// A unit absent from the sequence is skipped. Otherwise, a
										// unit packed at index 0 but now at position 2 is moved by
										// Move(2, 0) and then reads the parameters packed for
										// index 0.
										int sourceIndex = Sequence.IndexOf( targetUnit );
										if ( sourceIndex >= 0 )
										{
												Sequence.Move( sourceIndex, setupIndex.Index );
												SmuIvMonitorScript script = Sequence[ setupIndex.Index ] as SmuIvMonitorScript;
												script.Unpack( package, setupIndex.Index );
										}
								}
						}
				}

				/// <summary>
				/// Makes the base class build script sequences rather than plain setup sequences.
				/// </summary>
				protected override MonitorSetupSequence CreateSequence( ChannelUnitMonitorSetup[] setups )
				{
						return new MonitorScriptSequence( setups );
				}
		}
}
