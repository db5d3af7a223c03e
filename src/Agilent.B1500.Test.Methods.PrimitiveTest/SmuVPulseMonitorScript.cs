/*
 * Gives the pulse voltage-monitor setup the same ISmuVMonitorScript surface as the plain monitor
 * script, but without script support. Ranging mode and range boundary are read from the base and
 * cannot be changed through this type, because their setters and the script setters discard what
 * they receive. Both script getters return null. Evaluate only checks its argument, and Pack and
 * Unpack carry just the measurement type at the given index.
 */
#region Using Directives

using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.InterOpModels.ApplicationTest;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

using AgMUT = Agilent.B1500.Analysis.Methods.ApplicationTest;
using AS_IF = Agilent.B1500.Analysis.Methods.ServiceInterface;
using ADSC = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Combination;
using ADSE = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Extraction;
using ALIB = Agilent.B1500.Analysis.Methods.Library;
using ALIB_IF = Agilent.B1500.Analysis.Methods.Library.ServiceInterface;
using ALIB_DSC = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Combination;
using ALIB_DSE = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Extraction;
using ASM = Agilent.B1500.Analysis.Methods;
using DM = Agilent.B1500.DataModels;
using DMC = Agilent.B1500.Compression.DataModels;
using F = Agilent.B1500.Library;
using F_IF = Agilent.B1500.Library.ServiceInterface;
using FC = Agilent.B1500.Compression.Library;
using I = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using IA = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using IA220x = Agilent.B1500.Instrumentation.Models.AgB220xA.Intrinsics;
using IF = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using IS = Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using MT = Agilent.B1500.Test.Methods;
using S_IF = Agilent.B1500.Scripting.ServiceInterface;
using SI = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using SP = Agilent.B1500.Scripting.Program;
using T = Agilent.B1500.Transport;
using T_IF = Agilent.B1500.Transport.ServiceInterface;

#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// XmlRoot fixes the element name and namespace used by XmlSerializer for this type.
    /// </summary>
    [XmlRoot("SmuVPulseMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVPulseMonitorScript : SmuVPulseMonitorSetup, ISmuVMonitorScript
    {
        #region Construction

        //******************************************************************************

        public SmuVPulseMonitorScript()
        {
        } // SmuVPulseMonitorScript

        //******************************************************************************

        protected SmuVPulseMonitorScript(SmuVPulseMonitorScript x)
            : base(x)
        {
        } // SmuVPulseMonitorScript

        #endregion // Construction
        
        #region Public Members

        //******************************************************************************

        [XmlIgnore]
        public override DM.IDescriptor RangingMode
        {
            get
            {
                return base.RangingMode;
            } // get

            // Assignments are discarded, so the base ranging mode cannot be changed through this
            // property.
            set
            {
            } // set
        } // RangingMode

        //******************************************************************************

        public String RangingModeScript
        {
            get
            {
                // Returns null in every case, which tells callers there is no ranging-mode script
                // here.
                return null;
            } // get

            // Script text is dropped; this type has no field to hold it.
            set
            {
            } // set
        } // RangingModeScript

        //******************************************************************************

        [XmlIgnore]
        public override DM.IDescriptor RangeBoundary
        {
            get
            {
                return base.RangeBoundary;
            } // get

            // Assignments are discarded, so the base boundary cannot be changed through this
            // property.
            set
            {
            } // set
        } // RangeBoundary

        //******************************************************************************

        public String RangeBoundaryScript
        {
            get
            {
                // Returns null in every case, since no boundary script can exist here.
                return null;
            } // get

            // Script text is dropped, just like the ranging-mode script.
            set
            {
            } // set
        } // RangeBoundaryScript

        //******************************************************************************

        public override Object Clone()
        {
            // The copy constructor adds no state of its own; it lets Clone return this derived
            // type with the base state copied.
            return new SmuVPulseMonitorScript(this);
        } // Clone

        #endregion // Public Members

        #region Interface ISmuVMonitorScript

        //******************************************************************************

        public void Evaluate(IScriptContext context)
        {
            // There are no scripts to evaluate, so only the argument check remains.
            Throw.ForNull(context);
        } // Evaluate

        //******************************************************************************

        public void Pack(T.IParameterPack package, int index)
        {
            // Only the measurement type is written; this type adds no ranging-mode or boundary
            // entries.
            Throw.ForNull(package);

            package.AddParameter("Measurement.Monitor.Measurement", index, Measurement.ToString());
        } // Pack

        //******************************************************************************

        public void Unpack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // A null lookup result is treated as absent. Any ranging-mode or boundary entries in
            // the pack are not read.
            T.Parameter parameter = package.Parameters["Measurement.Monitor.Measurement", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);
                // The text is decoded back into the measurement type that Pack wrote with
                // ToString.
                Measurement = I.SmuMonitorSetup.MeasurementTypes.Decode(s);
            }
        } // Unpack

        #endregion // Interface ISmuVMonitorScript
    } // SmuVPulseMonitorScript
}
