namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    /// <summary>
    /// Represents a CV Sweep measurement monitor configuration applied when executed as a scripted setup.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("CvSweepMonitorScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class CvSweepMonitorScript : Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup, Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ICvSweepMonitorScript, Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.ICvSweepMonitorSetup, Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelCmuMonitorScript, Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.IMultiChannelCmuMonitorSetup, Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelSmuMonitorScript, Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.IMultiChannelSmuMonitorSetup, IScript, IPackable {

        /// <summary>
        /// Initializes a new instance of the <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepMonitorScript"/> class.
        /// </summary>
        public CvSweepMonitorScript() : base(new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.NullSetupContext(), new MonitorScriptSequence(), new MonitorScriptSequence()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepMonitorScript"/> class.
        /// </summary>
        /// <param name="x">A prototype <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepMonitorScript"/> to clone.</param>
        protected CvSweepMonitorScript(CvSweepMonitorScript x) : base(x) {
        }

        #region [  Public Properties ]
        /// <summary>
        /// Gets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SetupSequenceIO"/>) or
        /// sets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SetupSequenceIO"/>) the script sequence of measurement monitor setups.
        /// </summary>
        /// <value>
        /// The script sequence of measurement monitor setups.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] SetupSequenceIO {
            get {
                // Together with XmlIgnore, returning null keeps the base element out of the XML.
                // The setter drops input, so the data travels only through ScriptSequenceIO.
                return null;
            }
            set {
            }
        }

        /// <summary>
        /// Gets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SetupSequenceIO"/>) or
        /// sets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SetupSequenceIO"/>) the script sequence of measurement monitor setups.
        /// </summary>
        /// <value>
        /// The script sequence of measurement monitor setups.
        /// </value>
        [System.Xml.Serialization.XmlArrayItem(typeof(CmuCMonitorScript))]
        [System.Xml.Serialization.XmlArrayItem(typeof(SmuIvMonitorScript))]
        public virtual Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] ScriptSequenceIO {
            get {
                // This must call base, because the override above always returns null.
                return base.SetupSequenceIO;
            }
            set {
                base.SetupSequenceIO = value;
            }
        }

        /// <summary>
        /// Gets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SmuSetupSequenceIO"/>) or
        /// sets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SmuSetupSequenceIO"/>) the script sequence of measurement monitor setups.
        /// </summary>
        /// <value>
        /// The script sequence of measurement monitor setups.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] SmuSetupSequenceIO {
            // Like SetupSequenceIO, this hides the base element. The SMU data travels only through
            // SmuScriptSequenceIO.
            get {
                return null;
            }
            set {
            }
        }

        /// <summary>
        /// Gets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SmuSetupSequenceIO"/>) or
        /// sets (<see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup.SmuSetupSequenceIO"/>) the script sequence of measurement monitor setups.
        /// </summary>
        /// <value>
        /// The script sequence of measurement monitor setups.
        /// </value>
        [System.Xml.Serialization.XmlArrayItem(typeof(SmuIvMonitorScript))]
        public virtual Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] SmuScriptSequenceIO {
            get {
                // This must call base, because the override always returns null.
                return base.SmuSetupSequenceIO;
            }
            set {
                base.SmuSetupSequenceIO = value;
            }
        }
        #endregion

        #region [ ICvSweepMonitorScript ]
        /// <summary>
        /// Gets the collection of the sequence of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ICmuCMonitorSetup"/> objects.
        /// </summary>
        /// <value>
        /// A <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> object
        /// containing the items of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ICmuCMonitorSetup"/>.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ICvSweepMonitorScript.Sequence {
            get {
                // The cast relies on Sequence being a MonitorScriptSequence from the constructor
                // or CreateSequence. Any other type throws InvalidCastException.
                return (Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence)Sequence;
            }
        }
        #endregion

        #region [ IMultiChannelCmuMonitorScript ]
        /// <summary>
        /// Gets the collection of the sequence of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ICmuCMonitorSetup"/> objects.
        /// </summary>
        /// <value>
        /// A <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> object
        /// containing the items of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ICmuCMonitorSetup"/>.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelCmuMonitorScript.Sequence {
            get {
                return (Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence)Sequence;
            }
        }
        #endregion

        #region [ IMultiChannelSmuMonitorScript ]
        /// <summary>
        /// Gets the collection of the sequence of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISmuIvMonitorSetup"/> objects.
        /// </summary>
        /// <value>
        /// A <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> object
        /// containing the items of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISmuIvMonitorSetup"/>.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelSmuMonitorScript.Sequence {
            get {
                // The same rule applies to SmuSequence, which the constructor and
                // CreateSmuSequence supply.
                return (Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMonitorScriptSequence)SmuSequence;
            }
        }
        #endregion

        #region [ ICloneable Methods ]
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override object Clone() {
            return new CvSweepMonitorScript(this);
        }
        #endregion

        #region [ IScript Methods ]
        /// <summary>
        /// Evaluates this instance in the specified <see cref="Agilent.B1500.Scripting.IScriptContext"/>.
        /// </summary>
        /// <param name="context">The <see cref="Agilent.B1500.Scripting.IScriptContext"/> in which to execute the script.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="context"/> is null.</exception>
        public void Evaluate(IScriptContext context) {
            Throw.ForNull(context);
            // CMU items are evaluated before SMU items. Items that are not IScript are skipped.
            for (int i = 0; i < Sequence.Count; i++) {
                IScript item = Sequence[i] as IScript;
                if (item != null) {
                    item.Evaluate(context);
                }
            }
            for (int i = 0; i < SmuSequence.Count; i++) {
                IScript item = SmuSequence[i] as IScript;
                if (item != null) {
                    item.Evaluate(context);
                }
            }
        }
        #endregion

        #region [ IPackableItem Methods ]
        /// <summary>
        /// Packs all scriptlet to an instance of <see cref="Agilent.B1500.Transport.IParameterPack"/>.
        /// </summary>
        /// <param name="package">The <see cref="Agilent.B1500.Transport.IParameterPack"/> to which to add scripts.</param>
        public void Pack(Agilent.B1500.Transport.IParameterPack package) {
            // One counter runs across both sequences. For example, two CMU setups and one SMU
            // setup are packed at indices 0, 1 and 2, in that order.
            int index = 0;
            for (int i = 0; i < Sequence.Count; i++) {
                // Every item must be a CmuCMonitorSetup that is also IPackableItem. Otherwise the
                // dereference below throws.
                Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuCMonitorSetup ci = Sequence[i] as Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuCMonitorSetup;
                Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor cdscr = ci.CmuDscr;
                IPackableItem p = Sequence[i] as IPackableItem;
                package.AddParameter("Measurement.Monitor.Unit", index, cdscr.ToString());
                p.Pack(package, index);
                index++;
            }
            for (int i = 0; i < SmuSequence.Count; i++) {
                Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvMonitorSetup vi = SmuSequence[i] as Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvMonitorSetup;
                Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor sdscr = vi.SmuDscr;
                IPackableItem q = SmuSequence[i] as IPackableItem;
                package.AddParameter("Measurement.Monitor.Unit", index, sdscr.ToString());
                q.Pack(package, index);
                index++;
            }
        }

        /// <summary>
        /// Unpacks all scriptlet from an instance of <see cref="Agilent.B1500.Transport.IParameterPack"/>.
        /// </summary>
        /// <param name="package">The <see cref="Agilent.B1500.Transport.IParameterPack"/> from which to get scripts.</param>
        public void Unpack(Agilent.B1500.Transport.IParameterPack package) {
            // This delegates with an empty translation set.
            Unpack(package, new Agilent.B1500.Transport.TranslationSet());
        }

        /// <summary>
        /// Unpacks all scriptlet from an instance of <see cref="Agilent.B1500.Transport.IParameterPack"/>.
        /// </summary>
        /// <param name="package">The <see cref="Agilent.B1500.Transport.IParameterPack"/> from which to get scripts.</param>
        /// <param name="translations">A set of <see cref="Agilent.B1500.Transport.Translation"/>.</param>
        public void Unpack(Agilent.B1500.Transport.IParameterPack package, Agilent.B1500.Transport.TranslationSet translations) {
            System.Collections.Generic.List<int> cmus = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> smus = new System.Collections.Generic.List<int>();
            // These are positions in the parameter collection, not pack indices. The pack index is
            // read later from each parameter's Index.
            int[] indices = package.Parameters.IndicesOf("Measurement.Monitor.Unit");
            for (int i = 0; i < indices.Length; i++) {
                string v = string.Empty;
                package.Parameters[indices[i]].GetValue(ref v);
                try {
                    // The translated text is parsed only to classify the entry. Any exception
                    // marks the entry as SMU, and the original order is kept within each group.
                    Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor.Parse(translations["Measurement.Monitor.Unit"].Translate(v));
                    cmus.Add(indices[i]);
                } catch (System.Exception) {
                    smus.Add(indices[i]);
                }
            }
            // The i-th CMU entry fills the i-th existing CMU setup. Surplus entries or setups are
            // ignored, and the sequence is never resized.
            for (int i = 0, count = System.Math.Min(cmus.Count, Sequence.Count); i < count; i++) {
                CmuCMonitorScript setup = Sequence[i] as CmuCMonitorScript;
                Agilent.B1500.Transport.Parameter p = package.Parameters[cmus[i]];
                string v = null;
                p.GetValue(ref v);
                // The unit text is translated again here, because classification kept only the
                // position.
                setup.CmuDscr = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor.Parse(translations["Measurement.Monitor.Unit"].Translate(v));
                ((IPackableItem)setup).Unpack(package, p.Index);
            }
            for (int i = 0, count = System.Math.Min(smus.Count, SmuSequence.Count); i < count; i++) {
                SmuIvMonitorScript setup = SmuSequence[i] as SmuIvMonitorScript;
                Agilent.B1500.Transport.Parameter p = package.Parameters[smus[i]];
                string v = null;
                p.GetValue(ref v);
                // Unlike classification, this parse is not guarded, so text that is not a valid
                // SMU descriptor throws here.
                setup.SmuDscr = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor.Parse(translations["Measurement.Monitor.Unit"].Translate(v));
                ((IPackableItem)setup).Unpack(package, p.Index);
            }
        }
        #endregion

        #region [ Protected Methods ]
        /// <summary>
        /// Creates an instance of <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> class.
        /// </summary>
        /// <param name="setups">An array of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup"/>.</param>
        /// <returns>A newly created <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> object.</returns>
		protected override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.MonitorSetupSequence CreateSequence(Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] setups) {
            // Sequences rebuilt by the base stay MonitorScriptSequence, which keeps the casts
            // above valid.
            return new MonitorScriptSequence(setups);
        }

        /// <summary>
        /// Creates an instance of <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> class.
        /// </summary>
        /// <param name="setups">An array of <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup"/>.</param>
        /// <returns>A newly created <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.MonitorScriptSequence"/> object.</returns>
		protected override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.MonitorSetupSequence CreateSmuSequence(Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitMonitorSetup[] setups) {
            return new MonitorScriptSequence(setups);
        }
        #endregion

	}
}
