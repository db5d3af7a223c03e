/*
 * Abstract base for one channel of a CV sweep. It holds the channel's unit, given either as a
 * resource descriptor or as a script that resolves to one, along with its current and voltage data
 * names and its output mode. Setting Unit clears any script. While a script is set, TestUnit and
 * EvaluateUnit resolve it against a script context. Pack and Unpack save and restore the names and
 * mode under per-index parameter keys. Subclasses supply the allowed modes and functions,
 * verification, and the conversion of mode strings.
 */
using System;

using Agilent.B1500.ObjectModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;

using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class CvSweepChannelAssignment : AutoMarshalByRefObject, ICvSweepChannelAssignment, ICloneable, IPackableItem
    {
        public abstract ChannelUnitPortSetup Port { get; }

        public abstract IResourceDescriptorSet Units { get; }
        IResourceDescriptorSet ICvSweepChannelAssignment.Units { get { return this.Units; } }

        /// <summary>
        /// When unitScript is not null, TestUnit and EvaluateUnit resolve the unit from the script
        /// instead of using this field.
        /// </summary>
        protected ResourceDescriptor unit = null;
        /// <summary>
        /// The value is verified by the subclass, and SetUnit then clears unitScript, so a direct
        /// unit replaces a scripted one.
        /// </summary>
        IResourceDescriptor ICvSweepChannelAssignment.Unit { get { return unit; } set { this.SetUnit(this.Verify(value)); } }
        public ResourceDescriptor Unit { get { return unit; } set { this.SetUnit(this.Verify((IResourceDescriptor)value)); } }
        protected string unitScript = null;
        public string UnitScript { get { return unitScript; } set { SetUnitScript(value); } }
        public abstract string IName { get; set; }
        public abstract string VName { get; set; }
        /// <summary>
        /// An empty name means the channel has no such name; the conflict checks and
        /// PoolResourceLabel skip empty names.
        /// </summary>
        protected string iName = string.Empty;
        protected string vName = string.Empty;

        private IDescriptor mode = null;
        public abstract IDescriptorSet Modes { get; }
        public IDescriptor Mode { get { return this.mode; } set { this.SetMode(value); } }
        public abstract IDescriptor Function { get; set; }
        public abstract IDescriptorSet Functions { get; }
        public abstract bool Removable { get; }

        /// <summary>
        /// Throws when either non-empty name of this channel equals either name of the other. For
        /// example, if this IName is "I1" and the other VName is "I1", it throws with "I1". The
        /// IName pair is checked before the VName pair.
        /// </summary>
        public void AssertNoDatumNameConfliction(CvSweepChannelAssignment channel)
        {
            if (channel == null) { throw new ArgumentNullException(); }
            if ((this.IName == channel.IName && this.IName != string.Empty) ||
                (this.IName == channel.VName && this.IName != string.Empty))
            { throw new DuplicateChannelDataNameException(this.IName); }
            if ((this.VName == channel.IName && this.VName != string.Empty) ||
                (this.VName == channel.VName && this.VName != string.Empty))
            { throw new DuplicateChannelDataNameException(this.VName); }
        }

        /// <summary>
        /// A null array is ignored, and empty strings in it never count as a conflict.
        /// </summary>
        public void AssertNoDatumNameConfliction(params string[] opts)
        {
            if (opts == null) { return; }
            foreach (var opt in opts)
            {
                if ((this.IName == opt && opt != string.Empty) ||
                    (this.VName == opt && opt != string.Empty))
                { throw new DuplicateChannelDataNameException(opt); }
            }
        }

        /// <summary>
        /// Resolves the unit without storing it, whereas EvaluateUnit writes the result into unit.
        /// </summary>
        public ResourceDescriptor TestUnit(IScriptContext context)
        {
            Throw.ForNull(context);
            if (this.unitScript == null) { return this.unit; }
            return this.EvaluateUnitScript(context);
        }

        /// <summary>
        /// OverwriteUnitIvName runs even when there is no script, after any script result has been
        /// stored.
        /// </summary>
        public void EvaluateUnit(IScriptContext context)
        {
            Throw.ForNull(context);
            if (this.unitScript != null)
            { this.unit = this.EvaluateUnitScript(context); }
            this.OverwriteUnitIvName();
        }

        /// <summary>
        /// Keys are shared across channels and told apart by index, so each channel in a package
        /// must use its own index.
        /// </summary>
        public virtual void Pack(Agilent.B1500.Transport.IParameterPack package, int index)
        {
            Throw.ForNull(package);
            package.AddParameter("Channel.IName", index, this.iName);
            package.AddParameter("Channel.VName", index, this.vName);
            package.AddParameter("Channel.Mode", index, this.mode.ToString());
        }

        void IPackableItem.Unpack(IParameterPack package, int index)
        {
            this.Unpack(package, index);
        }

        /// <summary>
        /// A parameter missing from the package leaves the current value as it is. A mode string
        /// that converts to null is ignored, and any other result goes through SetMode, which
        /// rejects modes not in Modes. Returns this.
        /// </summary>
        public virtual CvSweepChannelAssignment Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            var ivname = package.Parameters["Channel.IName", index] as Parameter;
            if (ivname != null)
            {
                string tmp = null;
                ivname.GetValue(ref tmp);
                this.iName = tmp;
            }
            var vname = package.Parameters["Channel.VName", index] as Parameter;
            if (vname != null)
            {
                string tmp = null;
                vname.GetValue(ref tmp);
                this.vName = tmp;
            }
            var descriptor = package.Parameters["Channel.Mode", index] as Parameter;
            if (descriptor != null)
            {
                string str = null;
                descriptor.GetValue(ref str);
                var modes = this.ConvertModeStringToDescriptor(str);
                if (modes != null) { SetMode(modes); }
            }
            return this;
        }

        public abstract object Clone();

        /// <summary>
        /// Assigns the fields directly, without Verify or SetMode, so the mode is not checked
        /// against Modes here.
        /// </summary>
        public CvSweepChannelAssignment(ResourceDescriptor unit, string unitScript, string iName, string vName, IDescriptor mode)
        {
            this.unit = unit;
            this.unitScript = unitScript;
            this.iName = iName;
            this.vName = vName;
            this.mode = mode;
        }
        /// <summary>
        /// Copies the field values as they are; descriptor references are shared with the source.
        /// </summary>
        protected CvSweepChannelAssignment(CvSweepChannelAssignment x)
        {
            this.unit = x.unit;
            this.unitScript = x.unitScript;
            this.iName = x.iName;
            this.vName = x.vName;
            this.mode = x.mode;
        }

        public abstract void Verify();
        public abstract void VerifyConsistency();
        public abstract void SymbolizeUnit();
        public abstract void RecallUnit();
        public abstract void SyncPortScript();
        /// <summary>
        /// Scripted units are skipped. The label is "VName/IName" when both names are set,
        /// otherwise whichever one is non-empty. For example, "Vg" and "Ig" give "Vg/Ig", "" and
        /// "Ig" give "Ig", and two empty names add nothing. The names are read through the
        /// overridable properties.
        /// </summary>
        public void PoolResourceLabel(ResourceLabelTable labels)
        {
            Throw.ForNull(labels);
            if (this.unitScript != null) { return; }
            var ivn = this.VName;
            var vin = this.IName;
            if (0 < ivn.Length)
            {
                labels.Add(this.unit, 0 < vin.Length ? ivn + '/' + vin : ivn);
            }
            else if (0 < vin.Length)
            { labels.Add(this.unit, vin); }
        }

        protected abstract ResourceDescriptor Verify(IResourceDescriptor value);
        protected abstract void SetUnitScript(string value);
        protected abstract void OverwriteUnitIvName();
        protected abstract void ParseAsUnit(string value);
        protected abstract IDescriptor ConvertModeStringToDescriptor(string mode);

        /// <summary>
        /// Both a script that is not a descriptor and one that yields a non-resource descriptor end
        /// as NonResourceDescriptorScriptException carrying the script text.
        /// </summary>
        protected virtual ResourceDescriptor EvaluateUnitScript(IScriptContext context)
        {
            try
            {
                var unit = context.EvaluateAsDescriptor(this.unitScript) as ResourceDescriptor;
                if (unit == null) { throw new NonResourceDescriptorScriptException(this.unitScript); }
                return unit;
            }
            catch (NonDescriptorScriptException) { throw new NonResourceDescriptorScriptException(this.unitScript); }
        }
        protected void SetUnit(ResourceDescriptor unit) { this.unit = unit; this.unitScript = null; }
        /// <summary>
        /// Rejects null and values not found in Modes, then stores the element of Modes at the
        /// matching index rather than the object passed in.
        /// </summary>
        protected void SetMode(IDescriptor value)
        {
            Throw.ForNull(value);
            var index = this.Modes.IndexOf(value);
            if (index < 0) { throw new ArgumentException(); }
            this.mode = this.Modes[index];
        }

        public delegate void EventHandler(CvSweepChannelAssignment sender, EventArgs args);

        /// <summary>
        /// The two function descriptors, VAR1 and CONST, are created once in the static constructor
        /// and collected in Set.
        /// </summary>
        public class OutputFunction
        {
            public static readonly IDescriptor PrimarySweep;
            public static readonly IDescriptor Constant;
            public static readonly IDescriptorSet Set;

            static OutputFunction()
            {
                var set = new DescriptorSet();
                set.Add(PrimarySweep = new Descriptor("VAR1"));
                set.Add(Constant = new Descriptor("CONST"));
                Set = set;
            }
            /// <summary>
            /// Linear search comparing each descriptor's ToString with ordinal string equality.
            /// Returns null when nothing matches.
            /// </summary>
            public static IDescriptor FindInSet(string value)
            {
                for (int i = 0; i < Set.Count; i++)
                {
                    if (Set[i].ToString() == value) { return Set[i]; }
                }
                return null;
            }
        }
    }
}
