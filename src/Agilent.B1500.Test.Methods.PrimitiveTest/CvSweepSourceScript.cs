/*
 * Scriptable variant of the C-V sweep source setup, whose primary and secondary sweeps are script
 * objects. Script evaluation, packing and unpacking go to the primary sweep first and then to the
 * secondary. For XML, the base PrimaryIO and SecondaryIO members are hidden behind null getters
 * and ignored setters. The script-typed ScriptablePrimaryIO and ScriptableSecondaryIO members
 * carry the same base values instead.
 */
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("CvSweepSourceScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class CvSweepSourceScript : CvSweepSourceSetup, ICvSweepSourceScript
    {
        /// <summary>
        /// Starts with no setup context and fresh primary and secondary sweep scripts, which the
        /// casts in Primary and Secondary rely on.
        /// </summary>
        public CvSweepSourceScript() : base(new NullSetupContext(), new PrimaryCvSweepScript(), new SecondaryCvSweepScript()) { }

        protected CvSweepSourceScript(CvSweepSourceScript x) : base(x) { }

        [XmlIgnore]
        IPrimaryCvSweepScript ICvSweepSourceScript.Primary
        {
            get { return Primary; }
        }

        [XmlIgnore]
        public new PrimaryCvSweepScript Primary
        {
            get { return (PrimaryCvSweepScript)base.Primary; }
        }

        /// <summary>
        /// Always returns null and ignores writes, so code using this member neither reads nor
        /// replaces the sweep; the script-typed member below reaches the base value.
        /// </summary>
        [XmlIgnore]
        public override PrimaryCvSweepSetup PrimaryIO
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Serialized in place of PrimaryIO; the getter casts, so the base value must be a
        /// PrimaryCvSweepScript.
        /// </summary>
        public virtual PrimaryCvSweepScript ScriptablePrimaryIO
        {
            get { return (PrimaryCvSweepScript)base.PrimaryIO; }
            set { base.PrimaryIO = value; }
        }

        [XmlIgnore]
        ISecondaryCvSweepScript ICvSweepSourceScript.Secondary
        {
            get { return Secondary; }
        }

        [XmlIgnore]
        public new SecondaryCvSweepScript Secondary
        {
            get { return (SecondaryCvSweepScript)base.Secondary; }
        }

        [XmlIgnore]
        public override SecondaryCvSweepSetup SecondaryIO
        {
            get { return null; }
            set { }
        }

        public virtual SecondaryCvSweepScript ScriptableSecondaryIO
        {
            get { return (SecondaryCvSweepScript)base.SecondaryIO; }
            set { base.SecondaryIO = value; }
        }

        public override object Clone()
        {
            return new CvSweepSourceScript(this);
        }

        /// <summary>
        /// Primary is evaluated before Secondary, so a failure in the first leaves the second
        /// unevaluated.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            Primary.Evaluate(context);
            Secondary.Evaluate(context);
        }

        /// <summary>
        /// The package is not checked here; both sweeps write into the same package in order.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Primary.Pack(package);
            Secondary.Pack(package);
        }

        public void Unpack(IParameterPack package)
        {
            Primary.Unpack(package);
            Secondary.Unpack(package);
        }
    }
}
