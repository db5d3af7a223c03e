/*
 * Models one SMU channel of an I/V list sweep: which SMU unit it uses (a concrete descriptor or an
 * unresolved unit script), its output mode, its sweep role (VAR1, VAR2 or CONST) and the names of
 * its current and voltage data. The SmuPortScript passed in holds the persistent state. RecallUnit
 * copies unit and script from it, SymbolizeUnit turns a scripted unit into a virtual descriptor
 * carrying the custom names, and SyncPortScript writes unit, script and pulsed flag back. Pack and
 * Unpack move the same state through an IParameterPack as "Channel.Unit" and "Channel.Func", with
 * the base class's parameters in between. The selectable units come from a replaceable query
 * delegate that by default offers only the current unit.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region IvListSweepSmuChannelAssignment

    [XmlRoot( "IvListSweepSmuChannelAssignment", Namespace= "Agilent.B1500.Test.Methods.PrimitiveTest" )]
    public class IvListSweepSmuChannelAssignment : IvListSweepChannelAssignment, IIvListSweepSmuChannelAssignment
    {
        /// <summary>
        /// Supplies the SMUs a channel may choose from, given its current unit; Units and Verify
        /// call it, and SetSmuQuery replaces the default that returns only that unit.
        /// </summary>
        public delegate SmuDescriptorSet SmuQuery( SmuDescriptor unit );

        /// <summary>
        /// Fixed SMU output modes plus subsets grouping current modes, voltage modes and pulsed
        /// modes; SyncPortScript uses PulseSet to set the port's pulsed flag.
        /// </summary>
        public class OpMode
        {
            static OpMode()
            {
                // The assignments inside the Add calls initialise the public fields, so the
                // subsets built below hold the very same instances as Set.
                DescriptorSet set= new DescriptorSet();
                set.Add( I= SmuOutputModeDescriptor.I );
                set.Add( V= SmuOutputModeDescriptor.V );
                set.Add( IPulse= SmuOutputModeDescriptor.IPulse );
                set.Add( VPulse= SmuOutputModeDescriptor.VPulse );
                set.Add( Common= SmuOutputModeDescriptor.Common );
                Set= set;

                set= new DescriptorSet();
                set.Add( I );
                set.Add( IPulse );
                ISet= set;

                set= new DescriptorSet();
                set.Add( V );
                set.Add( VPulse );
                VSet= set;

                set= new DescriptorSet();
                set.Add( IPulse );
                set.Add( VPulse );
                PulseSet= set;
            }

            /// <summary>
            /// Compares value with each mode's ToString using ordinal, case-sensitive string
            /// equality and returns null when nothing matches; ConvertModeStringToDescriptor passes
            /// that null on.
            /// </summary>
            public static IDescriptor FindInSet( string value )
            {
                for( int i= 0; i < Set.Count; i++ )
                    if( Set[i].ToString() == value )
                        return Set[i];

                return null;
            }

            public static readonly IDescriptor I;
            public static readonly IDescriptor V;
            public static readonly IDescriptor IPulse;
            public static readonly IDescriptor VPulse;
            public static readonly IDescriptor Common;
            public static readonly IDescriptorSet Set;
            public static readonly IDescriptorSet ISet;
            public static readonly IDescriptorSet VSet;
            public static readonly IDescriptorSet PulseSet;
        } // OpMode

        /// <summary>
        /// Sweep roles of a channel: primary sweep "VAR1", secondary sweep "VAR2" or constant
        /// "CONST".
        /// </summary>
        public class OutputFunction
        {
            static OutputFunction()
            {
                DescriptorSet set= new DescriptorSet();
                set.Add( PrimarySweep= new Descriptor( "VAR1" ) );
                set.Add( SecondarySweep= new Descriptor( "VAR2" ) );
                set.Add( Constant= new Descriptor( "CONST" ) );
                Set= set;
            }

            /// <summary>
            /// Same lookup as OpMode.FindInSet: for example "VAR2" yields SecondarySweep, while
            /// "var2" or unknown text yields null, which Unpack treats as keeping the current
            /// function.
            /// </summary>
            public static IDescriptor FindInSet( string value )
            {
                for( int i= 0; i < Set.Count; i++ )
                    if( Set[i].ToString() == value )
                        return Set[i];

                return null;
            }

            public static readonly IDescriptor PrimarySweep;
            public static readonly IDescriptor SecondarySweep;
            public static readonly IDescriptor Constant;
            public static readonly IDescriptorSet Set;
        } // OutputFunction

        #region Constructors and Co.

        public IvListSweepSmuChannelAssignment( SmuPortScript port ) : base( port != null ? port.SmuDscr : null, port != null ? port.SmuDscrScript : string.Empty,
            port != null ? ((SpaSmuDescriptor)port.SmuDscr).IName : string.Empty, port != null ? ((SpaSmuDescriptor)port.SmuDscr).VName : string.Empty, port.SmuDscr.Qualifier.OutputModes.Contains( OpMode.Common ) ||
            port.SmuDscr.Qualifier.OutputModes.Count < 1 ? OpMode.Common : port.SmuDscr.Qualifier.OutputModes[0] )
        {
            Throw.ForNull( port );

            this.port= port;
            function= OutputFunction.Constant;
            // A new assignment offers only its own unit until SetSmuQuery installs a real query.
            querySmus= Fallback;
        } // IvListSweepSmuChannelAssignment

        /// <summary>
        /// A copy deep-clones the port and takes unit and unit script from that clone, so it does
        /// not share the original's port; the query delegate is not copied and falls back to the
        /// single-unit default.
        /// </summary>
        protected IvListSweepSmuChannelAssignment( IvListSweepSmuChannelAssignment x ) : base( x )
        {
            port=  (SmuPortScript)x.port.Clone();
            function= x.function;
            querySmus= Fallback;

            unit= port.SmuDscr;
            unitScript= port.SmuDscrScript;
        } // IvListSweepSmuChannelAssignment
        #endregion // Constructors and Co.

        #region IvSweepSmuChannelAssignment Properties

        [XmlIgnore]
        public override ChannelUnitPortSetup Port
        {
            get { return port; }
        } // Port

        [XmlIgnore]
        public SmuDescriptor SmuUnit
        {
            // The base stores the unit untyped; this cast throws if a non-SMU descriptor was
            // stored there.
            get{ return (SmuDescriptor)unit; }
            set{ unit= value; }
        } // SmuUnit

        [XmlIgnore]
        public override IResourceDescriptorSet Units
        {
            // With the default query this is a one-element set holding the current unit.
            get{ return querySmus( SmuUnit ); }
        } // Units

        [XmlIgnore]
        public override string IName
        {
            // An empty stored name is lazily replaced by the unit's default current name and kept,
            // so once read it no longer follows later changes to the unit's name.
            get{ return iName.Length <= 0 ? iName= ((SpaSmuDescriptor)SmuUnit).IName : iName; }
            set{ SetIName( value ); }
        } // IName

        [XmlIgnore]
        public override string VName
        {
            // Same lazy default as IName, taken from the unit's voltage name.
            get{ return vName.Length <= 0 ? vName= ((SpaSmuDescriptor)SmuUnit).VName : vName; }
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
            get{ return function; }
            set{ SetFunction( value ); }
        } // Function

        [XmlIgnore]
        public override IDescriptorSet Functions
        {
            get{ return OutputFunction.Set; }
        } // Functions
        #endregion // IvSweepSmuChannelAssignment Properties

        #region IvListSweepChannelAssignment Methods

        public override object Clone()
        {
            return new IvListSweepSmuChannelAssignment( this );
        } // Clone

        /// <summary>
        /// Common mode is only valid for a constant channel, and the current and voltage data names
        /// must differ.
        /// </summary>
        public override void Verify()
        {
            if( Mode.Equals( OpMode.Common ) && !function.Equals( OutputFunction.Constant ) )
                throw new NotConstantCommonModeException( unit );

            if( IName == VName )
                throw new DuplicateChannelDataNameException( IName );
        } // Verify

        /// <summary>
        /// Checks against the unit's actual capabilities, in this order: a null SMU cannot be the
        /// primary sweep, a GNDU must be in Common mode, and any unit must list the chosen mode
        /// among its supported output modes.
        /// </summary>
        public override void VerifyConsistency()
        {
            VerifyForNullSmu();
            VerifyForGndu();

            if( !SmuUnit.Qualifier.OutputModes.Contains( Mode ) )
                throw new OutputModeNotSupportedException( SmuUnit.Qualifier.Name, Mode.Name );
        } // VerifyConsistency

        /// <summary>
        /// Only a scripted unit is swapped for a virtual descriptor built from the current unit and
        /// its script text; in both cases any custom current and voltage names are then written
        /// into the descriptor.
        /// </summary>
        public override void SymbolizeUnit()
        {
            if( unitScript != null )
                unit= SmuDescriptor.CreateVirtual( SmuUnit, unitScript );

            OverwriteUnitIvName();
        } // SymbolizeUnit

        /// <summary>
        /// Discards any unit change not yet synced by reloading unit and script from the port.
        /// </summary>
        public override void RecallUnit()
        {
            unit= port.SmuDscr;
            unitScript= port.SmuDscrScript;
        } // RecallUnit

        /// <summary>
        /// Inverse of RecallUnit; Pulsed becomes true only for IPulse and VPulse.
        /// </summary>
        public override void SyncPortScript()
        {
            port.SmuDscr= SmuUnit;
            port.SmuDscrScript= unitScript;
            port.Pulsed= OpMode.PulseSet.Contains( Mode );
        } // SyncPortScript

        /// <summary>
        /// The unit is written as its script text when one is set, otherwise as the descriptor's
        /// text, so Unpack can restore either form through ParseAsUnit.
        /// </summary>
        public override void Pack( IParameterPack package, int index )
        {
            Throw.ForNull( package );
            package.AddParameter( "Channel.Unit", index, port.SmuDscrScript == null ? port.SmuDscr.ToString() : port.SmuDscrScript );

            base.Pack( package, index );
            package.AddParameter( "Channel.Func", index, function.ToString() );
        } // Pack

        /// <summary>
        /// A missing parameter leaves that part of the state untouched. Unit text that parses as an
        /// SMU descriptor sets the unit and clears the script; other text becomes the unit script.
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
                // When the text was stored as a script, SmuUnit is still the previous unit, and
                // that is what the port receives here.
                port.SmuDscr= SmuUnit;
            }

            base.Unpack( package, index );
            Parameter function= package.Parameters["Channel.Func", index];

            if( function != null )
            {
                string value= null;
                function.GetValue( ref value );
                // An unknown function name is ignored rather than rejected, so the previous
                // function stays.
                IDescriptor fd= OutputFunction.FindInSet( value );

                if( fd != null )
                    SetFunction( fd );
            }

            return this;
        } // Unpack
        #endregion // IvListSweepChannelAssignment Methods

        #region IvListSweepSmuChannelAssignment Methods

        /// <summary>
        /// Replaces the unit query used by Units and Verify; null is rejected.
        /// </summary>
        public void SetSmuQuery( SmuQuery unitQuery )
        {
            Throw.ForNull( unitQuery );
            querySmus= unitQuery;
        } // SetSmuQuery
        #endregion // IvListSweepSmuChannelAssignment Methods

        #region IvListSweepSmuChannelAssignment Helpers

        /// <summary>
        /// Accepts a unit only if the query for the port's unit lists it and returns the set's own
        /// instance rather than the argument; any other unit raises ArgumentException.
        /// </summary>
        protected override ResourceDescriptor Verify( IResourceDescriptor value )
        {
            Throw.ForNull( value );
            SmuDescriptorSet units= querySmus( port.SmuDscr );
            int i= units.IndexOf( value );

            if( i < 0 )
                throw new ArgumentException();

            return units[i];
        } // Verify

        /// <summary>
        /// Text that parses as an SMU descriptor goes through SetUnit; anything else is kept as an
        /// unresolved script, leaving the unit as it was.
        /// </summary>
        protected override void SetUnitScript( string value )
        {
            try
            {
                SetUnit( SmuDescriptor.Parse( value ) );
            }
            catch( ArgumentException )
            {
                unitScript= value;
            } // catch
        } // SetUnitScript

        /// <summary>
        /// Pushes user-chosen names into the descriptor, while empty names leave its defaults;
        /// SymbolizeUnit calls this after the unit may have become a virtual one.
        /// </summary>
        protected override void OverwriteUnitIvName()
        {
            if( iName.Length > 0 )
                ((SpaSmuDescriptor)SmuUnit).IName= iName;

            if( vName.Length > 0 )
                ((SpaSmuDescriptor)SmuUnit).VName= vName;
        } // OverwriteUnitIvName

        /// <summary>
        /// Unlike SetUnitScript this assigns the unit directly without SetUnit and clears the
        /// script on success; on failure only the script changes.
        /// </summary>
        protected override void ParseAsUnit( string value )
        {
            try
            {
                unit= SmuDescriptor.Parse( value );
                unitScript= null;
            }
            catch( ArgumentException )
            {
                unitScript= value;
            } // catch
        } // ParseAsUnit

        /// <summary>
        /// Returns null for unknown mode text.
        /// </summary>
        protected override IDescriptor ConvertModeStringToDescriptor( string mode )
        {
            return OpMode.FindInSet( mode );
        } // ConvertModeStringToDescriptor

        /// <summary>
        /// Resolves the unit script in the given context; a result that is not an SMU descriptor
        /// and a script that yields no descriptor at all both surface as
        /// NonSmuDescriptorScriptException naming the script.
        /// </summary>
        protected override ResourceDescriptor EvaluateUnitScript( IScriptContext context )
        {
            try
            {
                SmuDescriptor value= context.EvaluateAsDescriptor( unitScript ) as SmuDescriptor;

                if( value == null )
                    throw new NonSmuDescriptorScriptException( unitScript );

                return value;
            }
            catch( NonDescriptorScriptException )
            {
                throw new NonSmuDescriptorScriptException( unitScript );
            } // catch
        } // EvaluateUnitScript
        #endregion // IvListSweepSmuChannelAssignment Helpers

        #region IvListSweepSmuChannelAssignment Privates

        /// <summary>
        /// Null or blank input restores the unit's default current name; otherwise the trimmed text
        /// must pass the user-defined label check before it is stored.
        /// </summary>
        private void SetIName( string value )
        {
            if( value == null || (value= value.Trim()).Length == 0 )
                iName= ((SpaSmuDescriptor)SmuUnit).IName;
            else
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
                iName= value;
            } // else
        } // SetIName

        /// <summary>
        /// Same rules as SetIName, applied to the voltage name.
        /// </summary>
        private void SetVName( string value )
        {
            if( value == null || (value= value.Trim()).Length == 0 )
                vName= ((SpaSmuDescriptor)SmuUnit).VName;
            else
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject( value );
                vName= value;
            } // else
        } // SetVName

        /// <summary>
        /// Only the three OutputFunction descriptors are accepted, and an equal descriptor is
        /// replaced by the set's own instance.
        /// </summary>
        private void SetFunction( IDescriptor value )
        {
            Throw.ForNull( value );

            int i= OutputFunction.Set.IndexOf( value );

            if( i < 0 )
                throw new ArgumentException();

            function= OutputFunction.Set[i];
        } // SetFunction

        /// <summary>
        /// A ground unit may only be used in Common mode.
        /// </summary>
        private void VerifyForGndu()
        {
            if( SmuUnit.Qualifier is GnduQualifier && !Mode.Equals( OpMode.Common ) )
                throw new SmuGnduNotCommonModeException();
        } // VerifyForGndu

        /// <summary>
        /// A unit with a NullSmuQualifier may be secondary or constant but not the primary sweep.
        /// </summary>
        private void VerifyForNullSmu()
        {
            if( SmuUnit.Qualifier is NullSmuQualifier && Function.Equals( OutputFunction.PrimarySweep ) )
                throw new PrimarySweepNotSupportedException();
        } // VerifyForNullSmu

        /// <summary>
        /// Default query: a set holding only the given unit.
        /// </summary>
        private static SmuDescriptorSet Fallback( SmuDescriptor unit )
        {
            return new SmuDescriptorSet( new SmuDescriptor[] { unit } );
        } // Fallback
        #endregion // IvListSweepSmuChannelAssignment Privates

        #region Fields

        /// <summary>
        /// Persistent port setup that RecallUnit reads and that SyncPortScript and Unpack write.
        /// </summary>
        private SmuPortScript port;
        /// <summary>
        /// Always one of the OutputFunction instances, as set by the constructor or SetFunction.
        /// </summary>
        private IDescriptor function;
        /// <summary>
        /// Unit query; never null, since it starts as Fallback and SetSmuQuery rejects null.
        /// </summary>
        private SmuQuery querySmus;
        #endregion // Fields
    } // IvListSweepSmuChannelAssignment

    #endregion // IvListSweepSmuChannelAssignment
} // Agilent.B1500.Test.Methods.PrimitiveTest
