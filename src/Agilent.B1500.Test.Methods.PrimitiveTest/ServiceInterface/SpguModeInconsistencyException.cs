namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The SPGU channels are not all in the same mode.</summary>
	public
	class SpguModeInconsistencyException : ChannelDefinitionException {

		/// <summary>
		/// Parameterless: the message does not say which channels differ in mode.
		/// </summary>
		public SpguModeInconsistencyException()
			: base("All SPGU channels must be in the same mode.") {
		}

	}

}
