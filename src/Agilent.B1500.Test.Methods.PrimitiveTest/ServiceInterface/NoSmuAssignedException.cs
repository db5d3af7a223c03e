/*
 * A ChannelDefinitionException with a fixed message and no inner exception, so callers can catch
 * it with the other channel definition errors.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>No SMU channel is defined.</summary>
	public
	class NoSmuAssignedException : ChannelDefinitionException {

		public NoSmuAssignedException()
			: base("No SMU channel is defined.") {
		}

	}

}
