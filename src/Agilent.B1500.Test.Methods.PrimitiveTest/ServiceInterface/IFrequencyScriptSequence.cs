/*
 * An indexed sequence of CMU frequency scripts that grows through Add; no removal is declared.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IFrequencyScriptSequence {

		ICmuFrequencyScript this[int index] { get; }

		ICmuFrequencyScript Add();

	}

}
