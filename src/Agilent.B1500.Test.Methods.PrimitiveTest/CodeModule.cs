/*
 * Declares this assembly's module class, which inherits all behaviour from Methods.CodeModule.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class CodeModule : Methods.CodeModule
	{

	}
}
