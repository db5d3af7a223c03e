/*
 * Narrows IIvSweepChannelDefinition to multi-channel assignments. The indexer, AddSmu and AddSpgu
 * are redeclared with new to return the multi-channel type, and Remove and Move take that type.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelIvSweepChannelDefinition : IIvSweepChannelDefinition {

		new IMultiChannelIvSweepChannelAssignment this[int index] { get; }

		new IMultiChannelIvSweepChannelAssignment AddSmu();
		new IMultiChannelIvSweepChannelAssignment AddSpgu();
		void Remove(IMultiChannelIvSweepChannelAssignment assignment);

		int Move(IMultiChannelIvSweepChannelAssignment assignment, int step);

	}

}
