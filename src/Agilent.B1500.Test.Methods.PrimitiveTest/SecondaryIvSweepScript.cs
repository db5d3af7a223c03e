/*
 * Makes a linear IV secondary sweep script-capable by constructing it with script versions of both
 * the current and voltage sweeps. The base Sweep property selects the active one, and Evaluate,
 * Pack and Unpack act on it only while it is enabled. For XML, the base ISweepIO and VSweepIO are
 * hidden and the Scriptable properties carry both sweeps, so their scripts are serialized too.
 */
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot(ElementName = "SmuSecondaryISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SecondaryIvSweepScript : SecondaryIvSweepSetup,
                                          ISecondaryIvSweepScript
    {
        #region ISecondaryIvSweepScript members

        [XmlIgnore]
        ISmuSecondaryISweepScript ISecondaryIvSweepScript.ISweep
        {
            get { return ISweep; }
        }

        [XmlIgnore]
        public SmuSecondaryISweepScript ISweep
        {
            // Casts through object; the default constructor supplies an SmuSecondaryISweepScript,
            // which this cast depends on.
            get { return (SmuSecondaryISweepScript)(object)base.ISweep; }
        }

        #endregion

        #region ISecondaryIvSweepScript mutable properties

        /// <summary>
        /// Returns null and ignores writes so XML serializes the current sweep only through
        /// ScriptableISweepIO.
        /// </summary>
        [XmlIgnore]
        public override SmuSecondaryISweepSetup ISweepIO
        {
            set { }
            get { return null; }
        }

        /// <summary>
        /// Reads and writes the base current-sweep storage, typed as the script class so its script
        /// fields take part in serialization.
        /// </summary>
        public virtual SmuSecondaryISweepScript ScriptableISweepIO
        {
            set { base.ISweepIO = value; }
            get { return (SmuSecondaryISweepScript)(object)base.ISweepIO; }
        }
        
        [XmlIgnore]
        ISmuSecondaryVSweepScript ISecondaryIvSweepScript.VSweep
        {
            get { return VSweep; }
        }

        [XmlIgnore]
        public SmuSecondaryVSweepScript VSweep
        {
            get { return (SmuSecondaryVSweepScript)(object)base.VSweep; }
        }

        /// <summary>
        /// Same hiding for the voltage sweep, which is serialized through ScriptableVSweepIO.
        /// </summary>
        [XmlIgnore]
        public override SmuSecondaryVSweepSetup VSweepIO
        {
            set { }
            get { return null; }
        }

        public virtual SmuSecondaryVSweepScript ScriptableVSweepIO
        {
            set { base.VSweepIO = value; }
            get { return (SmuSecondaryVSweepScript)(object)base.VSweepIO; }
        }

        #endregion

        /// <summary>
        /// Starts with a null setup context, a virtual SMU descriptor and empty current and voltage
        /// sweep scripts.
        /// </summary>
        public SecondaryIvSweepScript()
            : base(new NullSetupContext(),
            SmuDescriptor.CreateVirtual(), 
            new SmuSecondaryISweepScript(), new SmuSecondaryVSweepScript())
        {
        }

        protected SecondaryIvSweepScript(SecondaryIvSweepScript x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SecondaryIvSweepScript(this);
        }

        /// <summary>
        /// Skips evaluation when the active sweep is disabled or does not implement IScript.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            if (!Sweep.Enabled)
            {
                return;
            }

            IScript script = Sweep as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }

        public void Pack(IParameterPack package)
        {
            if (!Sweep.Enabled)
            {
                return;
            }

            // Reference comparison selects the active sweep: the current sweep is packed and the
            // method returns; otherwise the voltage sweep is packed if it is the active one.
            if (Sweep == ISweep)
            {
                ISweep.Pack(package);
                return;
            }

            if (Sweep == VSweep)
            {
                VSweep.Pack(package);
            }
        }

        public void Unpack(IParameterPack package)
        {
            if (!Sweep.Enabled)
            {
                return;
            }

            // Unpack follows the same selection, so only the active sweep reads its parameters
            // back.
            if (Sweep == ISweep)
            {
                ISweep.Unpack(package);
                return;
            }

            if (Sweep == VSweep)
            {
                VSweep.Unpack(package);
            }
        }
    }
}
