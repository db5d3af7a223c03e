/*
 * Bundles the primary and secondary list-sweep source scripts into one object, built on a
 * NullSetupContext. Evaluate resolves the primary before the secondary and only then checks the
 * total monitoring count. Pack and Unpack also handle the primary first, so parameters are written
 * and read in that order.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    #region IvListSweepSourceScript

    [XmlRoot( "IvListSweepSourceScript", Namespace= "Agilent.B1500.Test.Methods.PrimitiveTest" )]
    public class IvListSweepSourceScript : IvListSweepSourceSetup, IIvListSweepSourceScript
    {
        public IvListSweepSourceScript() : 
            base( new NullSetupContext(), new PrimaryIvListSweepScript(), new SecondaryIvListSweepScript() )
        {
        } // IvListSweepSourceScript

        protected IvListSweepSourceScript( IvListSweepSourceScript x ) : base( x )
        {
        } // IvListSweepSourceScript

        #region IIvListSweepSourceScript Properties

        /// <summary>
        /// These explicit interface members return the same objects as the typed Primary and
        /// Secondary below.
        /// </summary>
        [XmlIgnore]
        IPrimaryIvListSweepScript IIvListSweepSourceScript.Primary
        {
            get{ return Primary; }
        } // Primary

        [XmlIgnore]
        public new PrimaryIvListSweepScript Primary
        {
            // The cast relies on the base holding the PrimaryIvListSweepScript supplied at
            // construction.
            get{ return (PrimaryIvListSweepScript)base.Primary; }
        } // Primary


        [XmlIgnore]
        ISecondaryIvListSweepScript IIvListSweepSourceScript.Secondary
        {
            get{ return Secondary; }
        } // Secondary

        [XmlIgnore]
        public new SecondaryIvListSweepScript Secondary
        {
            get{ return (SecondaryIvListSweepScript)base.Secondary; }
        } // Secondary
        #endregion // IIvListSweepSourceScript Properties

        #region IIvListSweepSourceScript Methods

        public override object Clone()
        {
            return new IvListSweepSourceScript( this );
        } // Clone

        /// <summary>
        /// A null context is rejected before either script is evaluated, and the monitoring count
        /// is checked only after both succeed.
        /// </summary>
        public void Evaluate( IScriptContext context )
        {
            Throw.ForNull( context );
            Primary.Evaluate( context );
            Secondary.Evaluate( context );

            AssertMonitoringTotalCountInRange();
        } // Evaluate

        public void Pack( IParameterPack package )
        {
            Primary.Pack( package );
            Secondary.Pack( package );
        } // Pack

        public void Unpack( IParameterPack package )
        {
            Primary.Unpack( package );
            Secondary.Unpack( package );
        } // Unpack
        #endregion // IIvListSweepSourceScript Methods
    } // IvListSweepSourceScript

    #endregion // IvListSweepSourceScript
} // Agilent.B1500.Test.Methods.PrimitiveTest
