// Stand-in for the host's national language support (Agilent.B1500.Nls): the localizable exception base
// that the host's own exceptions derive from. Written from how the primitive tests plug-in calls it.
using System;

namespace Agilent.B1500.Nls
{
	public class NlsException : Exception
	{
		public NlsException()
		{
		}

		public NlsException(string message) : base(message)
		{
		}

		public NlsException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
