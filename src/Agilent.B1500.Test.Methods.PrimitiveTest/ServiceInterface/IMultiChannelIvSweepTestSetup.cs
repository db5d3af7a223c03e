/*
 * Ties a test setup to its channel definition, its script function and its optional data symbol
 * definition, each read-only.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMultiChannelIvSweepTestSetup {

		IMultiChannelIvSweepChannelDefinition ChannelDefinition { get; }
		IMultiChannelIvSweepScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }

	}

}
