/*
 * Ties a channel assignment to the CMU descriptor stored in a CmuPortScript. It holds either a
 * concrete descriptor in unit or, when the text does not parse as one, the raw text in unitScript.
 * RecallUnit copies both values from the port, and SyncPortScript writes them back. Pack and
 * Unpack move the unit through the "Channel.Unit" parameter. The descriptors on offer and the ones
 * accepted come from a replaceable CmuQuery delegate, which by default yields only the descriptor
 * it is given.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    public class VersatileCmuChannelAssignment : VersatileChannelAssignment {

        /// <summary>
        /// Maps a descriptor to the set an assignment may choose from; both Units and Verify call
        /// it.
        /// </summary>
        public delegate CmuDescriptorSet CmuQuery(CmuDescriptor unit);

        CmuPortScript port;

        /// <summary>
        /// Starts as Fallback and is replaced only through SetCmuQuery.
        /// </summary>
        CmuQuery queryCmus;

        /// <summary>
        /// The conditionals let the base constructor run without dereferencing a null port, so the
        /// null check below is what reports the missing argument.
        /// </summary>
        public VersatileCmuChannelAssignment(CmuPortScript port)
            : base(
                port == null ? null : port.CmuDscr,
                port == null ? string.Empty : port.CmuDscrScript,
                string.Empty,
                port == null ? string.Empty : port.CmuDscr.VName
            ) {
            Throw.ForNull(port);
            this.port = port;
            this.queryCmus = new CmuQuery(Fallback);
        }

        protected VersatileCmuChannelAssignment(VersatileCmuChannelAssignment x) : base(x) {
            // Cloning the port and then reading unit and unitScript from the clone keeps the copy
            // from sharing the port object with the source. The query is reset to Fallback, so a
            // delegate set with SetCmuQuery is not carried into the copy.
            port = (CmuPortScript)x.port.Clone();
            unit = port.CmuDscr;
            unitScript = port.CmuDscrScript;
            queryCmus = new CmuQuery(Fallback);
        }

        public override ChannelUnitPortSetup Port {
            get {
                return port;
            }
        }

        public CmuDescriptor CmuUnit {
            get {
                return ((CmuDescriptor)unit);
            }
            set {
                Unit = value;
            }
        }

        public override IResourceDescriptorSet Units {
            get {
                // Queries with the current unit, whereas Verify queries with the port's
                // descriptor.
                return queryCmus.Invoke(CmuUnit);
            }
        }

        public override string IName {
            get {
                return string.Empty;
            }
            set {
                Throw.ForNull(value);
                // Only the empty string is accepted, and the getter always reports empty.
                if (value != string.Empty)
                    throw (new ArgumentException());
                iName = value;
            }
        }

        public override string VName {
            get {
                // An unset name falls back to the unit's name and caches it in vName.
                if (vName.Length <= 0)
                    return (vName = CmuUnit.VName);
                return vName;
            }
            set {
                // Null or whitespace resets the name to the unit's name. Anything else is trimmed
                // and must pass the user-defined label check, e.g. " Vg " is stored as "Vg".
                if (value == null || (value = value.Trim()) == string.Empty) {
                    vName = CmuUnit.VName;
                    return;
                }
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
                vName = value;
            }
        }

        public override object Clone() {
            return new VersatileCmuChannelAssignment(this);
        }

        public void SetCmuQuery(CmuQuery unitQuery) {
            Throw.ForNull(unitQuery);
            queryCmus = unitQuery;
        }

        public override void Verify() { }

        public override void RecallUnit() {
            unit = port.CmuDscr;
            unitScript = port.CmuDscrScript;
        }

        public override void SymbolizeUnit() {
            // With script text present, the unit is replaced by a virtual descriptor built from
            // the current unit and that text, and then any user name is pushed onto it.
            if (unitScript != null)
                unit = CmuDescriptor.CreateVirtual(CmuUnit, unitScript);
            OverwriteUnitIvName();
        }

        public override void SyncPortScript() {
            // Pack reads the port rather than unit and unitScript, so unit edits reach a package
            // only after this call.
            port.CmuDscr = (CmuDescriptor)unit;
            port.CmuDscrScript = unitScript;
        }

        public override void Pack(IParameterPack package, int index) {
            Throw.ForNull(package);
            // Script text, when set, is packed in preference to the descriptor's string form.
            base.Pack(package, index);
            package.AddParameter(
                "Channel.Unit",
                index,
                port.CmuDscrScript == null ? port.CmuDscr.ToString() : port.CmuDscrScript
                );
        }

        public override VersatileChannelAssignment Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);
            Parameter pu = package.Parameters["Channel.Unit", index];
            // A missing entry leaves everything unchanged. Otherwise ParseAsUnit either sets unit
            // or keeps the text in unitScript, and port.CmuDscr then receives CmuUnit, which after
            // a failed parse is still the earlier unit.
            if (pu != null) {
                string value = null;
                pu.GetValue(ref value);
                ParseAsUnit(value);
                port.CmuDscr = CmuUnit;
            }
            base.Unpack(package, index);
            return this;
        }

        protected override void SymbolizeUnitDescriptor() {
            if (unitScript != null)
                unit = CmuDescriptor.CreateVirtual(CmuUnit, unitScript);
        }

        protected override ResourceDescriptor Verify(IResourceDescriptor value) {
            Throw.ForNull(value);
            // Looks the value up in the set queried for the port's descriptor and returns the
            // set's own element, so the stored descriptor is the queried instance, not the
            // caller's object. With Fallback, only a value matching the port's descriptor passes;
            // any other value throws ArgumentException.
            CmuDescriptorSet queried = queryCmus.Invoke(port.CmuDscr);
            int index = queried.IndexOf(value);
            if (index < 0) throw new ArgumentException();
            return queried[index];
        }

        protected override void SetUnitScript(string value) {
            try {
                // An ArgumentException from either the parse or SetUnit is caught, which keeps the
                // text as unitScript and leaves the unit untouched.
                SetUnit(CmuDescriptor.Parse(value));
            }
            catch (ArgumentException) {
                unitScript = value;
            }
        }

        protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context) {
            try {
                // A non-CMU result and the base's NonResourceDescriptorScriptException both
                // surface as NonCmuDescriptorScriptException.
                CmuDescriptor value = base.EvaluateUnitScript(context) as CmuDescriptor;
                if (value == null)
                    throw (new NonCmuDescriptorScriptException(unitScript));
                return value;
            }
            catch (NonResourceDescriptorScriptException e) {
                throw (new NonCmuDescriptorScriptException(e.Expression));
            }
        }

        protected override void OverwriteUnitIvName() {
            // Renames the descriptor object itself; after RecallUnit, that object is also
            // port.CmuDscr.
            if (this.vName.Length > 0)
                CmuUnit.VName = this.vName;
        }

        protected override void ParseAsUnit(string value) {
            try {
                // Clearing the script keeps SymbolizeUnit from later replacing the parsed unit.
                unit = CmuDescriptor.Parse(value);
                unitScript = null;
            }
            catch (ArgumentException) {
                unitScript = value;
            }
        }

        static CmuDescriptorSet Fallback(CmuDescriptor unit) {
            // Given unit U, returns the one-element set {U}.
            return new CmuDescriptorSet(new CmuDescriptor[] { unit });
        }

    };

}
