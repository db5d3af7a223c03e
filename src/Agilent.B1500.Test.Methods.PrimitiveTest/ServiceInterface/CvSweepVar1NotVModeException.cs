namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The SMU that sweeps the DC bias (VAR1) of a C-V sweep is not in V mode.</summary>
	public
	class CvSweepVar1NotVModeException : ChannelDefinitionException {

		public CvSweepVar1NotVModeException()
			: base("The SMU that sweeps the DC bias (VAR1) must be in V mode.") {
		}

	}

}
