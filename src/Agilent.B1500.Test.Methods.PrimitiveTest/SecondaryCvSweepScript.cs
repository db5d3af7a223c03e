/*
 * Makes a CV secondary sweep setup script-capable by constructing it with a
 * CmuSecondarySweepScript and exposing that object through typed properties. Evaluate, Pack and
 * Unpack all hand their work to this sweep object. For XML, the base SweepIO is hidden and
 * ScriptableSweepIO carries the sweep with its scripts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot(ElementName = "SecondaryCvSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class SecondaryCvSweepScript : SecondaryCvSweepSetup,
                                          ISecondaryCvSweepScript
    {
        #region ISecondaryCvSweepScript members

        [XmlIgnore]
        ICmuSecondarySweepScript ISecondaryCvSweepScript.Sweep
        {
            get { return Sweep; }
        }

        #endregion

        [XmlIgnore]
        public CmuSecondarySweepScript Sweep
        {
            // Casts through object; the default constructor supplies a CmuSecondarySweepScript,
            // which this cast depends on.
            get { return (CmuSecondarySweepScript)(object)base.Sweep;}
        }

        #region ISecondaryCvSweepScript mutable properties

        /// <summary>
        /// Returns null and ignores writes so XML uses only ScriptableSweepIO.
        /// </summary>
        [XmlIgnore]
        public override CmuSecondarySweepSetup SweepIO
        {
            set { }
            get { return null; }
        }

        public virtual CmuSecondarySweepScript ScriptableSweepIO
        {
            set { base.SweepIO = value; }
            get { return (CmuSecondarySweepScript)(object)base.SweepIO; }
        }

        #endregion

        /// <summary>
        /// Starts with a null setup context, a virtual CMU descriptor and an empty script sweep.
        /// </summary>
        public SecondaryCvSweepScript()
            : base(new NullSetupContext(), CmuDescriptor.CreateVirtual(),
                   new CmuSecondarySweepScript())
        {
        }

        protected SecondaryCvSweepScript(SecondaryCvSweepScript x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SecondaryCvSweepScript(this);
        }

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            // A sweep that does not implement IScript is left unevaluated.
            IScript script = Sweep as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }

        /// <summary>
        /// Pack and Unpack delegate with no enabled check, unlike the IV secondary scripts.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Sweep.Pack(package);
        }

        public void Unpack(IParameterPack package)
        {
            Sweep.Unpack(package);
        }
    }
}
