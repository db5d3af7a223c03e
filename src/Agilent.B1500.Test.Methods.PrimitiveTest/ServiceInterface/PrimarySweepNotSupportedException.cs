namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A sweep function is assigned to a unit that cannot sweep.</summary>
	public
	class PrimarySweepNotSupportedException : ChannelDefinitionException {

		/// <summary>
		/// Parameterless: the message names neither the unit nor the sweep function.
		/// </summary>
		public PrimarySweepNotSupportedException()
			: base("The unit does not support the primary or synchronous sweep function.") {
		}

	}

}
