/*
 * Holds an SMU voltage-monitor setup in which the ranging mode and the range boundary can each be
 * a fixed descriptor or a script string. A script field is null while the fixed descriptor
 * applies. Assigning a descriptor through the overriding setters clears the matching script.
 * Evaluate resolves the scripts through an IScriptContext and writes the results straight into the
 * base properties, so the scripts are kept for the next evaluation. Pack and Unpack move the
 * measurement type, ranging mode and boundary to and from one index of a parameter pack. Script
 * text is sent when present, and descriptor text otherwise.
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
    /// XmlRoot fixes the element name and namespace used by XmlSerializer, so they stay the same
    /// even if the class name changes.
    /// </summary>
    [XmlRoot("SmuVMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuVMonitorScript : SmuVMonitorSetup, ISmuVMonitorScript
    {
        #region Construction

        //******************************************************************************

        public SmuVMonitorScript()
        {
            // Both scripts start null, so the base descriptors apply until a script is assigned.
            rangingModeScript = null;
            rangeBoundaryScript = null;
        } // SmuVMonitorScript

        //******************************************************************************

        protected SmuVMonitorScript(SmuVMonitorScript x)
            : base(x)
        {
            // The base copy constructor has already copied the descriptors. Strings are immutable,
            // so sharing the script references with the source object is enough.
            rangingModeScript = x.rangingModeScript;
            rangeBoundaryScript = x.rangeBoundaryScript;
        } // SmuVMonitorScript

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

            // A fixed descriptor replaces any ranging-mode script, so Pack then writes this
            // descriptor's text instead of the old script.
            set
            {
                base.RangingMode = value;
                rangingModeScript = null;
            } // set
        } // RangingMode

        //******************************************************************************

        public string RangingModeScript
        {
            get
            {
                return rangingModeScript;
            } // get

            // Only the text is stored here. base.RangingMode keeps its previous descriptor until
            // Evaluate resolves the script.
            set
            {
                rangingModeScript = value;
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

            // Same rule as RangingMode: a fixed boundary drops any boundary script.
            set
            {
                base.RangeBoundary = value;
                rangeBoundaryScript = null;
            } // set
        } // RangeBoundary

        //******************************************************************************

        public string RangeBoundaryScript
        {
            get
            {
                return rangeBoundaryScript;
            } // get

            // Stores text only; base.RangeBoundary changes when Evaluate runs, provided the
            // ranging mode is not Auto.
            set
            {
                rangeBoundaryScript = value;
            } // set
        } // RangeBoundaryScript

        //******************************************************************************

        public override Object Clone()
        {
            // Uses the copy constructor so the clone carries both script strings as well as the
            // base state.
            return new SmuVMonitorScript(this);
        } // Clone

        #endregion // Public Members

        #region Interface ISmuVMonitorScript

        //******************************************************************************

        public void Evaluate(IScriptContext context)
        {
            // The context is checked with Throw.ForNull before any script runs.
            Throw.ForNull(context);

            // The ranging mode is resolved first because the test below reads its result. If the
            // mode comes out as Auto, the boundary script is skipped and base.RangeBoundary keeps
            // whatever it held before.
            EvaluateRangingModeScript(context);

            if (RangingMode != IA.SmuRanging.Mode.Auto)
            {
                EvaluateRangeBoundaryScript(context);
            }
        } // Evaluate

        //******************************************************************************

        public void Pack(T.IParameterPack package, int index)
        {
            // Both kinds of value travel as strings. With rangingModeScript null and RangingMode
            // set to Auto, the entry holds Auto's ToString text; with a script set, the script
            // text is written verbatim.
            Throw.ForNull(package);

            package.AddParameter("Measurement.Monitor.Measurement", index, Measurement.ToString());
            package.AddParameter("Measurement.Monitor.RangingMode", index, rangingModeScript == null ? RangingMode.ToString() : rangingModeScript);
            package.AddParameter("Measurement.Monitor.RangeBoundary", index, rangeBoundaryScript == null ? RangeBoundary.ToString() : rangeBoundaryScript);
        } // Pack

        //******************************************************************************

        public void Unpack(T.IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // The code treats a null lookup result as an absent entry and leaves the current value
            // unchanged.
            T.Parameter parameter = package.Parameters["Measurement.Monitor.Measurement", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);
                Measurement = I.SmuMonitorSetup.MeasurementTypes.Decode(s);
            }

            parameter = package.Parameters["Measurement.Monitor.RangingMode", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);
                // Text that matches a known ranging mode becomes a fixed descriptor, and the
                // RangingMode setter clears any script. Any other text is kept as a script. So a
                // script whose text equals a mode name comes back as that fixed mode.
                DM.IDescriptor desc = IA.SmuRanging.Mode.FindInSet(s);

                if (desc != null)
                {
                    RangingMode = desc;
                }
                else
                {
                    // Written to the field directly, so base.RangingMode stays as it was until
                    // Evaluate runs.
                    rangingModeScript = s;
                }
            }

            parameter = package.Parameters["Measurement.Monitor.RangeBoundary", index];

            if (parameter != null)
            {
                String s = null;
                parameter.GetValue(ref s);
                // Same fixed-or-script split as the ranging mode, but the text is looked up in
                // IA.SmuRanging.VBoundary.
                DM.IDescriptor desc = IA.SmuRanging.VBoundary.FindInSet(s);

                if (desc != null)
                {
                    RangeBoundary = desc;
                }
                else
                {
                    rangeBoundaryScript = s;
                }
            }
        } // Unpack

        #endregion // Interface ISmuVMonitorScript

        #region Private Members

        private void EvaluateRangingModeScript(IScriptContext context)
        {
            // With no script, the fixed descriptor stands and nothing is evaluated.
            if (rangingModeScript == null) return;

            try
            {
                // The script must evaluate to a string, which DescriptorResolver matches against
                // RangingModes. Writing to base.RangingMode bypasses the override that would null
                // rangingModeScript, so the script stays attached for later Evaluate and Pack
                // calls.
                base.RangingMode = DescriptorResolver.Resolve(context.EvaluateAsString(rangingModeScript), RangingModes);
            }
            catch (NonStringScriptException)
            {
                // A result that is not a string propagates to the caller unchanged.
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                // Text that matches no option becomes SmuVmRangingModeOutOfOptionsException. It
                // carries the SMU descriptor text, the unmatched value and the RangingModes set.
                throw new SmuVmRangingModeOutOfOptionsException(SmuDscr.ToString(), e.Value, RangingModes);
            }
        } // EvaluateRangingModeScript

        //******************************************************************************

        private void EvaluateRangeBoundaryScript(IScriptContext context)
        {
            if (rangeBoundaryScript == null) return;

            try
            {
                // Matched against RangeBoundaries and written to base.RangeBoundary, so the
                // boundary script is kept, just as with the ranging mode.
                base.RangeBoundary = DescriptorResolver.Resolve(context.EvaluateAsString(rangeBoundaryScript), RangeBoundaries);
            }
            catch (NonStringScriptException)
            {
                throw;
            }
            catch (UnresolvedDescriptorException e)
            {
                // Unmatched boundary text is reported with RangeBoundaries as the list of allowed
                // options.
                throw new SmuVmRangingModeOutOfOptionsException(SmuDscr.ToString(), e.Value, RangeBoundaries);
            }
        } // EvaluateRangeBoundaryScript

        //******************************************************************************

        private String rangingModeScript;
        /// <summary>
        /// Like rangingModeScript, null here means the fixed descriptor applies; otherwise the
        /// field holds script text waiting for Evaluate.
        /// </summary>
        private String rangeBoundaryScript;

        #endregion // Private Members
    } // SmuVMonitorScript
}
