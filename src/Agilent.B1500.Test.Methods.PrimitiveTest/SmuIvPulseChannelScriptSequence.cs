/*
 * Holds a sequence of pulse-channel setups whose elements can be scripted. The Create override
 * builds a SmuIvPulseChannelScript for each SMU resource. The explicit indexer casts stored
 * elements to ISmuIvPulseChannelScript, and Clone copies through the protected copy constructor.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using Instrumentation.Models.AgB1500A.Primitives;
    using Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using ServiceInterface;
    using Instrumentation.Models.Spa.Primitives.ServiceInterface;

    public class SmuIvPulseChannelScriptSequence : SmuIvPulseChannelSetupSequence, ISmuIvPulseChannelScriptSequence
    {
        public SmuIvPulseChannelScriptSequence()
        {
        }

        public SmuIvPulseChannelScriptSequence(SmuIvPulseChannelSetup[] setups)
            : base(setups)
        {
        }

        protected SmuIvPulseChannelScriptSequence(SmuIvPulseChannelScriptSequence x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SmuIvPulseChannelScriptSequence(this);
        }

        ISmuIvPulseChannelScript ISmuIvPulseChannelScriptSequence.this[int index]
        {
            // The cast throws InvalidCastException for any element that does not implement
            // ISmuIvPulseChannelScript.
            get { return (ISmuIvPulseChannelScript)this[index]; }
        }

        protected override SmuIvPulseChannelSetup Create(ISetupContext context, IResourceDescriptor resDscr)
        {
            var dscr = resDscr as SmuDescriptor;
            if (dscr != null)
            {
                return new SmuIvPulseChannelScript(context, dscr);
            }

            // A resource that is not a SmuDescriptor, or is null, produces null.
            return null;
        }
    }
}
