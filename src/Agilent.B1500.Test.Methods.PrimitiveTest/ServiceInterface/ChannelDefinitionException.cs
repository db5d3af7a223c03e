using System;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A channel definition that cannot be assigned as it is: the base of the channel definition errors.</summary>
	public
	class ChannelDefinitionException : NlsException {

		public ChannelDefinitionException(string message)
			: base(message) {
		}

		public ChannelDefinitionException(string message, Exception innerException)
			: base(message, innerException) {
		}

	}

}
