// Stand-in for the host's interop models (Agilent.B1500.InterOpModels): the marshal-by-reference base of
// the plug-in's setup objects. Written from how the primitive tests plug-in calls it.
using System;

namespace Agilent.B1500.InterOpModels
{
	public class AutoMarshalByRefObject : MarshalByRefObject
	{
	}
}
