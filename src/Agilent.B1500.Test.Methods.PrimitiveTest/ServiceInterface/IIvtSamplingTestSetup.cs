/*
 * An I/V-t sampling setup: like the sweep setups it has a channel definition, functions and
 * optional data symbols, and it adds a stop condition script.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IIvtSamplingTestSetup {

		IIvtSamplingChannelDefinition ChannelDefinition { get; }
		IIvtSamplingScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }
		IIvtSamplingStopConditionScript StopConditionScript { get; }

	}

}
