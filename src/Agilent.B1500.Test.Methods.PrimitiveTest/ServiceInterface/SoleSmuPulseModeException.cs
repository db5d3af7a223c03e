namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>More than one SMU channel is in a pulse mode.</summary>
	public
	class SoleSmuPulseModeException : ChannelDefinitionException {

		public SoleSmuPulseModeException(object unit, object peer)
			: base(string.Format("Only one SMU can be in a pulse mode: {0} and {1} both are.", unit, peer)) {
		}

	}

}
