/*
 * Returns channel unit port scripts by integer index through a read-only indexer.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPortScriptSequence {

		IChannelUnitPortScript this[int index] { get; }

	}

}
