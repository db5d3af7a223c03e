/*
 * Adapts an SPGU port script to VersatileChannelAssignment, mirroring the SMU assignment without
 * data names. The unit is either a parsed SpguDescriptor or unparsed text held in unitScript.
 * RecallUnit and SyncPortScript copy unit and script between the port and the assignment. Pack and
 * Unpack move them as "Channel.Unit". Selectable units come from a replaceable SpguQuery that
 * defaults to a one-element set of the current unit.
 */
#region Using Directives

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

using System;

#endregion Using Directives

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class VersatileSpguChannelAssignment : VersatileChannelAssignment
	{
		#region  Delegate Types

		/// <summary>
		/// Maps a unit to the set of candidate units that Verify(value) searches.
		/// </summary>
		public delegate SpguDescriptorSet SpguQuery( SpguDescriptor unit );

		#endregion  Delegate Types

		#region  Private Declarations

		private SpguPortScript port;
		private SpguQuery querySpgus;

		#endregion Private Declarations

		#region  Public Methods -      Construction

		/// <summary>
		/// Null checks in the argument list let Throw.ForNull report a null port. Both names are
		/// passed as empty because this assignment never carries any.
		/// </summary>
		public VersatileSpguChannelAssignment( SpguPortScript port )
			: base( port == null ? null : port.SpguDscr,
			  port == null ? string.Empty : port.SpguDscrScript,
			  string.Empty,
			  string.Empty )
		{
			Throw.ForNull( port );
			this.port = port;
			querySpgus = Fallback;
		}

		/// <summary>
		/// Clones the port so the copy never shares it, then re-reads unit and script from the
		/// clone. The query resets to Fallback.
		/// </summary>
		protected VersatileSpguChannelAssignment( VersatileSpguChannelAssignment x )
			: base( x )
		{
			port = (SpguPortScript)x.port.Clone();
			unit = port.SpguDscr;
			unitScript = port.SpguDscrScript;
			querySpgus = Fallback;
		}

		#endregion  Public Methods -      Construction

		#region  Public Properties -   1. Value

		public override ChannelUnitPortSetup Port
		{
			get { return port; }
		}

		public SpguDescriptor SpguUnit
		{
			get { return (SpguDescriptor)unit; }
			set { Unit = value; }
		}

		/// <summary>
		/// With Fallback, this yields only SpguUnit.
		/// </summary>
		public override IResourceDescriptorSet Units
		{
			get
			{
				return querySpgus( SpguUnit );
			}
		}

		/// <summary>
		/// The getter is always empty. The setter stores nothing: null throws via Throw.ForNull,
		/// and any non-empty string, even whitespace, throws ArgumentException.
		/// </summary>
		public override string IName
		{
			get { return string.Empty; }
			set
			{
				Throw.ForNull( value );
				if ( value != string.Empty )
					throw new ArgumentException();
			}
		}

		public override string VName
		{
			get { return string.Empty; }
			set
			{
				Throw.ForNull( value );
				if ( value != string.Empty )
					throw new ArgumentException();
			}
		}

		#endregion  Public Properties -   1. Value

		#region  Public Methods - ICloneable

		public override object Clone()
		{
			return new VersatileSpguChannelAssignment( this );
		}

		#endregion Public Methods - ICloneable

		#region  Public Methods -      IVersatileChannelAssignment

		public void SetSpguQuery( SpguQuery unitQuery )
		{
			Throw.ForNull( unitQuery );
			querySpgus = unitQuery;
		}

		/// <summary>
		/// Both names are always empty, so there is nothing to compare.
		/// </summary>
		public override void Verify()
		{
		}

		public override void RecallUnit()
		{
			unit = port.SpguDscr;
			unitScript = port.SpguDscrScript;
		}

		/// <summary>
		/// Converts a script unit into a virtual descriptor; there are no names to write
		/// afterwards.
		/// </summary>
		public override void SymbolizeUnit()
		{
			if ( unitScript != null )
				unit = SpguDescriptor.CreateVirtual( SpguUnit, unitScript );
		}

		public override void SyncPortScript()
		{
			port.SpguDscr = SpguUnit;
			port.SpguDscrScript = unitScript;
		}

		#endregion  Public Methods -      IVersatileChannelAssignment

		#region  Public Methods -      Transport.IPackable

		/// <summary>
		/// Writes script text if present, otherwise the descriptor's ToString, at the given index.
		/// </summary>
		public override void Pack( IParameterPack package, int index )
		{
			Throw.ForNull( package );

			base.Pack( package, index );
			package.AddParameter( "Channel.Unit", index, port.SpguDscrScript == null ? port.SpguDscr.ToString() : port.SpguDscrScript );
		}

		/// <summary>
		/// A missing "Channel.Unit" leaves the unit as is. Otherwise only the parsed descriptor is
		/// pushed to the port, and the base parameters follow.
		/// </summary>
		public override VersatileChannelAssignment Unpack( IParameterPack package, int index )
		{
			Throw.ForNull( package );

			Parameter parameter;

			if ( ( parameter = package.Parameters["Channel.Unit", index] ) != null )
			{
				string uti = null;
	
				parameter.GetValue( ref uti );
				ParseAsUnit( uti );
				port.SpguDscr = SpguUnit;
			}
			base.Unpack( package, index );
			return this;
		}

		#endregion  Public Methods -      Transport.IPackable

		#region  Protected Methods

		protected override void SymbolizeUnitDescriptor()
		{
			if ( unitScript != null )
				unit = SpguDescriptor.CreateVirtual( SpguUnit, unitScript );
		}

		/// <summary>
		/// Empty because there are no names to write.
		/// </summary>
		protected override void OverwriteUnitIvName()
		{ }

		/// <summary>
		/// Returns the set's own element equal to value; throws ArgumentException when the port's
		/// candidate set lacks it.
		/// </summary>
		protected override ResourceDescriptor Verify( IResourceDescriptor value )
		{
			Throw.ForNull( value );

			SpguDescriptorSet units = querySpgus( port.SpguDscr );

			int index = ( (ResourceDescriptorSetBase)units ).IndexOf( (IDescriptor)value );

			if ( index < 0 )
				throw new ArgumentException();
			return units[index];
		}

		protected override void SetUnitScript( string value )
		{
			try
			{
				SetUnit( SpguDescriptor.Parse( value ) );
			}
			catch ( ArgumentException )
			{
				unitScript = value;
			}
		}

		/// <summary>
		/// Any non-SPGU or non-descriptor result is rethrown as NonSpguDescriptorScriptException
		/// with the expression.
		/// </summary>
		protected override ResourceDescriptor EvaluateUnitScript( IScriptContext context )
		{
			try
			{
				SpguDescriptor descriptor = base.EvaluateUnitScript( context ) as SpguDescriptor;

				if ( descriptor == null )
					throw new NonSpguDescriptorScriptException( unitScript );
				return descriptor;
			}
			catch ( NonResourceDescriptorScriptException e )
			{
				throw new NonSpguDescriptorScriptException( e.Expression );
			}
		}

		/// <summary>
		/// A successful parse clears the script; a failed parse keeps the old unit and stores the
		/// text.
		/// </summary>
		protected override void ParseAsUnit( string value )
		{
			try
			{
				unit = SpguDescriptor.Parse( value );
				unitScript = null;
			}
			catch ( ArgumentException )
			{
				unitScript = value;
			}
		}

		#endregion  Protected Methods

		#region  Private Methods

		private static SpguDescriptorSet Fallback( SpguDescriptor unit )
		{
			return new SpguDescriptorSet( new SpguDescriptor[1]{ unit } );
		}

		#endregion  Private Methods
	}
}
