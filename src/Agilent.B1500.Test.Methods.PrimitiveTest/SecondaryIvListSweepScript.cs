/*
 * Makes an IV list secondary sweep script-capable by constructing it with script versions of both
 * the current and voltage list sweeps. The base Sweep property decides which one is active.
 * Evaluate, Pack and Unpack do nothing while that sweep is disabled; otherwise they work only on
 * the active sweep, so the inactive one's data is neither evaluated nor transferred.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot(ElementName = "SecondaryIvListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class SecondaryIvListSweepScript : SecondaryIvListSweepSetup,
                                              ISecondaryIvListSweepScript
    {
        #region ISecondaryIvListSweepScript members

        [XmlIgnore]
        ISmuSecondaryIListSweepScript ISecondaryIvListSweepScript.ISweep
        {
            get { return ISweep; }
        }

        [XmlIgnore]
        public SmuSecondaryIListSweepScript ISweep
        {
            // Casts through object; the default constructor supplies an
            // SmuSecondaryIListSweepScript, which this cast depends on.
            get { return (SmuSecondaryIListSweepScript)(object)base.ISweep; }
        }

        #endregion

        #region ISecondaryIvListSweepScript mutable properties

        [XmlIgnore]
        ISmuSecondaryVListSweepScript ISecondaryIvListSweepScript.VSweep
        {
            get { return VSweep; }
        }

        [XmlIgnore]
        public SmuSecondaryVListSweepScript VSweep
        {
            // Same cast for the voltage list sweep, supplied by the default constructor as an
            // SmuSecondaryVListSweepScript.
            get { return (SmuSecondaryVListSweepScript)(object)base.VSweep; }
        }

        #endregion

        /// <summary>
        /// Starts with a null setup context, a virtual SMU descriptor and empty current and voltage
        /// list sweep scripts.
        /// </summary>
        public SecondaryIvListSweepScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), 
                   new SmuSecondaryIListSweepScript(), new SmuSecondaryVListSweepScript())
        {
        }

        protected SecondaryIvListSweepScript(SecondaryIvListSweepScript x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SecondaryIvListSweepScript(this);
        }

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            if (!Sweep.Enabled)
            {
                return;
            }

            // Only the active sweep is evaluated, and only if it implements IScript.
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

            // Reference comparison picks which list sweep is active; the current sweep is packed
            // and the method returns, otherwise the voltage sweep if it is active, and nothing if
            // neither matches.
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

            // Mirrors Pack: only the active list sweep reads from the package.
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
