/*
 * Adds no members to the base data module.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class DataModule : Agilent.B1500.Test.Methods.DataModule
	{

	}
}
