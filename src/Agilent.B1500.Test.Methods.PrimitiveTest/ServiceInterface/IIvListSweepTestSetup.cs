/*
 * An I/V list sweep setup seen through its channel definition, script functions and optional data
 * symbol definition.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvListSweepTestSetup {

		IIvListSweepChannelDefinition ChannelDefinition { get; }
		IIvListSweepScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }

	}

}
