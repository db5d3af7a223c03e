namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A unit is assigned an output mode that it does not support.</summary>
	public
	class OutputModeNotSupportedException : ChannelDefinitionException {

		/// <summary>
		/// Both names are put into the message as given by the caller.
		/// </summary>
		public OutputModeNotSupportedException(string unitName, string modeName)
			: base(string.Format("The unit {0} does not support the output mode {1}.", unitName, modeName)) {
		}

	}

}
