namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An output function that the test needs is assigned to no channel.</summary>
	public
	class MandatoryOutputFunctionException : ChannelDefinitionException {

		public MandatoryOutputFunctionException(object function)
			: base(string.Format("The output function {0} must be assigned to a channel.", function)) {
		}

	}

}
