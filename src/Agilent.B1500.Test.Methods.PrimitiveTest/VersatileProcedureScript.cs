/*
 * Script form of the procedure setup, in which bias retention may be held as unresolved script
 * text instead of a switch value. Evaluate runs the base checks, resolves that text against
 * Switch.Set, then evaluates each command that is a script. Pack and Unpack carry the
 * primary-setup switch, the retention (as text or as a switch) and one parameter group per
 * command. XML serialization of the commands goes through ScriptSequenceIO with CommandScript
 * items.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    [XmlRoot("VersatileProcedureScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class VersatileProcedureScript :
        VersatileProcedureSetup, IVersatileProcedureScript {

        /// <summary>
        /// Null when retention is a plain switch value; otherwise, the text that Evaluate resolves.
        /// </summary>
        string biasRetentionScript;

        public VersatileProcedureScript()
            : base(new NullSetupContext(), new CommandScriptSequence()) {
            biasRetentionScript = null;
        }

        protected VersatileProcedureScript(VersatileProcedureScript x)
            : base(x) {
            biasRetentionScript = x.biasRetentionScript;
        }

        [XmlIgnore]
        public override CommandSetup[] SetupSequenceIO {
            // Returns null and ignores writes so that ScriptSequenceIO is the single XML path for
            // the commands.
            get { return null; }
            set { }
        }

        [XmlArrayItem(typeof(CommandScript))]
        public virtual CommandSetup[] ScriptSequenceIO {
            get {
                return base.SetupSequenceIO;
            }
            set {
                base.SetupSequenceIO = value;
            }
        }

        [XmlIgnore]
        ICommandScriptSequence IVersatileProcedureScript.Sequence {
            get { return Sequence; }
        }

        [XmlIgnore]
        public new CommandScriptSequence Sequence {
            get {
                return (CommandScriptSequence)base.Sequence;
            }
        }

        [XmlIgnore]
        public override IDescriptor BiasRetention {
            get {
                return base.BiasRetention;
            }
            set {
                base.BiasRetention = value;
                // Choosing a concrete value drops any script text, but setting BiasRetentionScript
                // does not clear the switch in turn.
                biasRetentionScript = null;
            }
        }

        public string BiasRetentionScript {
            get {
                return biasRetentionScript;
            }
            set {
                biasRetentionScript = value;
            }
        }

        [XmlIgnore]
        public string PostOutputScript {
            get { return string.Empty; }
            set { }
        }

        public override object Clone() {
            return new VersatileProcedureScript(this);
        }

        public void Evaluate(IScriptContext context) {

            Throw.ForNull(context);

            // Base checks come first, then retention, then the commands in order; a command that
            // is not an IScript is skipped.
            base.Verify();
            EvaluateBiasRetentionScript(context);
            for (int i = 0; i < Sequence.Count; i++) {
                IScript commandScript = Sequence[i] as IScript;
                if (commandScript != null)
                    commandScript.Evaluate(context);
            }
        }

        public void Pack(IParameterPack package) {

            Throw.ForNull(package);

            package.AddParameter("Measurement.ProcedureOption.PrimarySetup", 0, base.PrimarySetup.ToString());
            // While script text is set, it is packed instead of the switch, even after Evaluate
            // has resolved it.
            if (BiasRetentionScript != null)
                package.AddParameter("Measurement.PostOutput.Retension", 0,
                    BiasRetentionScript);
            else
                package.AddParameter("Measurement.PostOutput.Retension", 0,
                    base.BiasRetention.ToString());

            // Sequence
            for (int i = 0; i < Sequence.Count; i++) {
                IPackableItem item = Sequence[i] as IPackableItem;
                if (item != null)
                    item.Pack(package, i);
            }
        }

        public void Unpack(IParameterPack package) {

            Throw.ForNull(package);

            Parameter p;
            string v;

            p = package.Parameters["Measurement.ProcedureOption.PrimarySetup"];
            if (p != null) {
                v = null;
                p.GetValue(ref v);
                // An unrecognized value leaves PrimarySetup unchanged.
                Switch swt = Switch.FindInSet(v);
                if (swt != null)
                    base.PrimarySetup = swt;
            }

            p = package.Parameters["Measurement.PostOutput.Retension"];
            if (p != null) {
                v = null;
                p.GetValue(ref v);
                // A known switch name becomes BiasRetention and clears any script. Any other text
                // is kept as BiasRetentionScript for Evaluate to resolve.
                Switch swt = Switch.FindInSet(v);
                if (swt != null)
                    BiasRetention = swt;
                else
                    BiasRetentionScript = v;
            }

            // Sequence
            Sequence.Clear();
            // Commands are rebuilt one per "Measurement.Procedure.Mnemonic" entry, each unpacking
            // from that parameter's Index.
            int[] indices = package.Parameters.IndicesOf("Measurement.Procedure.Mnemonic");
            for (int i = 0; i < indices.Length; i++) {
                IPackableItem item = Sequence.Add();
                Parameter p2 = package.Parameters[indices[i]];
                item.Unpack(package, p2.Index);
            }
        }

        protected override CommandSetupSequence CreateSequence(CommandSetup[] setups) {
            return new CommandScriptSequence(setups);
        }

        void EvaluateBiasRetentionScript(IScriptContext context) {
            // Without script text, the current switch value stands.
            if (biasRetentionScript == null)
                return;
            try {
                // Assigns base.BiasRetention directly, bypassing this class's setter, so the
                // script text survives resolution and is re-evaluated on every call. E.g. text
                // that evaluates to a name in Switch.Set sets that switch, while any other string
                // throws BiasRetentionOutOfOptionsException carrying the value and the allowed
                // set.
                base.BiasRetention = DescriptorResolver.Resolve(context.EvaluateAsString(biasRetentionScript), Switch.Set);
            }
            catch (NonStringScriptException) {
                // A script that does not yield a string propagates unchanged.
                throw;
            }
            catch (UnresolvedDescriptorException e) {
                throw (new BiasRetentionOutOfOptionsException(e.Value, Switch.Set));
            }
        }

    };

}
