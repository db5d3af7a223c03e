/*
 * Represents one SPGU output channel in a multi-channel I/V sweep, backed by a SpguPortScript. The
 * port holds the SPGU descriptor and its script text. The inherited unit and unitScript fields
 * hold this assignment's working copy. RecallUnit copies port to working copy and SyncPortScript
 * copies back, while Unpack also writes a parsed unit into the port. A replaceable SpguQuery
 * delegate decides which SPGUs are valid; by default it answers only the given unit. The SPGU
 * channel has no current name and no functions, and its modes come from the nested OpMode set.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Std = Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{

  ///<summary>A SPGU channel assignment for MultiChannelIvSweep.</summary>
  /// <remarks>Holds not only SPGU answered descriptive.</remarks>
  public class MultiChannelIvSweepSpguChannelAssignment: MultiChannelIvSweepChannelAssignment,
    IMultiChannelIvSweepSpguChannelAssignment {
    private SpguPortScript port;
    private SpguQuery querySpgus;

    // Throws ArgumentNullException:
    //  port==null
    public MultiChannelIvSweepSpguChannelAssignment( SpguPortScript port )
     : base( (ResourceDescriptor) port?.SpguDscr, port==null? string.Empty: port.SpguDscrScript, string.Empty,
       port==null? string.Empty: port.SpguDscr.VName, OpMode.VPulse ) {
      // The base call above uses null-safe expressions so a null port reaches this check instead
      // of failing inside the base constructor.
      Throw.ForNull( port );
      this.port=port;
      // Until SetSpguQuery is called, Units and Verify only accept the SPGU currently held.
      querySpgus=Fallback;
    }

    protected MultiChannelIvSweepSpguChannelAssignment( MultiChannelIvSweepSpguChannelAssignment x )
     : base( x ) {
      // The port is cloned so the copy and the original never share a SpguPortScript; unit and
      // unitScript are then re-read from the clone.
      port=(SpguPortScript) x.port.Clone();
      // A custom query set on the source is not carried over; the copy starts again with Fallback.
      querySpgus=Fallback;
      unit=port.SpguDscr;
      unitScript=port.SpguDscrScript;
    }

    public override ChannelUnitPortSetup Port {
      get { return port; }
    }

    public SpguDescriptor SpguUnit {
      get { return (SpguDescriptor) unit; }
      set { unit=value; }
    }

    public override IResourceDescriptorSet Units {
      // Queries with the current unit, so with Fallback the set holds exactly SpguUnit.
      get { return querySpgus( SpguUnit ); }
    }

    public override string IName {
      // An SPGU channel has no current name; reads always give an empty string and writes are
      // ignored.
      get { return string.Empty; }
      set { }
    }

    // Throws ScriptException:
    //  VName is nonnull, IName is nonnull and they overlap
    public override string VName {
      get {
        // When no voltage name is set, the unit's name is read once and cached in vName.
        if ( vName.Length>0 )
          return vName;
        else
          return vName=SpguUnit.VName;
      }
      set { SetVName( value ); }
    }

    public override IDescriptorSet Modes {
      get { return OpMode.Set; }
    }

    public override IDescriptor Function {
      // An SPGU channel offers no function choice, so a fresh empty descriptor is returned and
      // writes are ignored.
      get { return new Descriptor(); }
      set { }
    }

    public override IDescriptorSet Functions {
      get { return new DescriptorSet(); }
    }

    public override object Clone() {
      return new MultiChannelIvSweepSpguChannelAssignment( this );
    }

    // Throws DuplicateChannelDataNameException:
    //  VName==IName
    public override void Verify() {
      // IName is always empty here, so this throws only when VName also resolves to an empty
      // string.
      if ( IName==VName )
        throw new DuplicateChannelDataNameException( IName );
    }

    public override void VerifyConsistency() { }

    public override void SymbolizeUnit() {
      // With a script pending, the unit is replaced by a virtual descriptor built from the current
      // unit and that script; the voltage name is then pushed into the unit.
      if ( unitScript!=null )
        unit=SpguDescriptor.CreateVirtual( SpguUnit, unitScript );
      OverwriteUnitIvName();
    }

    public override void RecallUnit() {
      unit=port.SpguDscr;
      unitScript=port.SpguDscrScript;
    }

    // set unit and unitScript to port
    public override void SyncPortScript() {
      port.SpguDscr=SpguUnit;
      port.SpguDscrScript=unitScript;
    }

    // Throws ArgumentNullException:
    //  package==null
    // Throws ArgumentException:
    //  at least one parameter name already exists
    public override void Pack( IParameterPack package, int index ) {
      // Writes the script text if the port has one, otherwise the descriptor's string form, under
      // the same "Channel.Unit" name that Unpack reads.
      Throw.ForNull( package );
      package.AddParameter( "Channel.Unit", index,
        port.SpguDscrScript==null?
        ( (ResourceDescriptor) port.SpguDscr).ToString() :
        port.SpguDscrScript );
      base.Pack( package, index );
    }

    // Throws ArgumentNullException:
    //  package==null
    public override MultiChannelIvSweepChannelAssignment Unpack( IParameterPack package, int index ) {
      Throw.ForNull( package );
      Parameter par;

      if ( ( par=package.Parameters["Channel.Unit", index] )!=null ) {
        string val=null;  par.GetValue( ref val );
        // If the text is not a plain SPGU descriptor, the unit stays unchanged and the text is
        // kept as unitScript, so the port receives the previous unit.
        ParseAsUnit( val );
        port.SpguDscr=SpguUnit;
      }

      base.Unpack( package, index );
      return this;
    }

    public void SetSpguQuery( SpguQuery unitQuery ) {
      Throw.ForNull( unitQuery );
      querySpgus=unitQuery;
    }

    // Throws ArgumentException:
    //  value is not contained by SPGUs answered by querySpgus
    protected override ResourceDescriptor Verify( IResourceDescriptor value ) {
      Throw.ForNull( value );
      // Checks against the SPGUs answered for the port's unit and returns the set's own element
      // rather than the passed instance.
      var answered=querySpgus( port.SpguDscr );
      var i=answered.IndexOf( value );
      if ( i<0 )
        throw new ArgumentException();
      return answered[i];
    }

    protected override void SetUnitScript( string value ) {
      try {
        SetUnit( SpguDescriptor.Parse( value ) );
      } catch ( ArgumentException ) {
        unitScript=value;
      }
    }

    protected override void OverwriteUnitIvName() {
      if ( vName.Length>0 )
        SpguUnit.VName=vName;
    }

    protected override void ParseAsUnit( string value ) {
      try {
        // A parsed descriptor clears any pending script; unparsable text is kept as a script for
        // later evaluation.
        unit=SpguDescriptor.Parse( value );
        unitScript=null;
      } catch ( ArgumentException ) {
        unitScript=value;
      }
    }

    protected override IDescriptor ConvertModeStringToDescriptor( string mode ) {
      return OpMode.FindInSet( mode );
    }

    protected override ResourceDescriptor EvaluateUnitScript( IScriptContext context ) {
      try {
        // Both a non-SPGU descriptor (the "as" gives null) and a non-descriptor result are
        // reported as NonSpguDescriptorScriptException.
        return context.EvaluateAsDescriptor( unitScript ) as SpguDescriptor
          ?? throw new NonSpguDescriptorScriptException( unitScript );
      } catch ( Std.NonDescriptorScriptException ) {
        throw new NonSpguDescriptorScriptException( unitScript );
      }
    }

    private void SetVName( string value ) {
      // Null, empty or whitespace-only input resets the name to the unit's own name; other input
      // is trimmed and checked as a user label first.
      if ( value==null || ( value=value.Trim() ).Length==0 ) {
        vName=SpguUnit.VName;
      } else {
        IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
        vName=value;
      }
    }

    private static SpguDescriptorSet Fallback( SpguDescriptor unit ) {
      return new SpguDescriptorSet( unit );
    }

    public class OpMode {
      public static readonly IDescriptor VPulse;
      public static readonly IDescriptor VAlwg;
      public static readonly IDescriptorSet Set;

      static OpMode() {
        var desc=new DescriptorSet();
        // Set holds VPULSE first and ALWG second; VPulse is the default mode given by the public
        // constructor.
        desc.Add( VPulse=new Descriptor( "VPULSE" ) );
        desc.Add( VAlwg=new Descriptor( "ALWG" ) );
        Set=desc;
      }

      public static IDescriptor FindInSet( string value ) {
        // Exact, case-sensitive match on the descriptor text; null when nothing matches, which
        // ConvertModeStringToDescriptor passes on unchanged.
        for ( int i=0;i<Set.Count;i++ ) {
          if ( Set[i].ToString()==value )
            return Set[i];
        }
        return null;
      }
    }

    public delegate SpguDescriptorSet SpguQuery( SpguDescriptor unit );
  } // class MultiChannelIvSweepSpguChannelAssignment
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
