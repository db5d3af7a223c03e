namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The synchronous sweep source does not force the same quantity (V or I) as the primary sweep source.</summary>
	public
	class SyncSweepModeException : ChannelDefinitionException {

		/// <summary>
		/// Parameterless: the message does not name the primary or synchronous unit.
		/// </summary>
		public SyncSweepModeException()
			: base("The synchronous sweep must force the same quantity (V or I) as the primary sweep.") {
		}

	}

}
