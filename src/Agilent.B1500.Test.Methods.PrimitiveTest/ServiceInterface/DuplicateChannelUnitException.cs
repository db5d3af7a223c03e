namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>Two channels are assigned to the same unit.</summary>
	public
	class DuplicateChannelUnitException : ChannelDefinitionException {

		public DuplicateChannelUnitException(string unitName)
			: base(string.Format("The unit {0} is assigned to more than one channel.", unitName)) {
		}

	}

}
