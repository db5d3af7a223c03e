/*
 * Models one SMU channel of a multi-channel IV sweep setup. It holds the channel's port, its sweep
 * role (VAR1, VAR2 or CONST) and a replaceable query that lists the SMUs the channel may pick. The
 * unit is either a parsed SmuDescriptor or, when parsing fails, raw script text kept in unitScript
 * and resolved later through EvaluateUnitScript. Pack and Unpack move the unit and function
 * through "Channel.Unit" and "Channel.Func" around the base class's own parameters. SyncPortScript
 * writes the unit back into the port, and RecallUnit restores it from the port. Verify and
 * VerifyConsistency reject mode, function and unit combinations that do not fit together.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Functions.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels.Models;
using Agilent.B1500.InterOpModels.Models.Model;
using Agilent.B1500.InterOpModels.Models.Model.Module;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine.MultiChannelIvMeasurementUt;
using Agilent.B1500.InterOpModels.Models.Model.Type;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.ReadBaseLoad;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.ReadBaseSave;
using Agilent.B1500.InterOpModels.Models.Model.Type.IntrinsicTypes;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Functions;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.Instruments;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.IntrinsicTypes;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.MultiChannelIv;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.MultiChannelIvSweep;
using Agilent.B1500.InterOpModels.Models.Model.Type.Enum.Universal;
using Agilent.B1500.DataModels.Exceptions;
using Agilent.B1500.DataModels.ServiceInterface;
using Agilent.B1500.InterOpModels.Models.Model.Module.Subroutine.MscIvMeasurementUt;
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.Instruments;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.Instruments;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics.IntrinsicTypes;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.Instruments;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.IntrinsicTypes;
using Agilent.B1500.Library.Resources;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    /// <summary>
    /// The fields unit, unitScript, iName and vName and the Mode property used below come from the
    /// base class; this class only narrows unit to an SmuDescriptor.
    /// </summary>
    public class MultiChannelIvSweepSmuChannelAssignment : MultiChannelIvSweepChannelAssignment, Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepSmuChannelAssignment {
        /// <summary>
        /// Output-mode descriptors reused from SmuOutputModeDescriptor. The subsets are built from
        /// the same instances, so Contains and Equals checks against these fields match members of
        /// Set.
        /// </summary>
        public class OpMode {
            public static readonly IDescriptor I;
            public static readonly IDescriptor V;
            public static readonly IDescriptor IPulse;
            public static readonly IDescriptor VPulse;
            public static readonly IDescriptor Common;
            public static readonly IDescriptorSet Set;
            public static readonly IDescriptorSet ISet;
            public static readonly IDescriptorSet VSet;
            public static readonly IDescriptorSet PulseSet;
            //-------------------------------------
            // constructors
            //-------------------------------------
            static OpMode() {
                // Each assignment inside the initializer stores a field and adds it to the full
                // set in one step, so Set holds exactly these five modes in this order.
                var set = new DescriptorSet {
                    (I = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.I),
                    (V = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.V),
                    (IPulse = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.IPulse),
                    (VPulse = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.VPulse),
                    (Common = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor.Common)
                };
                Set = set;
                var iset = new DescriptorSet {
                    I,
                    IPulse
                };
                ISet = iset;
                var vset = new DescriptorSet {
                    V,
                    VPulse
                };
                VSet = vset;
                var pulseSet = new DescriptorSet {
                    IPulse,
                    VPulse
                };
                PulseSet = pulseSet;
            }

            //-------------------------------------
            // Methods
            //-------------------------------------
            public static IDescriptor FindInSet(string value) {
                // Linear search comparing each descriptor's ToString with value. The first match
                // wins, the comparison is case-sensitive, and a null or unknown value falls
                // through to null.
                for (var i = 0; i < Set.Count; i++) {
                    var item = Set[ i ];
                    if (item.ToString() == value) {
                        return item;
                    }
                }
                // A null result lets callers such as ConvertModeStringToDescriptor treat an
                // unknown mode string as no match rather than as an error.
                return null;
            }
        }
        /// <summary>
        /// Sweep roles a channel can take. These strings are what Pack writes under "Channel.Func"
        /// and what Unpack matches through FindInSet.
        /// </summary>
        public class OutputFunction {
            public static readonly IDescriptor PrimarySweep;
            public static readonly IDescriptor SecondarySweep;
            public static readonly IDescriptor Constant;
            public static readonly IDescriptorSet Set;
            //-------------------------------------
            // constructors
            //-------------------------------------
            static OutputFunction() {
                var set = new DescriptorSet {
                    (PrimarySweep = new Agilent.B1500.DataModels.Descriptor("VAR1")),
                    (SecondarySweep = new Agilent.B1500.DataModels.Descriptor("VAR2")),
                    (Constant = new Agilent.B1500.DataModels.Descriptor("CONST"))
                };
                Set = set;
            }

            //-------------------------------------
            // Methods
            //-------------------------------------
            public static IDescriptor FindInSet(string value) {
                for (var i = 0; i < Set.Count; i++) {
                    var item = Set[ i ];
                    if (item.ToString() == value) {
                        return item;
                    }
                }
                return null;
            }
        }

        //-------------------------------------
        // Subsidiary types
        //-------------------------------------
        public delegate SmuDescriptorSet SmuQuery(SmuDescriptor unit);

        //-------------------------------------
        // member data
        //-------------------------------------
        private SmuPortScript port;
        /// <summary>
        /// Holds only members of OutputFunction.Set, because SetFunction stores the set's own
        /// instance; it starts as Constant.
        /// </summary>
        private IDescriptor function;
        /// <summary>
        /// Returns the SMUs selectable for a given unit. It starts as Fallback, which offers only
        /// that unit, until SetSmuQuery replaces it.
        /// </summary>
        private SmuQuery querySmus;

        //-------------------------------------
        // constructors
        //-------------------------------------
        #region impl.

        public MultiChannelIvSweepSmuChannelAssignment(SmuPortScript port)
            : base(port == null ? null : port.SmuDscr, port == null ? String.Empty : port.SmuDscrScript, port == null ? String.Empty : port.SmuDscr.IName, port == null ? String.Empty : port.SmuDscr.VName, port == null || port.SmuDscr.Qualifier.OutputModes.Contains(OpMode.Common) || port.SmuDscr.Qualifier.OutputModes.Count < 1 ? OpMode.Common : port.SmuDscr.Qualifier.OutputModes[ 0 ]) {
            // The base call already tolerates a null port by passing null and empty values, so a
            // null port is rejected here rather than there. The starting mode is Common when the
            // port's SMU lists Common or no modes at all; otherwise it is the first listed mode.
            // For example, modes {V, I} give V.
            Throw.ForNull(port);
            this.port = port;
            function = OutputFunction.Constant;
            // Without a query set by the caller, Units and Verify see only the port's own SMU.
            querySmus = Fallback;
        }
        /// <summary>
        /// Clones the port so the copy does not share it with x. The function descriptor is a
        /// shared static instance, so copying the reference is enough.
        /// </summary>
        protected MultiChannelIvSweepSmuChannelAssignment(MultiChannelIvSweepSmuChannelAssignment x)
            : base(x) {
            port = (SmuPortScript)((VolatileObject)x.port).Clone();
            function = x.function;
            // A custom query from x is not carried over; the clone falls back to the single-unit
            // query.
            querySmus = Fallback;
            // unit and unitScript are reread from the cloned port, so they reflect the port rather
            // than whatever the base copy took from x.
            unit = port.SmuDscr;
            unitScript = port.SmuDscrScript;
        }

        #endregion

        //-------------------------------------
        // Properties
        //-------------------------------------
        #region impl.

        public override ChannelUnitPortSetup Port {
            get {
                return port;
            }
        }
        public SmuDescriptor SmuUnit {
            get {
                // The cast assumes unit holds an SmuDescriptor; the setter accepts any value
                // assigned to it.
                return (SmuDescriptor)unit;
            }
            set {
                unit = value;
            }
        }
        public override IResourceDescriptorSet Units {
            get {
                // Asks the query for the current unit, which can differ from port.SmuDscr until
                // SyncPortScript runs.
                return querySmus(SmuUnit);
            }
        }
        public override string IName {
            get {
                // An empty iName is filled from the unit's name and cached. After that, a later
                // unit change does not refresh it unless the name is set again.
                if (iName.Length <= 0) {
                    return (iName = SmuUnit.IName);
                }
                return iName;
            }
            set {
                SetIName(value);
            }
        }
        public override string VName {
            get {
                // Same lazy fill and caching as IName, using the unit's VName.
                if (vName.Length <= 0) {
                    return (vName = SmuUnit.VName);
                }
                return vName;
            }
            set {
                SetVName(value);
            }
        }
        public override IDescriptorSet Modes {
            get {
                return OpMode.Set;
            }
        }
        public override IDescriptor Function {
            get {
                return function;
            }
            set {
                SetFunction(value);
            }
        }
        public override IDescriptorSet Functions {
            get {
                return OutputFunction.Set;
            }
        }

        #endregion

        //-------------------------------------
        // Methods
        //-------------------------------------
        #region impl.

        // IStorable
        public override object Clone() {
            return new MultiChannelIvSweepSmuChannelAssignment(this);
        }

        // ISetup
        public override void Verify() {
            // Common mode only allows the CONST function. For example, Common with VAR1 throws
            // NotConstantCommonModeException.
            if (Mode.Equals(OpMode.Common) && !function.Equals(OutputFunction.Constant)) {
                throw new NotConstantCommonModeException(unit);
            }
            // Reading IName and VName here may first fill them from the unit. If both resolve to
            // the same name, for example "I1", the channel is rejected.
            if (IName == VName) {
                throw new DuplicateChannelDataNameException(IName);
            }
        }

        // ServiceInterface.ISetup
        public override void VerifyConsistency() {
            // The null-SMU and GNDU checks run before the output-mode check, so those more
            // specific exceptions take priority.
            VerifyForNullSmu();
            VerifyForGndu();
            // Mode must be one the selected SMU lists. For example, VPulse on an SMU whose modes
            // are {I, V} throws OutputModeNotSupportedException.
            if (!SmuUnit.Qualifier.OutputModes.Contains(Mode)) {
                throw new OutputModeNotSupportedException(SmuUnit.Qualifier.Name, Mode.Name);
            }
        }

        // SetupServiceInterface.ISetup
        public override void SymbolizeUnit() {
            // When script text is pending, the unit is replaced by a virtual descriptor built from
            // the current unit and that script.
            if (unitScript != null) {
                unit = SmuDescriptor.CreateVirtual(SmuUnit, unitScript);
            }
            // Runs after the replacement, so user-set names land on the descriptor that is now
            // current.
            OverwriteUnitIvName();
        }
        public override void RecallUnit() {
            // Discards any unit change made on this object by restoring both values from the port.
            unit = port.SmuDscr;
            unitScript = port.SmuDscrScript;
        }
        public override void SyncPortScript() {
            port.SmuDscr = SmuUnit;
            port.SmuDscrScript = unitScript;
            // Pulsed is true only for IPulse or VPulse.
            port.Pulsed = OpMode.PulseSet.Contains(Mode);
        }

        // IPackable
        public override void Pack(IParameterPack package, int index) {
            // The unit is written as its script text when one is pending, otherwise as the
            // descriptor's string. The base parameters follow it, then the function.
            Throw.ForNull(package);
            package.AddParameter("Channel.Unit", index, port.SmuDscrScript == null ? port.SmuDscr.ToString() : port.SmuDscrScript);
            base.Pack(package, index);
            package.AddParameter("Channel.Func", index, function.ToString());
        }
        public override MultiChannelIvSweepChannelAssignment Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);
            // A missing parameter leaves the current unit unchanged.
            var unitParameter = package.Parameters[ "Channel.Unit", index ];
            if (unitParameter != null) {
                string value = null;
                unitParameter.GetValue(ref value);
                // If parsing fails, unit keeps its previous value and only unitScript changes. The
                // port then receives that previous unit.
                ParseAsUnit(value);
                port.SmuDscr = SmuUnit;
            }
            // The base unpacks in between, matching the order Pack wrote.
            base.Unpack(package, index);
            var funcParameter = package.Parameters[ "Channel.Func", index ];
            if (funcParameter != null) {
                string value = null;
                funcParameter.GetValue(ref value);
                // Unknown function strings are ignored, so function keeps its current value.
                var descriptor = OutputFunction.FindInSet(value);
                if (descriptor != null) {
                    SetFunction(descriptor);
                }
            }
            return this;
        }

        #endregion

        //-------------------------------------
        // Methods
        //-------------------------------------
        public void SetSmuQuery(SmuQuery unitQuery) {
            Throw.ForNull(unitQuery);
            // Units and Verify use this delegate from now on. A clone of this object does not
            // inherit it.
            querySmus = unitQuery;
        }

        /// <summary>
        /// Accepts only a unit from the query's result for the port's SMU and returns the set's own
        /// instance rather than the argument. A value not in the set throws ArgumentException.
        /// </summary>
        protected override ResourceDescriptor Verify(IResourceDescriptor value) {
            Throw.ForNull(value);
            var smus = querySmus(port.SmuDscr);
            var index = smus.IndexOf(value);
            if (index < 0) {
                throw new System.ArgumentException();
            }
            return smus[ index ];
        }
        protected override void SetUnitScript(string value) {
            try {
                // An ArgumentException from either parsing or SetUnit is caught, and the raw text
                // is kept as an unresolved unit script instead.
                SetUnit(SmuDescriptor.Parse(value));
            } catch (System.ArgumentException) {
                unitScript = value;
            }
        }
        protected override void OverwriteUnitIvName() {
            // Only non-empty names are written, and they modify the current SmuUnit in place, so
            // an empty name keeps the descriptor's own name.
            if (iName.Length > 0) {
                SmuUnit.IName = iName;
            }
            if (vName.Length > 0) {
                SmuUnit.VName = vName;
            }
        }
        protected override void ParseAsUnit(string value) {
            try {
                // A successful parse clears any pending script. A failed one keeps the old unit
                // and stores the text as script.
                unit = SmuDescriptor.Parse(value);
                unitScript = null;
            } catch (System.ArgumentException) {
                unitScript = value;
            }
        }
        protected override IDescriptor ConvertModeStringToDescriptor(string mode) {
            // Returns null for an unknown mode string.
            return OpMode.FindInSet(mode);
        }
        protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context) {
            try {
                // The script must evaluate to an SmuDescriptor. A null result or another
                // descriptor type raises NonSmuDescriptorScriptException, and so does a script
                // that yields no descriptor at all.
                var smu = context.EvaluateAsDescriptor(unitScript) as SmuDescriptor;
                if (smu == null) {
                    throw new NonSmuDescriptorScriptException(unitScript);
                }
                return smu;
            } catch (NonDescriptorScriptException) {
                throw new NonSmuDescriptorScriptException(unitScript);
            }
        }

        private void SetIName(string value) {
            // Null or whitespace-only input resets to the unit's name. Other input is trimmed, so
            // "  Id " is stored as "Id" after the label check.
            if (value == null || (value = value.Trim()).Length == 0) {
                iName = SmuUnit.IName;
                return;
            }
            // Rejects labels the scripting layer does not accept as user-defined objects before
            // iName changes.
            IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
            iName = value;
        }
        private void SetVName(string value) {
            if (value == null || (value = value.Trim()).Length == 0) {
                vName = SmuUnit.VName;
                return;
            }
            // Same label check as SetIName, applied before vName changes.
            IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
            vName = value;
        }
        private void SetFunction(IDescriptor value) {
            Throw.ForNull(value);
            // Stores the set's own instance, so later Equals checks against OutputFunction fields
            // work. Descriptors outside the set throw ArgumentException.
            var index = OutputFunction.Set.IndexOf(value);
            if (index < 0) {
                throw new System.ArgumentException();
            }
            function = OutputFunction.Set[ index ];
        }
        private void VerifyForGndu() {
            // A GNDU unit is only allowed in Common mode.
            if (SmuUnit.Qualifier is GnduQualifier && !Mode.Equals(OpMode.Common)) {
                throw new SmuGnduNotCommonModeException();
            }
        }
        private void VerifyForNullSmu() {
            // A null SMU cannot be the primary sweep (VAR1); VAR2 and CONST pass this check.
            if (SmuUnit.Qualifier is NullSmuQualifier && Function.Equals(OutputFunction.PrimarySweep)) {
                throw new PrimarySweepNotSupportedException();
            }
        }
        /// <summary>
        /// Default query: a one-element set holding just the given unit, so the channel can pick
        /// only its current SMU.
        /// </summary>
        private static SmuDescriptorSet Fallback(SmuDescriptor unit) {
            SmuDescriptor[] item = { unit };
            return new SmuDescriptorSet(item);
        }
    }
}
