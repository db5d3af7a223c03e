/*
 * A channel unit port script that is packable, translatable and an IScript, with no members of its
 * own.
 */
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISpguPortScript : IChannelUnitPortScript, IPackableItem, ITranslatablePackableItem, IScript {
	}

}
