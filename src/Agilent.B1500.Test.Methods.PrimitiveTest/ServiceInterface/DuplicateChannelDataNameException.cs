using System;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>A channel data name is used twice (by two channels, an optional datum or a macro).</summary>
	public
	class DuplicateChannelDataNameException : ChannelDefinitionException {

		public DuplicateChannelDataNameException(string name)
			: base(string.Format("The data name {0} is used more than once.", name)) {
		}

		public DuplicateChannelDataNameException(string name, Exception cause)
			: base(string.Format("The data name {0} is used more than once: {1}", name, cause == null ? string.Empty : cause.Message), cause) {
		}

	}

}
