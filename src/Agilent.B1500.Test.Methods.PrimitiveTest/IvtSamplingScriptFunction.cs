/*
 * Defines an IVt sampling measurement function built from eight scripts: port, sampling, bias,
 * monitor, ADC, wait, SPGU and selector relay. Evaluate, Pack and Unpack forward to each script in
 * a fixed order, and only the port and monitor scripts receive the unpack translations. XML
 * serialization runs through ChunkIO, which bundles the scripts into one Chunk. Reading a chunk
 * back replaces the scripts it supplies and re-links monitor, sampling, bias and SPGU trigger.
 * CreateMinimum builds a function whose port and bias sequences hold one SMU.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
		[XmlRoot( "IvtSamplingScriptFunction", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest" )]
		[FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl = false )]
		[Guid( "A8E4D5B3-0AE2-4244-AFBD-B3A214B16537" )]
		public class IvtSamplingScriptFunction : IvtSamplingSetupFunctionBase, IIvtSamplingScriptFunction
		{
				/// <summary>
				/// The context is checked here, so FabricateMinimum can read its configuration map
				/// directly.
				/// </summary>
				public static IvtSamplingScriptFunction CreateMinimum( ISetupContext context )
				{
						Throw.ForNull( context );
						return FabricateMinimum( context );
				}

				[XmlRoot( "Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.IvtSamplingScriptFunction" )]
				public class Binding : IvtSamplingSetupFunctionBase.Binding
				{
						public Binding()
						{
						}

						public Binding( IvtSamplingScriptFunction target )
						: base( target )
						{
						}

						protected Binding( Binding x )
						: base( x )
						{
						}

						/// <summary>
						/// Hides the base Bound with a typed view; the cast throws if the bound
						/// object is another function type.
						/// </summary>
						public new IvtSamplingScriptFunction Bound
						{
								get { return (IvtSamplingScriptFunction)base.Bound; }
						}

						public override MeasurementFunction.Binding Clone()
						{
								return new Binding( this );
						}
				}

				/// <summary>
				/// Serializable bundle of the eight scripts; a null member leaves that script as it
				/// is when the chunk is applied.
				/// </summary>
				[XmlRoot( "Chunk", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.IvtSamplingScriptFunction" )]
				public class Chunk
				{
						public MultiChannelPortScript	Port;
						public SmuSamplingScript		Sampling;
						public MultiChannelBiasScript	Bias;
						public IvtSamplingMonitorScript	Monitor;
						public AdcScript				Adc;
						public WaitTimeScript			Wait;
						public MultiChannelSpguScript	Spgu;
						public SelectorSemiconductorRelayScript	SelectorRelay;
				}

				public IvtSamplingScriptFunction()
				: this( Setup.GlobalContext )
				{
				}

				public IvtSamplingScriptFunction( ISetupContext context )
				: base( context, new MultiChannelPortScript(), new SmuSamplingScript(), new MultiChannelBiasScript(), new IvtSamplingMonitorScript(), new AdcScript(),
						new WaitTimeScript(), new MultiChannelSpguScript(), new SelectorSemiconductorRelayScript() )
				{
				}

				protected IvtSamplingScriptFunction( IvtSamplingScriptFunction x )
				: base( x )
				{
				}

				/// <summary>
				/// Reading builds a fresh Chunk from the current scripts; writing goes through
				/// SetChunk, which also re-links the scripts.
				/// </summary>
				public Chunk ChunkIO
				{
						get { return GetChunk(); }
						set { SetChunk( value ); }
				}

				[XmlIgnore]
				IMultiChannelPortScript IIvtSamplingScriptFunction.Port
				{
						get { return Port; }
				}

				/// <summary>
				/// The typed properties cast the inherited scripts to the concrete types that the
				/// public constructor supplies and that Chunk declares.
				/// </summary>
				[XmlIgnore]
				public new MultiChannelPortScript Port
				{
						get { return (MultiChannelPortScript)base.Port; }
				}

				[XmlIgnore]
				ISmuSamplingScript IIvtSamplingScriptFunction.Sampling
				{
						get { return Sampling; }
				}

				[XmlIgnore]
				public new SmuSamplingScript Sampling
				{
						get { return (SmuSamplingScript)base.Sampling; }
				}

				[XmlIgnore]
				IMultiChannelBiasScript IIvtSamplingScriptFunction.Bias
				{
						get { return Bias; }
				}

				[XmlIgnore]
				public new MultiChannelBiasScript Bias
				{
						get { return (MultiChannelBiasScript)base.Bias; }
				}

				[XmlIgnore]
				IIvtSamplingMonitorScript IIvtSamplingScriptFunction.Monitor
				{
						get { return Monitor; }
				}

				[XmlIgnore]
				public new IvtSamplingMonitorScript Monitor
				{
						get { return (IvtSamplingMonitorScript)base.Monitor; }
				}

				[XmlIgnore]
				IAdcScript IIvtSamplingScriptFunction.Adc
				{
						get { return Adc; }
				}

				[XmlIgnore]
				public new AdcScript Adc
				{
						get { return (AdcScript)base.Adc; }
				}

				[XmlIgnore]
				IWaitTimeScript IIvtSamplingScriptFunction.Wait
				{
						get { return Wait; }
				}

				[XmlIgnore]
				public new WaitTimeScript Wait
				{
						get { return (WaitTimeScript)base.Wait; }
				}

				[XmlIgnore]
				ISelectorSemiconductorRelayScript IIvtSamplingScriptFunction.SelectorRelay
				{
						get { return SelectorRelay; }
				}

				[XmlIgnore]
				public new SelectorSemiconductorRelayScript SelectorRelay
				{
						get { return (SelectorSemiconductorRelayScript)base.SelectorRelay; }
				}

				[XmlIgnore]
				IMultiChannelSpguScript IIvtSamplingScriptFunction.Spgu
				{
						get { return Spgu; }
				}

				[XmlIgnore]
				public new MultiChannelSpguScript Spgu
				{
						get { return (MultiChannelSpguScript)base.Spgu; }
				}

				public override object Clone()
				{
						return new IvtSamplingScriptFunction( this );
				}

				public void Inspect()
				{
				}

				/// <summary>
				/// Scripts are evaluated in a fixed order; SelectorRelay is evaluated before Spgu
				/// here, whereas Pack and Unpack handle Spgu before SelectorRelay.
				/// </summary>
				public void Evaluate( IScriptContext context )
				{
						Throw.ForNull( context );
						Port.Evaluate( context );
						Sampling.Evaluate( context );
						Bias.Evaluate( context );
						Monitor.Evaluate( context );
						Adc.Evaluate( context );
						Wait.Evaluate( context );
						SelectorRelay.Evaluate( context );
						Spgu.Evaluate( context );
				}

				public void Pack( IParameterPack package )
				{
						Port.Pack( package );
						Sampling.Pack( package );
						Bias.Pack( package );
						Monitor.Pack( package );
						Adc.Pack( package );
						Wait.Pack( package );
						Spgu.Pack( package );
						SelectorRelay.Pack( package );
				}

				public void Unpack( IParameterPack package )
				{
						Unpack( package, new TranslationSet() );
				}

				/// <summary>
				/// Only Port and Monitor receive the translations, so only their unit references
				/// pass through them; the other scripts unpack without them.
				/// </summary>
				public void Unpack( IParameterPack package, TranslationSet translations )
				{
						Port.Unpack( package, translations );
						Sampling.Unpack( package );
						Bias.Unpack( package );
						Monitor.Unpack( package, translations );
						Adc.Unpack( package );
						Wait.Unpack( package );
						Spgu.Unpack( package );
						SelectorRelay.Unpack( package );
				}

				private Chunk GetChunk()
				{
						Chunk chunk = new Chunk();
						chunk.Port = (MultiChannelPortScript)port;
						chunk.Sampling = (SmuSamplingScript)sampling;
						chunk.Bias = (MultiChannelBiasScript)bias;
						chunk.Monitor = (IvtSamplingMonitorScript)monitor;
						chunk.Adc = (AdcScript)adc;
						chunk.Wait = (WaitTimeScript)wait;
						// Spgu is read through the base property; the other parts come straight
						// from the inherited fields.
						chunk.Spgu = (MultiChannelSpguScript)base.Spgu;
						chunk.SelectorRelay = (SelectorSemiconductorRelayScript)selectorRelay;
						return chunk;
				}

				private void SetChunk( Chunk chunk )
				{
						Throw.ForNull( chunk );
						// Each part is replaced only when the chunk supplies it, so a partial
						// chunk keeps the current scripts for everything else.
						if ( chunk.Port != null )
								port = chunk.Port;
						if ( chunk.Sampling != null )
								sampling = chunk.Sampling;
						if ( chunk.Bias != null )
								bias = chunk.Bias;
						if ( chunk.Monitor != null )
								monitor = chunk.Monitor;
						if ( chunk.Adc != null )
								adc = chunk.Adc;
						if ( chunk.Wait != null )
								wait = chunk.Wait;
						if ( chunk.Spgu != null )
						{
								spgu = chunk.Spgu;
								// Bias may already have been replaced above, so the new SPGU
								// script is updated and aligned against the chunk's bias whenever
								// the chunk supplies both.
								spgu.UpdateUnit( bias );
								spgu.Align( bias );
						}
						if ( chunk.SelectorRelay != null )
								selectorRelay = chunk.SelectorRelay;

						// Links are rebuilt even for parts that were not replaced, so a replaced
						// monitor, sampling or SPGU script is tied to the current sampling, bias
						// or SPGU trigger.
						monitor.Associate( sampling );
						sampling.Associate( bias );
						spguTrigger.Associate( spgu );
				}

				private static IvtSamplingScriptFunction FabricateMinimum( ISetupContext context )
				{
						SmuDescriptorSet traces = SmuOutputModeFilter.Filter( context.Configuration.Map.GetSmuDescriptors(), IvtSamplingSmuChannelAssignment.OpMode.Set );
						IvtSamplingScriptFunction mmified = new IvtSamplingScriptFunction( context );
						// With no suitable SMU in the configuration, the function falls back to
						// virtual SMU 1, so the minimum function still has one unit.
						SmuDescriptor trace = traces.Count == 0 ? SmuDescriptor.CreateVirtual( 1 ) : traces[ 0 ];
						// The unit goes first in the port sequence and is then added to the bias
						// sequence.
						mmified.Port.Sequence.Insert( 0, trace );

						SmuIvBiasSetup setup = mmified.Bias.Sequence.Add( trace ) as SmuIvBiasSetup;
						// The added setup is configured only if it is an SmuIvBiasSetup: it is
						// fabricated for voltage output within the unit's output modes and marked
						// for sampling.
						if ( setup != null )
						{
								setup = SmuIvBiasSetupFabricator.Fabricate( setup, SmuOutputModeDescriptor.V, trace.Qualifier.OutputModes );
								setup.Bias.Sampling = true;
						}
						return mmified;
				}
		}
}
