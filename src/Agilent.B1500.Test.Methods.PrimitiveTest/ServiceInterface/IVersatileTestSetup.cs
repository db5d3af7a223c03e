/*
 * Joins the channel definition, the script function and the optional data symbol definition, all
 * read-only.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IVersatileTestSetup {

		IVersatileChannelDefinition ChannelDefinition { get; }
		IVersatileScriptFunction Function { get; }
		IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }

	}

}
