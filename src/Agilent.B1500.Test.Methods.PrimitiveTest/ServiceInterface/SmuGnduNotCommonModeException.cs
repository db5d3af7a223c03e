namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A ground unit is assigned in another mode than COMMON.</summary>
	public
	class SmuGnduNotCommonModeException : ChannelDefinitionException {

		/// <summary>
		/// Parameterless: the message does not name the ground unit.
		/// </summary>
		public SmuGnduNotCommonModeException()
			: base("The ground unit must be used in COMMON mode.") {
		}

	}

}
