namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>An output function that allows one channel only is assigned to two.</summary>
	public
	class SoleOutputFunctionException : ChannelDefinitionException {

		public SoleOutputFunctionException(object function, object unit, object peer)
			: base(string.Format("The output function {0} is assigned to both {1} and {2}.", function, unit, peer)) {
		}

	}

}
