/*
 * Pairs the channel definition with the script function, both read-only.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguControlTestSetup {

		ISpguControlChannelDefinition ChannelDefinition { get; }
		ISpguControlScriptFunction Function { get; }

	}

}
