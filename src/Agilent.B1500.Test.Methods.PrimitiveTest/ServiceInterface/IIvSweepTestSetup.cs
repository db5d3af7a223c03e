/*
 * An I/V sweep setup seen through its channel definition, script functions and optional data
 * symbol definition.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvSweepTestSetup {

		IIvSweepChannelDefinition ChannelDefinition { get; }
		IIvSweepScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }

	}

}
