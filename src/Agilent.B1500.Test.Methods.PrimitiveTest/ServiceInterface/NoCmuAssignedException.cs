/*
 * A ChannelDefinitionException with a fixed message and no inner exception, so callers can catch
 * it with the other channel definition errors.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>No CMU channel is defined.</summary>
	public
	class NoCmuAssignedException : ChannelDefinitionException {

		public NoCmuAssignedException()
			: base("No CMU channel is defined.") {
		}

	}

}
