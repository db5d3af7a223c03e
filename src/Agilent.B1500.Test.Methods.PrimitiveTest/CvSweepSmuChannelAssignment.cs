/*
 * Binds one SMU port to a C-V sweep channel and holds the channel's unit descriptor, optional unit
 * script, current and voltage data names, output mode and output function. The port is the backing
 * store: RecallUnit copies its descriptor and script into the channel, and SyncPortScript writes
 * them back. SymbolizeUnit turns a scripted unit into a virtual descriptor and pushes custom data
 * names into it. Selectable units come from an SmuQuery delegate, and candidate units are checked
 * against that set. Verify checks how mode, function and names fit together, while
 * VerifyConsistency checks them against the chosen SMU's capabilities.
 */
using System;
using System.Collections.Generic;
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

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class CvSweepSmuChannelAssignment : CvSweepChannelAssignment
    {
        private SmuPortScript port;
        private IDescriptor function;
        private SmuQuery querySmus;

        /// <summary>
        /// The initial mode is Common when the SMU lists it or lists no modes at all, otherwise it
        /// is the first listed mode; for an SMU listing only V then I, the channel starts in V. The
        /// function always starts as Constant.
        /// </summary>
        public CvSweepSmuChannelAssignment(SmuPortScript port)
            : base(port == null ? null : port.SmuDscr, port == null ? string.Empty : port.SmuDscrScript,
            port == null ? string.Empty : ((SpaSmuDescriptor)port.SmuDscr).IName,
            port == null ? string.Empty : ((SpaSmuDescriptor)port.SmuDscr).VName,
            port.SmuDscr.Qualifier.OutputModes.Contains(OpMode.Common) || port.SmuDscr.Qualifier.OutputModes.Count < 1 ? OpMode.Common : port.SmuDscr.Qualifier.OutputModes[0])
        {
            Throw.ForNull(port);
            this.port = port;
            this.function = OutputFunction.Constant;
            this.querySmus = new SmuQuery(Fallback);
        }

        /// <summary>
        /// The port is cloned, and unit and script are re-read from the clone, so the copy does not
        /// share the original's port. The unit query is reset to the fallback, so a query installed
        /// through SetSmuQuery is not carried into the copy.
        /// </summary>
        protected CvSweepSmuChannelAssignment(CvSweepSmuChannelAssignment x) : base(x)
        {
            this.port = (SmuPortScript)((VolatileObject)x.port).Clone();
            this.function = x.function;
            this.unit = this.port.SmuDscr;
            this.unitScript = this.port.SmuDscrScript;
            this.querySmus = new SmuQuery(Fallback);
        }

        public override ChannelUnitPortSetup Port
        {
            get { return port; }
        }

        public SmuDescriptor SmuUnit
        {
            get { return (SmuDescriptor)unit; }
            set { Unit = value; }
        }

        public override IResourceDescriptorSet Units
        {
            // Asks the current query for the units that may be chosen for this channel.
            get { return querySmus(SmuUnit); }
        }

        public override string IName
        {
            // An empty stored name is filled lazily from the descriptor's default current name and
            // kept from then on.
            get { return iName.Length <= 0 ? iName = ((SpaSmuDescriptor)SmuUnit).IName : iName; }
            set { SetIName(value); }
        }

        public override string VName
        {
            // Same lazy fill as IName, using the descriptor's default voltage name.
            get { return vName.Length <= 0 ? vName = ((SpaSmuDescriptor)SmuUnit).VName : vName; }
            set { SetVName(value); }
        }

        public override IDescriptorSet Modes
        {
            get { return OpMode.Set; }
        }

        public override IDescriptor Function
        {
            get { return function; }
            set { SetFunction(value); }
        }

        public override IDescriptorSet Functions
        {
            get { return OutputFunction.Set; }
        }

        public override bool Removable
        {
            get { return true; }
        }

        public override object Clone()
        {
            return new CvSweepSmuChannelAssignment(this);
        }

        /// <summary>
        /// Replaces the unit lookup used by Units and by the unit check; null is rejected.
        /// </summary>
        public void SetSmuQuery(SmuQuery unitQuery)
        {
            Throw.ForNull(unitQuery);
            querySmus = unitQuery;
        }

        /// <summary>
        /// Checks rules that need no SMU data: Common mode allows only a Constant function, the
        /// primary sweep must run in V mode, and the current and voltage data names must differ.
        /// </summary>
        public override void Verify()
        {
            if (Mode.Equals(OpMode.Common) && !function.Equals(OutputFunction.Constant))
            {
                throw new PrimitiveTest.ServiceInterface.NotConstantCommonModeException(unit);
            }
            if (function.Equals(OutputFunction.PrimarySweep) && !Mode.Equals(OpMode.V))
            {
                throw new PrimitiveTest.ServiceInterface.CvSweepVar1NotVModeException();
            }
            if (IName == VName)
            {
                throw new PrimitiveTest.ServiceInterface.DuplicateChannelDataNameException(IName);
            }
        }

        /// <summary>
        /// Checks against the chosen SMU: a null SMU cannot drive the primary sweep, a ground unit
        /// must stay in Common mode, and the mode must be one the SMU lists.
        /// </summary>
        public override void VerifyConsistency()
        {
            VerifyForNullSmu();
            VerifyForGndu();
            if (!SmuUnit.Qualifier.OutputModes.Contains(this.Mode))
            {
                throw new PrimitiveTest.ServiceInterface.OutputModeNotSupportedException(SmuUnit.Qualifier.Name, Mode.Name);
            }
        }

        public override void RecallUnit()
        {
            this.unit = port.SmuDscr;
            this.unitScript = port.SmuDscrScript;
        }

        /// <summary>
        /// Only a scripted unit is replaced by a virtual descriptor built from the current unit and
        /// its script; custom names are written into the descriptor in both cases.
        /// </summary>
        public override void SymbolizeUnit()
        {
            if (unitScript != null)
            {
                this.unit = SmuDescriptor.CreateVirtual(SmuUnit, this.unitScript);
            }
            OverwriteUnitIvName();
        }

        public override void SyncPortScript()
        {
            port.SmuDscr = SmuUnit;
            port.SmuDscrScript = this.unitScript;
        }

        public override void Pack(IParameterPack package, int index)
        {
            // The unit is written as its script text when one exists, otherwise as the
            // descriptor's text, so Unpack can restore either form through ParseAsUnit.
            Throw.ForNull(package);
            package.AddParameter("Channel.Unit", index, port.SmuDscrScript == null ? port.SmuDscr.ToString() : port.SmuDscrScript);
            base.Pack(package, index);
            package.AddParameter("Channel.Func", index, function.ToString());
        }

        public override CvSweepChannelAssignment Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // Each parameter is optional, and a missing one leaves the current value. After
            // parsing, only the port's descriptor is updated from the channel.
            var param = package.Parameters["Channel.Unit", index];
            if (param != null)
            {
                string value = null;
                param.GetValue(ref value);
                ParseAsUnit(value);
                port.SmuDscr = SmuUnit;
            }
            base.Unpack(package, index);
            var param1 = package.Parameters["Channel.Func", index];
            if (param1 != null)
            {
                string value = null;
                param1.GetValue(ref value);
                // Unrecognised function text is ignored rather than rejected.
                IDescriptor function = OutputFunction.FindInSet(value);
                if (function != null)
                {
                    this.SetFunction(function);
                }
            }
            return this;
        }

        #region TemplateMethod: Abstracts CvSweepChannelAssignment
        /// <summary>
        /// Accepts a unit only if the query for the port's SMU returns a set containing it, and
        /// returns the set's own entry rather than the argument; anything else raises
        /// ArgumentException.
        /// </summary>
        protected override ResourceDescriptor Verify(IResourceDescriptor value)
        {
            Throw.ForNull(value);
            var resources = querySmus(port.SmuDscr);
            var indexOf = resources.IndexOf(value);
            if (indexOf < 0)
            {
                throw new ArgumentException();
            }
            return resources[indexOf];
        }

        /// <summary>
        /// Text that parses as an SMU descriptor becomes the unit; any other text is kept as a
        /// script to be evaluated later.
        /// </summary>
        protected override void SetUnitScript(string value)
        {
            try
            {
                SetUnit(SmuDescriptor.Parse(value));
            }
            catch (ArgumentException)
            {
                unitScript = value;
            }
        }

        /// <summary>
        /// A non-SMU result and the base class's non-resource error both surface as
        /// NonSmuDescriptorScriptException carrying the script text.
        /// </summary>
        protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context)
        {
            try
            {
                var unit = base.EvaluateUnitScript(context) as SmuDescriptor;
                if (unit == null)
                {
                    throw new PrimitiveTest.ServiceInterface.NonSmuDescriptorScriptException(this.unitScript);
                }
                return unit;
            }
            catch (Test.Methods.ServiceInterface.NonResourceDescriptorScriptException ex)
            {
                throw new Test.Methods.PrimitiveTest.ServiceInterface.NonSmuDescriptorScriptException(ex.Expression);
            }
        }

        /// <summary>
        /// Only non-empty names are written into the descriptor; empty ones leave its defaults.
        /// </summary>
        protected override void OverwriteUnitIvName()
        {
            if (iName.Length > 0)
            {
                ((SpaSmuDescriptor)SmuUnit).IName = iName;
            }
            if (vName.Length > 0)
            {
                ((SpaSmuDescriptor)SmuUnit).VName = vName;
            }
        }

        /// <summary>
        /// A successful parse sets the unit and clears any earlier script, so the parsed descriptor
        /// takes over.
        /// </summary>
        protected override void ParseAsUnit(string value)
        {
            try
            {
                unit = SmuDescriptor.Parse(value);
                unitScript = null;
            }
            catch (ArgumentException)
            {
                unitScript = value;
            }
        }

        protected override IDescriptor ConvertModeStringToDescriptor(string mode)
        {
            return OpMode.FindInSet(mode);
        }
        #endregion

        /// <summary>
        /// Null or blank text resets the name to the descriptor's default current name. Other text
        /// is trimmed and checked as a user-defined label before it is stored, so " Id " is stored
        /// as "Id".
        /// </summary>
        private void SetIName(string value)
        {
            if (value == null || (value = value.Trim()).Length == 0)
            {
                this.iName = ((SpaSmuDescriptor)SmuUnit).IName;
            }
            else
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
                this.iName = value;
            }
        }

        private void SetVName(string value)
        {
            if (value == null || (value = value.Trim()).Length == 0)
            {
                this.vName = ((SpaSmuDescriptor)SmuUnit).VName;
            }
            else
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
                this.vName = value;
            }
        }

        /// <summary>
        /// Stores the set's own instance of a function equal to the value; a function outside
        /// OutputFunction.Set raises ArgumentException.
        /// </summary>
        private void SetFunction(IDescriptor value)
        {
            Throw.ForNull(value);
            int indexOf = OutputFunction.Set.IndexOf(value);
            if (indexOf < 0)
            {
                throw new ArgumentException();
            }
            function = OutputFunction.Set[indexOf];
        }

        private void VerifyForGndu()
        {
            if (SmuUnit.Qualifier is GnduQualifier && !Mode.Equals(OpMode.Common))
            {
                throw new Test.Methods.PrimitiveTest.ServiceInterface.SmuGnduNotCommonModeException();
            }
        }

        private void VerifyForNullSmu()
        {
            if (SmuUnit.Qualifier is NullSmuQualifier && Function.Equals(OutputFunction.PrimarySweep))
            {
                throw new Test.Methods.PrimitiveTest.ServiceInterface.PrimarySweepNotSupportedException();
            }
        }

        /// <summary>
        /// Default query: a set built from the given unit alone.
        /// </summary>
        private static SmuDescriptorSet Fallback(SmuDescriptor unit)
        {
            return new SmuDescriptorSet(unit);
        }
        public class OpMode
        {
            public static readonly IDescriptor I = SmuOutputModeDescriptor.I;
            public static readonly IDescriptor V = SmuOutputModeDescriptor.V;
            public static readonly IDescriptor Common = SmuOutputModeDescriptor.Common;
            public static readonly IDescriptorSet Set = new DescriptorSet { I, V, Common };
            public static readonly IDescriptorSet ISet = new DescriptorSet { I };
            public static readonly IDescriptorSet VSet = new DescriptorSet { V };

            /// <summary>
            /// Matches by exact, case-sensitive display text and returns null when nothing matches.
            /// </summary>
            public static IDescriptor FindInSet(string value)
            {
                for (var index = 0; index < OpMode.Set.Count; ++index)
                {
                    if (OpMode.Set[index].ToString() == value)
                    {
                        return OpMode.Set[index];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Supplies the selectable units for a given SMU descriptor.
        /// </summary>
        public delegate SmuDescriptorSet SmuQuery(SmuDescriptor unit);
    }
}
