/*
 * Configures a C-V sweep test. It holds a bound sweep script function and a channel definition,
 * and re-points the channel definition at that function with Define before each use. Evaluate,
 * Import and Export all call Define first, so the channels follow whatever function the binding
 * holds at that moment. Import and Export move the whole setup through one transport parameter
 * pack in a fixed order. After a measurement, AddChannelDataToInternalContext reshapes the flat
 * sample rows into vectors: the primary sweep source becomes one vector, the secondary sweep datum
 * gives one value per nested run, and every other datum gives one vector per nested run.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Agilent.B1500.Nls;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Instrumentation.Models;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest 
{
	[Guid("D550A2B5-780A-41d9-AEAF-44871D65F3DF")]
	[XmlRoot( "CvSweepTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class CvSweepTestSetup
		: PrimitiveTestSetup, ICvSweepTestSetup
	{
		// Aliases to setup members
		private CvSweepScriptFunction.Binding function;
		/// <summary>
		/// Tied to function.Bound through Define. FunctionBinding's setter can swap the binding
		/// without touching this field, so the members that use it call Define again first.
		/// </summary>
		private CvSweepChannelDefinition channelDefinition;   

		/// <summary>
		/// Builds the function from Setup.GlobalContext. The context constructor below builds it
		/// with CreateMinimum on the given context instead.
		/// </summary>
		public CvSweepTestSetup() 
			: base( new CvSweepTestSetupProfile() ) 
		{
			function = new CvSweepScriptFunction.Binding( new CvSweepScriptFunction( Setup.GlobalContext ) ) ;
			channelDefinition = new CvSweepChannelDefinition( Setup.GlobalContext, function.Bound ) ;
		}

		public CvSweepTestSetup( ISetupContext context )
			: base( new CvSweepTestSetupProfile() ) 
		{
			// Rejects a null context before it reaches CreateMinimum and the channel definition.
			Throw.ForNull( context ) ;

			function = new CvSweepScriptFunction.Binding
				( CvSweepScriptFunction.CreateMinimum( context ) ) ;

			channelDefinition = new CvSweepChannelDefinition
				( context, function.Bound ) ;
		}

		/// <summary>
		/// Clones both the function and the channel definition. It then rebinds the cloned channel
		/// definition to the cloned function, so without the Define call the copy's channels would
		/// still refer to x's function.
		/// </summary>
		protected CvSweepTestSetup( CvSweepTestSetup x ) 
			: base( x ) 
		{
			function = new CvSweepScriptFunction.Binding
				(( CvSweepScriptFunction ) x.function.Bound.Clone()) ;

			channelDefinition = ( CvSweepChannelDefinition ) x.channelDefinition.Clone() ;
			channelDefinition.Define( function.Bound ) ;
		} 
		#region IPrimitiveTestSetup properties

		[XmlIgnore]
		ICvSweepScriptFunction ICvSweepTestSetup.Function { get { return function.Bound ; } }

		[XmlIgnore]
		public CvSweepScriptFunction Function { get { return function.Bound ; } }

		/// <summary>
		/// The setter checks the value with Throw.ForNotBindable and replaces the binding. It does
		/// not re-define the channels; that happens when the ChannelDefinition getter, Evaluate,
		/// Import or Export next calls Define.
		/// </summary>
		public CvSweepScriptFunction.Binding FunctionBinding
		{
			get { return function ; }
			
			set
			{
				Throw.ForNotBindable( value ) ;
				function = value ;
			}
		}

		[XmlIgnore]
		ICvSweepChannelDefinition ICvSweepTestSetup.ChannelDefinition
		{
			// Each read calls Define, so the returned definition is rebound to the current
			// function.
			get { return channelDefinition.Define( function.Bound ) ; }
		}
 
		[XmlIgnore]
		IOptionalDataSymbolDefinition ICvSweepTestSetup.OptionalDataSymbolDefinition
		{
			get { return channelDefinition.OptDataSymDef ; }
		}

		/// <summary>
		/// Gets and replaces the optional data symbol definition that lives on the channel
		/// definition, not on this class.
		/// </summary>
		public CvSweepOptionalDataSymbolDefinition OptDataSymDefIO
		{
			get { return channelDefinition.OptDataSymDef ; }
			set { channelDefinition.OptDataSymDef = value; }
		}
	
		/// <summary>
		/// Passes the value through Verify.NotNull and stores a clone of it, so later changes to
		/// the caller's object do not reach this setup. OutputIO works the same way.
		/// </summary>
		public DataProcessDefinition DataProcessDefinitionIO
		{
			get { return dataProcessDefinition ; }
			
			set 
			{
				dataProcessDefinition = ( DataProcessDefinition ) 
				Verify.NotNull( value ).Clone() ;
			}
		}
		
		public OutputDefinition OutputIO
		{
			get { return output ; }

			set 
			{
				output = ( OutputDefinition ) Verify.NotNull( value ).Clone() ;
			}
		}

		protected override IMeasurementFunction BoundFunction
		{
			get { return function.Bound ; }
		}
	
		#endregion IPrimitiveTestSetup properties

		public override Object Clone()
		{
			return new CvSweepTestSetup( this ) ;
		}
		
		/// <summary>
		/// Presets the base members first, then the bound function against Setup.GlobalContext.
		/// </summary>
		public override void Preset()
		{ 
			base.Preset() ;

			( ( MeasurementFunction ) function.Bound ).Preset( Setup.GlobalContext ) ;
		}

		/// <summary>
		/// Channels are assigned in the script context before the function evaluates, and the
		/// output evaluates last.
		/// </summary>
		public override void Evaluate( IScriptContext context )
		{
			CvSweepScriptFunction sf = function.Bound ;
			channelDefinition.Define( sf ).AssignChannels( context ) ;
			sf.Evaluate( context ) ;
			output.Evaluate( context ) ;
		}

		/// <summary>
		/// The channel definition is unpacked before the function, so the channels exist when the
		/// function's unit keys are translated. Only NlsException and SystemException are wrapped
		/// in PackageImportFailureException with the package name; any other exception passes
		/// through unwrapped.
		/// </summary>
		public override void Import( Agilent.B1500.Transport.PrimitiveTestSetup package )
		{
			Throw.ForNull( package ) ;

			try
			{
				IParameterPack pack = package.CreateTestParameterPack() ;
				CvSweepScriptFunction sf = function.Bound ;
				channelDefinition.Define( sf ).Unpack( pack ) ;
				
				// The same bypass translation is registered for the Port.Unit and Monitor.Unit
				// keys. The bypass is disposed as soon as the function unpack ends.
				using( CvSweepChannelUnitBypass bypass = new CvSweepChannelUnitBypass( channelDefinition ) )
				{
					TranslationSet translation = new TranslationSet() ;				
					translation.Add( CvSweepTestSetupTransportTraits.Measurement.Port.Unit, bypass.Translation ) ;
					translation.Add( CvSweepTestSetupTransportTraits.Measurement.Monitor.Unit, bypass.Translation );
					sf.Unpack( pack, translation ) ;
				}

				// Port scripts are synced only after the function has been unpacked.
				channelDefinition.SyncPortScripts() ;
				dataProcessDefinition.Unpack( pack ) ;
				output.Unpack( pack ) ;
				autoAnalysis.Bound.Unpack( pack, "AutoAnalysis" ) ;
			}
			catch( NlsException ex )
			{ throw new PackageImportFailureException( package.Name, ex ) ; }
			catch( SystemException ex )
			{ throw new PackageImportFailureException( package.Name, ex ) ; }
		}
	
		/// <summary>
		/// Writes a new package named "C-V Sweep". Channels are assigned before they are packed,
		/// and the pack order is channels, function, data processing, output, then auto analysis.
		/// </summary>
		public override void Export( out Agilent.B1500.Transport.PrimitiveTestSetup package )
		{
			package = new Agilent.B1500.Transport.PrimitiveTestSetup( "C-V Sweep" ) ;

			IParameterPack pack = package.CreateTestParameterPack() ;

			CvSweepScriptFunction sf = function.Bound ;
			channelDefinition.Define( sf ).AssignChannels() ;
			channelDefinition.Pack( pack ) ;
			sf.Pack( pack ) ;
			dataProcessDefinition.Pack( pack ) ;
			output.Pack( pack ) ;
			autoAnalysis.Bound.Pack( pack, "AutoAnalysis" ) ;
		}

		/// <summary>
		/// Each channel adds its labels to one shared table, in index order.
		/// </summary>
		public override ResourceLabelTable CreateResourceLabels()
		{
			ResourceLabelTable labels = new ResourceLabelTable() ;		
			for( int i = 0; i < channelDefinition.Count; i++ )
				channelDefinition[ i ].PoolResourceLabel( labels ) ;

			return labels ;
		}

		/// <summary>
		/// A ChannelDefinitionException from channel assignment is swallowed, so the save still
		/// goes ahead. Any other exception propagates.
		/// </summary>
		protected override void OnSave()
		{
			base.OnSave() ;

			try
			{
				channelDefinition.AssignChannels() ;
			}
			catch( ChannelDefinitionException )
			{}
		}

		protected override void AssignChannels()
		{
			channelDefinition.AssignChannels() ;
		}

		/// <summary>
		/// The stream takes the function's data and the primary sweep's sample count.
		/// </summary>
		protected override TestDataStream CreateTestDataStream()
		{
			CvSweepScriptFunction f = function.Bound ;

			return new TestDataStream 
				(
					( ( MeasurementFunction ) f ).GetData(),
					f.Sweep.Primary.Sweep.SampleCount
				) ;
		}

		#region NaN Placeholders for retrieved data points
		/// <summary>
		/// NaN with an invalid qualifier. It fills positions where the chunk holds fewer rows than
		/// the sweep shape expects, and one static instance is shared by all of them.
		/// </summary>
		private static readonly IQualifiedDouble nan = 
			new FullScaleQualifiedDouble( Double.NaN, new InvalidValidityQualifier() ) ;		
		#endregion NaN Placeholders for retrieved data points

		/// <summary>
		/// Descriptors found in mask are skipped. Example: with firstRunSize 3, nestedRunCount 2
		/// and 5 rows, the source column becomes [r0,r1,r2], the secondary datum becomes [r0],[r3],
		/// and any other column becomes [r0,r1,r2],[r3,r4,nan].
		/// </summary>
		protected override void AddChannelDataToInternalContext( TestDataChunk chunk, DatumDescriptorSet mask )
		{
			CvSweepScriptFunction function = this.function.Bound ;
			// firstRunSize is the primary sweep's sample count. nestedRunCount is the count of the
			// secondary sweep's sequence, cast to SetupSequence.
			int firstRunSize = function.Sweep.Primary.Sweep.SampleCount 
				, nestedRunCount = ( ( SetupSequence ) function.Sweep.Secondary.Sweep.Sequence ).Count
				, nSamples ;
		
			string srcName = function.Sweep.Primary.Sweep.SrcDatumName
				, channelName = function.Sweep.Secondary.Sweep.DatumName 
				;

			for( int j = 0; j < chunk.Data.Count; j++ )
			{		
				DatumDescriptor dd =  chunk.Data[ j ] ;	

				if( mask.IndexOf( dd ) >= 0 )
					continue ;

				// The primary source values are stored once, as a single vector of firstRunSize
				// entries, created with the flags false, true.
				if( dd.Name == srcName )
				{		
					IQualifiedDouble[][] vectors = new IQualifiedDouble[ 1 ][] ;
					IQualifiedDouble[] vector = vectors[ 0 ] = new IQualifiedDouble[ firstRunSize ] ;
					nSamples = chunk.DataSamples.Length ; 
					
					for( int k = 0; k < vector.Length; k++ )
 						vector[ k ] = k < nSamples ?
							chunk.DataSamples[ k ][ j ] : nan ;

					VectorDataType vdt = new VectorDataType( new QualifiedDoubleVectorCollection( vectors ), false, true ) ;
					internalContext.Add( new Constant( dd.Name, vdt ) ) ;
					AddNamedVector( dd, vdt ) ;
				}
				else if( dd.Name == channelName )
				{
					// Takes the row at the start of each nested run (skip2 = i * firstRunSize),
					// giving one single-value vector per run, created with the flags true, false.
					IQualifiedDouble[][] vectors = new IQualifiedDouble[ nestedRunCount ][] ;
					int skip2 = 0, totalSamples = chunk.DataSamples.Length ;

					for( int i = 0; i < vectors.Length; i++, skip2 += firstRunSize )
						vectors[ i ] = new IQualifiedDouble[] { skip2 < totalSamples ? chunk.DataSamples[ skip2 ][ j ] : nan } ;
					
					VectorDataType vdt = new VectorDataType( new QualifiedDoubleVectorCollection( vectors ), true, false ) ;
					internalContext.Add( new Constant( dd.Name, vdt ) ) ;
					AddNamedVector( dd, vdt ) ;
				}
				else
				{
					// Row index i * firstRunSize + k maps run i, point k onto the flat sample
					// rows.
					IQualifiedDouble[][] vectors = new IQualifiedDouble[ nestedRunCount ][] ;
					int totalSamples = chunk.DataSamples.Length ;

					for( int i = 0; i < vectors.Length; i++ )
					{
						IQualifiedDouble[] vector = vectors[ i ] = new IQualifiedDouble[ firstRunSize ] ;

						for( int k = 0; k < vector.Length; k++ )
						{
							int index = i * firstRunSize + k ;
							vector[ k ] = index < totalSamples ? chunk.DataSamples[ index ][ j ] : nan ;
						}
					}

					VectorDataType vdt = new VectorDataType( new QualifiedDoubleVectorCollection( vectors ) ) ;
					internalContext.Add( new Constant( dd.Name, vdt ) ) ;
					AddNamedVector( dd, vdt ) ;
				}    
			}
		}

		/// <summary>
		/// Clears the second-variable name and values, and does not call the base.
		/// </summary>
		public override void GetSetupInfo( ref SetupInfo info )
		{
			info.Var2Name = "";
			info.Var2Values = null;
		}
	}
}
