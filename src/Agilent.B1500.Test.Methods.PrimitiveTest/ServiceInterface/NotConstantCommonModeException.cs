namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A channel in COMMON mode is given another output function than constant.</summary>
	public
	class NotConstantCommonModeException : ChannelDefinitionException {

		/// <summary>
		/// unit is formatted through its ToString, so that text names the unit in the message.
		/// </summary>
		public NotConstantCommonModeException(object unit)
			: base(string.Format("The unit {0} is in COMMON mode: its output function must be constant.", unit)) {
		}

	}

}
