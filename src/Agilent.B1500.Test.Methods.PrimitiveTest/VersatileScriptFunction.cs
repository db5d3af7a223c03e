/*
 * Bundles four script parts into one setup function: a multi-channel port script, a procedure
 * script, a monitor script and a selector relay script, handed to VersatileSetupFunctionBase at
 * construction. Evaluate, Pack and Unpack pass through the four parts in the same fixed order:
 * port, procedure, monitor, selector relay. ChunkIO exposes the same parts as a Chunk for XML
 * serialization. On set, only non-null parts replace the current ones, and a replaced monitor is
 * re-associated with whatever port is held at that moment. The typed properties cast the
 * base-class values back to their concrete script types.
 */
#region Using Directives

using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

using System.Runtime.InteropServices;
using System.Xml.Serialization;

#endregion Using Directives

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Serialized under the "VersatileScriptFunction" root, so XML written by one instance must
	/// keep the same element names to load back.
	/// </summary>
	[FunctionModule( typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false )]
	[Guid("AE26B87D-F861-449f-8B89-7F0A140342EE")]
	[XmlRoot( "VersatileScriptFunction", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public class VersatileScriptFunction : VersatileSetupFunctionBase, IVersatileScriptFunction
	{
		#region  Public Methods -      Factory

		/// <summary>
		/// Throws on a null context before construction, so a bad argument never yields a
		/// half-built function.
		/// </summary>
		public static VersatileScriptFunction CreateMinimum( ISetupContext context )
		{
			Throw.ForNull( context );
			return FabricateMinimum( context );
		}

		#endregion  Public Methods -      Factory

		#region  Public Methods -      Construction

		/// <summary>
		/// Gives XmlSerializer the public parameterless constructor it needs, and falls back to
		/// Setup.GlobalContext for the context.
		/// </summary>
		public VersatileScriptFunction()
			: this( Setup.GlobalContext )
		{ }

		/// <summary>
		/// Each new instance starts with freshly constructed default scripts for all four parts;
		/// none are shared with another function.
		/// </summary>
		public VersatileScriptFunction( ISetupContext context )
			: base( context, new MultiChannelPortScript(), new VersatileProcedureScript(),
			        new VersatileMonitorScript(), new SelectorSemiconductorRelayScript() )
		{ }

		/// <summary>
		/// Used only by Clone; copying of the parts is left to the base copy constructor.
		/// </summary>
		protected VersatileScriptFunction( VersatileScriptFunction x )
			: base( x )
		{ }

		#endregion  Public Methods -      Construction

		#region  Public Properties -   1. Value

		/// <summary>
		/// The getter builds a new Chunk on every read, and the setter goes through SetChunk, so
		/// partial chunks are allowed.
		/// </summary>
		public Chunk ChunkIO
		{
			get { return GetChunk(); }
			set { SetChunk( value ); }
		}

		#endregion  Public Properties -   1. Value

		#region  Public Properties -   2. Setting

		#region  Public Properties -   2.2 IVersatileScriptFunction

		/// <summary>
		/// The explicit interface members return the typed public properties, so interface callers
		/// and direct callers reach the same objects.
		/// </summary>
		[XmlIgnore]
		IMultiChannelPortScript IVersatileScriptFunction.Port
		{
			get { return Port; }
		}

		[XmlIgnore]
		public new MultiChannelPortScript Port
		{
			// The cast holds because the constructor supplies a MultiChannelPortScript and
			// SetChunk only assigns values already typed as one.
			get { return (MultiChannelPortScript)base.Port; }
		}

		[XmlIgnore]
		IVersatileProcedureScript IVersatileScriptFunction.Procedure
		{
			get { return Procedure; }
		}

		[XmlIgnore]
		public new VersatileProcedureScript Procedure
		{
			get { return (VersatileProcedureScript)base.Procedure; }
		}

		[XmlIgnore]
		IVersatileMonitorScript IVersatileScriptFunction.Monitor
		{
			get { return Monitor; }
		}

		[XmlIgnore]
		public new VersatileMonitorScript Monitor
		{
			get { return (VersatileMonitorScript)base.Monitor; }
		}

		[XmlIgnore]
		ISelectorSemiconductorRelayScript IVersatileScriptFunction.SelectorRelay
		{
			get { return SelectorRelay; }
		}

		[XmlIgnore]
		public new SelectorSemiconductorRelayScript SelectorRelay
		{
			get { return (SelectorSemiconductorRelayScript)base.SelectorRelay; }
		}

		#endregion  Public Properties -   2.2 IVersatileScriptFunction

		#endregion  Public Properties -   2. Setting

		#region  Public Methods

		#region  Public Methods -      System.ICloneable

		/// <summary>
		/// Goes through the copy constructor so the clone keeps the concrete type rather than the
		/// base type.
		/// </summary>
		public override object Clone()
		{
			return new VersatileScriptFunction( this );
		}

		#endregion  Public Methods -      System.ICloneable

		#region  Public Methods -      IScript

		/// <summary>
		/// Parts are evaluated in order; if one throws, the later parts are not evaluated.
		/// </summary>
		public void Evaluate( IScriptContext context )
		{
			Throw.ForNull( context );

			Port.Evaluate( context );
			Procedure.Evaluate( context );
			Monitor.Evaluate( context );
			SelectorRelay.Evaluate( context );
		}

		#endregion  Public Methods -      IScript

		#region  Public Methods -      IPackable

		/// <summary>
		/// All four parts write into the same package in a fixed order, and Unpack reads them back
		/// in that same order.
		/// </summary>
		public void Pack( IParameterPack package )
		{
			Port.Pack( package );
			Procedure.Pack( package );
			Monitor.Pack( package );
			SelectorRelay.Pack( package );
		}

		public void Unpack( IParameterPack package )
		{
			Port.Unpack( package );
			Procedure.Unpack( package );
			Monitor.Unpack( package );
			SelectorRelay.Unpack( package );
		}

		#endregion  Public Methods -      IPackable

		#endregion  Public Methods

		#region  Private Methods

		/// <summary>
		/// Reads the shared fields directly and casts them; the Chunk holds the live script
		/// objects, so changes made through it affect this function.
		/// </summary>
		private Chunk GetChunk()
		{
			Chunk chunk = new Chunk();

			chunk.Port = (MultiChannelPortScript)port;
			chunk.Procedure = (VersatileProcedureScript)procedure;
			chunk.Monitor = (VersatileMonitorScript)monitor;
			chunk.SelectorRelay = (SelectorSemiconductorRelayScript)selectorRelay;
			return chunk;
		}

		/// <summary>
		/// A null chunk throws, and a null member keeps the current part. Port is replaced before
		/// Monitor, so a chunk carrying both binds the new monitor to the new port. A chunk
		/// carrying only Port leaves the existing monitor un-reassociated.
		/// </summary>
		private void SetChunk( Chunk chunk )
		{
			Throw.ForNull( chunk );

			if ( chunk.Port != null )
				port = chunk.Port;
			if ( chunk.Procedure != null )
				procedure = chunk.Procedure;
			if ( chunk.Monitor != null )
			{
				monitor = chunk.Monitor;
				monitor.Associate( port );
			}
			if ( chunk.SelectorRelay != null )
				selectorRelay = chunk.SelectorRelay;
		}

		/// <summary>
		/// Adds nothing beyond the constructor, so the "minimum" function is just the default four
		/// scripts.
		/// </summary>
		private static VersatileScriptFunction FabricateMinimum( ISetupContext context )
		{
			VersatileScriptFunction function = new VersatileScriptFunction( context );

			return function;
		}

		#endregion  Private Methods

		#region  Public Type

		/// <summary>
		/// Typed view of the base binding; Bound casts the base target back to
		/// VersatileScriptFunction.
		/// </summary>
		[XmlRoot( "Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.VersatileScriptFunction" )]
		public class Binding : VersatileSetupFunctionBase.Binding
		{
			public Binding()
			{ }

			public Binding( VersatileScriptFunction target )
				: base( target )
			{ }

			protected Binding( Binding x )
				: base( x )
			{ }

			public new VersatileScriptFunction Bound
			{
				get { return (VersatileScriptFunction)base.Bound; }
			}

			/// <summary>
			/// Returns a new Binding via the copy constructor, typed as the base binding for the
			/// override.
			/// </summary>
			public override MeasurementFunction.Binding Clone()
			{
				return new Binding( this );
			}
		}

		/// <summary>
		/// Uses public fields so XmlSerializer writes each part as an element; a missing element
		/// stays null, which SetChunk reads as "keep current".
		/// </summary>
		[XmlRoot( "Chunk", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.VersatileScriptFunction" )]
		public class Chunk
		{
			public MultiChannelPortScript Port;
			public VersatileProcedureScript Procedure;
			public VersatileMonitorScript Monitor;
			public SelectorSemiconductorRelayScript SelectorRelay;
		}

		#endregion  Public Type
	}
}
