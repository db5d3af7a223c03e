namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using Agilent.B1500.Transport;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents configurations on the bias settings in between DC sweeps
    /// and the channel output quantity while a sweep is idle with scripting support.
    /// </summary>
    [XmlRoot("SmuIvBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIvBiasScript : SmuIvBiasSetup, ISmuIvBiasScript {
        /// <exclude/>
        public SmuIvBiasScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(),
            new SmuIBiasScript(), new SmuVBiasScript()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIvBiasScript"/> class
        /// with the specified channel descriptor.
        /// </summary>
        /// <param name="context">A service interface to check the channel configuration of the measurement unit.
        /// <para>If a null reference is specified, the default object without checking will be created.</para></param>
        /// <param name="smuDscr">A channel descriptor of a SMU_I/SMU_V.</param>
        /// <exception cref="ArgumentNullException"><paramref name="smuDscr"/> is a null reference.</exception>
        public SmuIvBiasScript(ISetupContext context, SmuDescriptor smuDscr)
            : base(context, smuDscr, new SmuIBiasScript(), new SmuVBiasScript()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIvBiasScript"/> class.
        /// Copy ctor.
        /// </summary>
        /// <param name="x">The original instance.</param>
        protected SmuIvBiasScript(SmuIvBiasScript x)
            : base(x) {
        }

        #region Properties

        [XmlIgnore()]
        ISmuIBiasScript ISmuIvBiasScript.IBias { get { return IBias; } }

        /// <summary>
        /// Provides access of the instance as <see cref="SmuIBiasScript"/>.
        /// </summary>
        [XmlIgnore()]
        public SmuIBiasScript IBias {
            // The cast relies on the constructors here passing a SmuIBiasScript to the base class.
            get { return (SmuIBiasScript)base.IBias; }
        }

        /// <exclude/>
        [XmlIgnore()]
        public override SmuIBiasSetup IBiasIO {
            // The base-typed property is hidden from XML and ignores assignments. The setup is
            // serialized through ScriptableIBiasIO instead, which is typed as the scriptable
            // class.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Overrides the base property to allow for setting of a <see cref="SmuIBiasScript"/> instance.
        /// </summary>
        public virtual SmuIBiasScript ScriptableIBiasIO {
            // The setter accepts only SmuIBiasScript, so the cast in the getter matches anything
            // assigned here.
            get { return (SmuIBiasScript)base.IBiasIO; }
            set { base.IBiasIO = value; }
        }

        [XmlIgnore()]
        ISmuVBiasScript ISmuIvBiasScript.VBias { get { return VBias; } }

        /// <summary>
        /// Provides access of the instance as <see cref="SmuVBiasScript"/>.
        /// </summary>
        [XmlIgnore()]
        public SmuVBiasScript VBias {
            // The cast relies on the constructors here passing a SmuVBiasScript to the base class.
            get { return (SmuVBiasScript)base.VBias; }
        }

        /// <exclude/>
        [XmlIgnore()]
        public override SmuVBiasSetup VBiasIO {
            // The base-typed property is hidden from XML and ignores assignments. It is serialized
            // through ScriptableVBiasIO.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Overrides the base property to allow for setting of a <see cref="SmuVBiasScript"/> instance.
        /// </summary>
        public virtual SmuVBiasScript ScriptableVBiasIO {
            // The setter accepts only SmuVBiasScript, so the cast in the getter matches anything
            // assigned here.
            get { return (SmuVBiasScript)base.VBiasIO; }
            set { base.VBiasIO = value; }
        }

        #endregion

        #region IScriptableItem<SmuIvBiasScript> メンバ

        public override object Clone() {
            return new SmuIvBiasScript(this);
        }

        #endregion

        #region IScript メンバ

        /// <exclude/>
        public void Evaluate(IScriptContext context) {
            Throw.ForNull(context);
            EvaluateBiasScripts(context);
        }

        #endregion

        #region IPackableItem メンバ

        /// <exclude/>
        public void Pack(IParameterPack package, int index) {
            Throw.ForNull(package);
            // Reference identity decides which of the two setups is active. The casts to object
            // rule out any overloaded ==. If Bias is neither setup, nothing is packed.
            if ((object)Bias == (object)IBias) {
                IBias.Pack(package, index);
            } else if ((object)Bias == (object)VBias) {
                VBias.Pack(package, index);
            }
        }

        /// <exclude/>
        public void Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);

            // This uses the same identity check as Pack, so only the active setup reads the
            // package.
            if ((object)Bias == (object)IBias) {
                IBias.Unpack(package, index);
            } else if ((object)Bias == (object)VBias) {
                VBias.Unpack(package, index);
            }
        }
        #endregion

        private void EvaluateBiasScripts(IScriptContext context) {
            // An active bias that does not implement IScript is skipped without error.
            IScript script = Bias as IScript;
            if (script != null) {
                script.Evaluate(context);
            }
        }
    }
}
