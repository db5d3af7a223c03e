/*
 * Models one SPGU channel of an I/V list sweep: which pulse-generator unit it uses (a descriptor
 * or an unresolved unit script), its mode (voltage pulse or ALWG) and the name of its voltage
 * data. It follows the same cycle as the SMU channel. RecallUnit loads unit and script from the
 * SpguPortScript, SymbolizeUnit turns a scripted unit into a virtual descriptor carrying the
 * custom voltage name, and SyncPortScript writes both back. There is no current data and no sweep
 * role, so IName is always empty, Function and Functions are empty placeholders, and only
 * "Channel.Unit" is packed next to the base parameters.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region IvListSweepSpguChannelAssignment

    [XmlRoot( "IvListSweepSpguChannelAssignment", Namespace= "Agilent.B1500.Test.Methods.PrimitiveTest" )]
    public class IvListSweepSpguChannelAssignment : IvListSweepChannelAssignment, IIvListSweepSpguChannelAssignment
    {
        /// <summary>
        /// Supplies the SPGUs selectable for a given current unit; the default returns only that
        /// unit.
        /// </summary>
        public delegate SpguDescriptorSet SpguQuery( SpguDescriptor unit );

        /// <summary>
        /// The two SPGU modes, matched by their text "VPULSE" and "ALWG".
        /// </summary>
        public class OpMode
        {
            static OpMode()
            {
                DescriptorSet set= new DescriptorSet();
                set.Add( VPulse= new Descriptor( "VPULSE" ) );
                set.Add( VAlwg= new Descriptor( "ALWG" ) );
                Set= set;
            }

            /// <summary>
            /// Ordinal, case-sensitive match on each mode's text; "ALWG" gives VAlwg, while "alwg"
            /// or unknown text gives null.
            /// </summary>
            public static IDescriptor FindInSet( string value )
            {
                for( int i= 0; i < Set.Count; i++ )
                    if( Set[i].ToString() == value )
                        return Set[i];

                return null;
            }

            public static readonly IDescriptor VPulse;
            public static readonly IDescriptor VAlwg;
            public static readonly IDescriptorSet Set;
        } // OpMode

        #region Constructors and Co.

        /// <summary>
        /// A new channel starts in VPulse with an empty current name and the unit's default voltage
        /// name.
        /// </summary>
        public IvListSweepSpguChannelAssignment( SpguPortScript port ) : base( port != null ? port.SpguDscr : null, port != null ? port.SpguDscrScript : string.Empty,
            string.Empty, port != null ? port.SpguDscr.VName : string.Empty, OpMode.VPulse )
        {
            Throw.ForNull( port );

            this.port= port;
            // Units offers only the channel's own unit until SetSpguQuery installs a query.
            querySpgus= Fallback;
        } // IvListSweepSpguChannelAssignment

        /// <summary>
        /// A copy clones the port, takes unit and script from that clone, and resets the query to
        /// the single-unit default.
        /// </summary>
        protected IvListSweepSpguChannelAssignment( IvListSweepSpguChannelAssignment x ) : base( x )
        {
            port=  (SpguPortScript)x.port.Clone();
            querySpgus= Fallback;

            unit= port.SpguDscr;
            unitScript= port.SpguDscrScript;
        } // IvListSweepSpguChannelAssignment
        #endregion // Constructors and Co.

        #region IvSweepSpguChannelAssignment Properties

        [XmlIgnore]
        public override ChannelUnitPortSetup Port
        {
            get{ return port; }
        } // Port

        [XmlIgnore]
        public SpguDescriptor SpguUnit
        {
            get{ return (SpguDescriptor)unit; }
            set{ unit= value; }
        } // SpguUnit

        [XmlIgnore]
        public override IResourceDescriptorSet Units
        {
            get{ return querySpgus( SpguUnit ); }
        } // Units

        [XmlIgnore]
        public override string IName
        {
            get{ return string.Empty; }
            // Assignments are dropped; the getter always yields an empty name.
            set{ /*ignore*/ }
        } // IName

        [XmlIgnore]
        public override string VName
        {
            // An empty stored name is lazily replaced by the unit's voltage name and kept.
            get{ return vName.Length <= 0 ? vName= SpguUnit.VName : vName; }
            set{ SetVName( value ); }
        } // VName

        [XmlIgnore]
        public override IDescriptorSet Modes
        {
            get{ return OpMode.Set; }
        } // Modes

        [XmlIgnore]
        public override IDescriptor Function
        {
            // Each read returns a new empty descriptor, and assignments are ignored.
            get{ return new Descriptor(); }
            set{ /*ignore*/ }
        } // Function

        [XmlIgnore]
        public override IDescriptorSet Functions
        {
            get{ return new DescriptorSet(); }
        } // Functions
        #endregion // IvSweepSpguChannelAssignment Properties

        #region IvListSweepChannelAssignment Methods

        public override object Clone()
        {
            return new IvListSweepSpguChannelAssignment( this );
        } // Clone

        /// <summary>
        /// Because IName is always empty, this throws only when VName resolves to an empty string,
        /// that is, when neither a custom name nor a unit default exists.
        /// </summary>
        public override void Verify()
        {
            if( IName == VName )
                throw new DuplicateChannelDataNameException( IName );
        } // Verify

        /// <summary>
        /// No unit capability checks are made for SPGU channels.
        /// </summary>
        public override void VerifyConsistency()
        {
        } // VerifyConsistency

        /// <summary>
        /// A scripted unit becomes a virtual descriptor built from the current unit and the script
        /// text, and any custom voltage name is then applied.
        /// </summary>
        public override void SymbolizeUnit()
        {
            if( unitScript != null )
                unit= SpguDescriptor.CreateVirtual( SpguUnit, unitScript );

            OverwriteUnitIvName();
        } // SymbolizeUnit

        public override void RecallUnit()
        {
            unit= port.SpguDscr;
            unitScript= port.SpguDscrScript;
        } // RecallUnit

        /// <summary>
        /// There is no pulsed flag here; only unit and script are written back.
        /// </summary>
        public override void SyncPortScript()
        {
            port.SpguDscr= SpguUnit;
            port.SpguDscrScript= unitScript;
        } // SyncPortScript

        /// <summary>
        /// Writes the script text when one exists, otherwise the descriptor text; no function
        /// parameter exists for this channel type.
        /// </summary>
        public override void Pack( IParameterPack package, int index )
        {
            Throw.ForNull( package );
            package.AddParameter( "Channel.Unit", index, port.SpguDscrScript == null ? port.SpguDscr.ToString() : port.SpguDscrScript );

            base.Pack( package, index );
        } // Pack

        /// <summary>
        /// A missing "Channel.Unit" keeps the current unit. Text that does not parse becomes the
        /// unit script, and the port then receives the previous unit.
        /// </summary>
        public override IvListSweepChannelAssignment Unpack( IParameterPack package, int index )
        {
            Throw.ForNull( package );
            Parameter unit= package.Parameters["Channel.Unit", index];

            if( unit != null )
            {
                string value= null;
                unit.GetValue( ref value );
                ParseAsUnit( value );
                port.SpguDscr= SpguUnit;
            }

            base.Unpack( package, index );
            return this;
        } // Unpack
        #endregion // IvListSweepChannelAssignment Methods

        #region IvListSweepSpguChannelAssignment Methods

        public void SetSpguQuery( SpguQuery unitQuery )
        {
            Throw.ForNull( unitQuery );
            querySpgus= unitQuery;
        } // SetSpguQuery
        #endregion // IvListSweepSpguChannelAssignment Methods

        #region IvListSweepSpguChannelAssignment Helpers

        /// <summary>
        /// Accepts only units listed by the query for the port's unit and returns the listed
        /// instance; any other unit raises ArgumentException.
        /// </summary>
        protected override ResourceDescriptor Verify( IResourceDescriptor value )
        {
            Throw.ForNull( value );
            SpguDescriptorSet units= querySpgus( port.SpguDscr );
            int i= units.IndexOf( value );

            if( i < 0 )
                throw new ArgumentException();

            return units[i];
        } // Verify

        /// <summary>
        /// Parseable text goes through SetUnit; other text is kept as a script, leaving the unit
        /// unchanged.
        /// </summary>
        protected override void SetUnitScript( string value )
        {
            try
            {
                SetUnit( SpguDescriptor.Parse( value ) );
            }
            catch( ArgumentException )
            {
                unitScript= value;
            } // catch
        } // SetUnitScript

        /// <summary>
        /// Only a voltage name exists here; an empty custom name leaves the unit's default.
        /// </summary>
        protected override void OverwriteUnitIvName()
        {
            if( vName.Length > 0 )
                SpguUnit.VName= vName;
        } // OverwriteUnitIvName

        /// <summary>
        /// Assigns the unit directly and clears the script on success; on failure only the script
        /// changes.
        /// </summary>
        protected override void ParseAsUnit( string value )
        {
            try
            {
                unit= SpguDescriptor.Parse( value );
                unitScript= null;
            }
            catch( ArgumentException )
            {
                unitScript= value;
            } // catch
        } // ParseAsUnit

        protected override IDescriptor ConvertModeStringToDescriptor( string mode )
        {
            return OpMode.FindInSet( mode );
        } // ConvertModeStringToDescriptor

        /// <summary>
        /// A non-SPGU result and a script that yields no descriptor are both reported as
        /// NonSpguDescriptorScriptException naming the script.
        /// </summary>
        protected override ResourceDescriptor EvaluateUnitScript( IScriptContext context )
        {
            try
            {
                SpguDescriptor value= context.EvaluateAsDescriptor( unitScript ) as SpguDescriptor;

                if( value == null )
                    throw new NonSpguDescriptorScriptException( unitScript );

                return value;
            }
            catch( NonDescriptorScriptException )
            {
                throw new NonSpguDescriptorScriptException( unitScript );
            } // catch
        } // EvaluateUnitScript
        #endregion // IvListSweepSpguChannelAssignment Helpers

        #region IvListSweepSpguChannelAssignment Privates

        /// <summary>
        /// Null or blank input restores the unit's default voltage name; other text is trimmed and
        /// must pass the user-defined label check.
        /// </summary>
        private void SetVName( string value )
        {
            if( value == null || (value= value.Trim()).Length == 0 )
                vName= SpguUnit.VName;
            else
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
                vName= value;
            } // else
        } // SetVName

        /// <summary>
        /// Default query: a set holding only the given unit.
        /// </summary>
        private static SpguDescriptorSet Fallback( SpguDescriptor unit )
        {
            return new SpguDescriptorSet( new SpguDescriptor[] { unit } );
        } // Fallback
        #endregion // IvListSweepSpguChannelAssignment Privates

        #region Fields

        /// <summary>
        /// Port setup that RecallUnit reads and that SyncPortScript and Unpack write.
        /// </summary>
        private SpguPortScript port;
        /// <summary>
        /// Unit query; never null, since it starts as Fallback and SetSpguQuery rejects null.
        /// </summary>
        private SpguQuery querySpgus;
        #endregion // Fields
    } // IvListSweepSpguChannelAssignment

    #endregion // IvListSweepSpguChannelAssignment
} // Agilent.B1500.Test.Methods.PrimitiveTest
