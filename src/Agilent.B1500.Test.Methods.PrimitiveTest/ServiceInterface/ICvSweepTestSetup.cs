/*
 * A C-V sweep test setup seen through its channel definition, script functions and optional data
 * symbol definition.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ICvSweepTestSetup {

		ICvSweepChannelDefinition ChannelDefinition { get; }
		ICvSweepScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }

	}

}
