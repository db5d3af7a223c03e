/*
 * Makes the inherited monitor-setup provider produce scriptable monitors: each SMU descriptor gets
 * a new SmuIvMonitorScript bound to the given context.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

    public class SmuIvMonitorScriptProvider : SmuIvMonitorSetupProvider
    {
        protected override ChannelUnitMonitorSetup Create(ISetupContext context, SmuDescriptor smuDscr)
        {
            return new SmuIvMonitorScript(context, smuDscr);
        }
    }
}
