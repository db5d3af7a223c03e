/*
 * A ChannelDefinitionException with a fixed message and no arguments, so callers can catch it with
 * the other channel definition errors.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>No SPGU channel is defined.</summary>
	public
	class SpguControlNoSpguAssignedException : ChannelDefinitionException {

		public SpguControlNoSpguAssignedException()
			: base("No SPGU channel is defined.") {
		}

	}

}
