/*
 * A packable channel assignment with the same shape as ISpguControlChannelAssignment: a settable
 * unit descriptor and a read-only descriptor set.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IVersatileChannelAssignment : IPackableItem {

		IResourceDescriptor Unit { get; set; }
		IResourceDescriptorSet Units { get; }

	}

}
