/*
 * One channel assignment of an I/V sweep. It holds the chosen unit as a settable resource
 * descriptor beside a get-only resource descriptor set named Units.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvSweepChannelAssignment {

		IResourceDescriptor Unit { get; set; }
		IResourceDescriptorSet Units { get; }

	}

}
