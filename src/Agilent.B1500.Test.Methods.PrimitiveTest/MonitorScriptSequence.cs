/*
 * Monitor setup sequence whose items are channel-unit monitor scripts. It fixes the script
 * provider set passed to the base and exposes the items through the script interface's indexer.
 */
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using TIps=Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Uts=Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using TSA=Agilent.B1500.Test.Methods.ServiceInterface;
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public class MonitorScriptSequence : MonitorSetupSequence, Uts.IMonitorScriptSequence {

		public MonitorScriptSequence() : base(new ChannelUnitMonitorScriptProviderSet()) {}

		public MonitorScriptSequence(ChannelUnitMonitorSetup[] setups) : base(setups, new ChannelUnitMonitorScriptProviderSet()) {}

		protected MonitorScriptSequence(MonitorScriptSequence x) : base(x) {}

	    public override object Clone() {
			return new MonitorScriptSequence(this);
		}

		Uts.IChannelUnitMonitorScript Uts.IMonitorScriptSequence.this[int index] {
			// A non-null item that is not an IChannelUnitMonitorScript makes this explicit cast
			// throw InvalidCastException.
			get { return (Uts.IChannelUnitMonitorScript) this[index]; }
		}
	}
}
