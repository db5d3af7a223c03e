namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>In a mode, an output function is assigned to more channels than it allows.</summary>
	public
	class TooManyOutputFunctionException : ChannelDefinitionException {

		public TooManyOutputFunctionException(object mode, object function, int limit)
			: base(string.Format("With a channel in {0} mode, the output function {1} can be assigned to {2} channels at most.", mode, function, limit)) {
		}

	}

}
