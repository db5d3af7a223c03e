/*
 * Adapts an SMU port script to VersatileChannelAssignment. The unit is either a concrete
 * SmuDescriptor or, when the text does not parse, a script kept in unitScript. RecallUnit copies
 * from the port into the assignment and SyncPortScript copies back. Pack writes the port's script,
 * or its descriptor text, as "Channel.Unit"; Unpack parses that text and pushes the descriptor to
 * the port. Selectable units come from a replaceable SmuQuery delegate. The current and voltage
 * data names fall back to the descriptor's own names while empty.
 */
#region Using Directives

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

using System;

using D = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SpaSmuDescriptor;

#endregion Using Directives

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class VersatileSmuChannelAssignment : VersatileChannelAssignment
	{
		#region  Delegate Types

		/// <summary>
		/// Maps a unit to the set of units it may be exchanged for; Verify(value) looks candidates
		/// up in this set.
		/// </summary>
		public delegate SmuDescriptorSet SmuQuery( SmuDescriptor unit );

		#endregion  Delegate Types

		#region  Private Declarations

		private SmuPortScript port;
		/// <summary>
		/// Never null: both constructors set Fallback, and SetSmuQuery rejects null.
		/// </summary>
		private SmuQuery querySmus;

		#endregion Private Declarations

		#region  Public Methods -      Construction

		/// <summary>
		/// Each base argument checks for null so a null port reaches Throw.ForNull in the body
		/// instead of failing in the argument list. The names are read through the D cast, so the
		/// port's descriptor must be a D.
		/// </summary>
		public VersatileSmuChannelAssignment( SmuPortScript port )
			: base
			( port == null ? null : port.SmuDscr,
			  port == null ? string.Empty : port.SmuDscrScript,
			  port == null ? string.Empty : ( (D)port.SmuDscr ).IName,
			  port == null ? string.Empty : ( (D)port.SmuDscr ).VName )
		{
			Throw.ForNull( port );
			this.port = port;
			querySmus = Fallback;
		}

		/// <summary>
		/// Clones the port and re-reads unit and script from the clone, so the copy never shares
		/// the original's port. The query delegate is reset to Fallback, not copied.
		/// </summary>
		protected VersatileSmuChannelAssignment( VersatileSmuChannelAssignment x )
			: base( x )
		{
			port = (SmuPortScript)x.port.Clone();
			unit = port.SmuDscr;
			unitScript = port.SmuDscrScript;
			querySmus = Fallback;
		}

		#endregion  Public Methods -      Construction

		#region  Public Properties -   1. Value

		public override ChannelUnitPortSetup Port
		{
			get { return port; }
		}

		public SmuDescriptor SmuUnit
		{
			get { return (SmuDescriptor)unit; }
			set { Unit = value; }
		}

		/// <summary>
		/// With the default Fallback, this is a one-element set holding just SmuUnit.
		/// </summary>
		public override IResourceDescriptorSet Units
		{
			get { return querySmus( SmuUnit ); }
		}

		/// <summary>
		/// An empty stored name is filled from the descriptor and cached, so later descriptor
		/// renames are not seen until the name is cleared again. The setter turns null into empty
		/// and trims, so "  Id " is stored as "Id"; a non-empty value must pass the label check,
		/// and empty restores the fallback.
		/// </summary>
		public override string IName
		{
			get
			{
				if ( iName.Length <= 0 )
					return iName = ( (D)SmuUnit ).IName;
				return iName;
			}
			set
			{
				value = value == null ? string.Empty : value.Trim();
				if ( value != string.Empty )
					IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
				iName = value;
			}
		}

		public override string VName
		{
			get
			{
				if ( vName.Length <= 0 )
					return vName = ( (D)SmuUnit ).VName;
				return vName;
			}
			set
			{
				value = value == null ? string.Empty : value.Trim();
				if ( value != string.Empty )
					IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
				vName = value;
			}
		}

		#endregion  Public Properties -   1. Value

		#region  Public Methods - ICloneable

		public override object Clone()
		{
			return new VersatileSmuChannelAssignment( this );
		}

		#endregion Public Methods - ICloneable

		#region  Public Methods -      IVersatileChannelAssignment

		public void SetSmuQuery( SmuQuery unitQuery )
		{
			Throw.ForNull( unitQuery );
			querySmus = unitQuery;
		}

		/// <summary>
		/// Throws when both names match, for example when both are set to "X".
		/// </summary>
		public override void Verify()
		{
			if ( IName == VName )
				throw new DuplicateChannelDataNameException( IName );
		}

		public override void RecallUnit()
		{
			unit = port.SmuDscr;
			unitScript = port.SmuDscrScript;
		}

		/// <summary>
		/// A script unit is replaced by a virtual descriptor built from the current unit and the
		/// script text; the user names are then written into the descriptor.
		/// </summary>
		public override void SymbolizeUnit()
		{
			if ( unitScript != null )
				unit = SmuDescriptor.CreateVirtual( SmuUnit, unitScript );
			OverwriteUnitIvName();
		}

		public override void SyncPortScript()
		{
			port.SmuDscr = SmuUnit;
			port.SmuDscrScript = unitScript;
		}

		#endregion  Public Methods -      IVersatileChannelAssignment

		#region  Public Methods -      Transport.IPackable

		/// <summary>
		/// Writes the script text when one exists, otherwise the descriptor's ToString, at the same
		/// index as the base parameters.
		/// </summary>
		public override void Pack( IParameterPack package, int index )
		{
			Throw.ForNull( package );

			base.Pack( package, index );
			package.AddParameter( "Channel.Unit", index, port.SmuDscrScript == null ? port.SmuDscr.ToString() : port.SmuDscrScript );
		}

		/// <summary>
		/// Without a "Channel.Unit" parameter, the unit is untouched. Otherwise the text is parsed
		/// and only the descriptor is pushed to the port, while script text stays in unitScript.
		/// The base parameters are read afterwards.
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
				port.SmuDscr = SmuUnit;
			}
			base.Unpack( package, index );
			return this;
		}

		#endregion  Public Methods -      Transport.IPackable

		#region  Protected Methods

		protected override void SymbolizeUnitDescriptor()
		{
			if ( unitScript != null )
				unit = SmuDescriptor.CreateVirtual( SmuUnit, unitScript );
		}

		/// <summary>
		/// Looks the value up in the set queried for the port's current descriptor. If it is
		/// absent, an ArgumentException is thrown; if found, the set's own element is returned
		/// rather than the argument.
		/// </summary>
		protected override ResourceDescriptor Verify( IResourceDescriptor value )
		{
			Throw.ForNull( value );

			SmuDescriptorSet units = querySmus( port.SmuDscr );

			int index = ( (ResourceDescriptorSetBase)units ).IndexOf( (IDescriptor)value );

			if ( index < 0 )
				throw new ArgumentException();
			return units[index];
		}

		/// <summary>
		/// Text that parses goes through SetUnit; text that does not parse is kept as script.
		/// </summary>
		protected override void SetUnitScript( string value )
		{
			try
			{
				SetUnit( SmuDescriptor.Parse( value ) );
			}
			catch ( ArgumentException )
			{
				unitScript = value;
			}
		}

		/// <summary>
		/// A result that is not an SmuDescriptor, and the base's non-descriptor exception, both
		/// surface as NonSmuDescriptorScriptException carrying the expression.
		/// </summary>
		protected override ResourceDescriptor EvaluateUnitScript( IScriptContext context )
		{
			try
			{
				SmuDescriptor descriptor = base.EvaluateUnitScript( context ) as SmuDescriptor;

				if ( descriptor == null )
					throw new NonSmuDescriptorScriptException( unitScript );
				return descriptor;
			}
			catch ( NonResourceDescriptorScriptException e )
			{
				throw new NonSmuDescriptorScriptException( e.Expression );
			}
		}

		/// <summary>
		/// Only non-empty names overwrite the descriptor, so an empty name leaves the descriptor's
		/// own name in place.
		/// </summary>
		protected override void OverwriteUnitIvName()
		{
			if ( iName.Length > 0 )
				( (D)SmuUnit ).IName = iName;
			if ( vName.Length > 0 )
				( (D)SmuUnit ).VName = vName;
		}

		/// <summary>
		/// On success, clears unitScript so the parsed descriptor is used; on failure, keeps the
		/// previous unit and stores the text as script.
		/// </summary>
		protected override void ParseAsUnit( string value )
		{
			try
			{
				unit = SmuDescriptor.Parse( value );
				unitScript = null;
			}
			catch ( ArgumentException )
			{
				unitScript = value;
			}
		}

		#endregion  Protected Methods

		#region  Private Methods

		/// <summary>
		/// The default query offers only the given unit itself.
		/// </summary>
		private static SmuDescriptorSet Fallback( SmuDescriptor unit )
		{
			return new SmuDescriptorSet( new SmuDescriptor[1]{ unit } );
		}

		#endregion  Private Methods
	}
}
