// Stand-in for the host's object models (Agilent.B1500.ObjectModels): the cloneable base of the instrument's setups.
// Written from how the primitive tests plug-in calls it.
using System;

namespace Agilent.B1500.ObjectModels
{
	public abstract class VolatileObject : ICloneable
	{
		public abstract object Clone();
	}
}
