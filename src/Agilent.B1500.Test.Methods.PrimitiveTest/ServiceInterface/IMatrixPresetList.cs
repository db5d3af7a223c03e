/*
 * A descriptor that holds a sequence of matrix presets, reached through Sequence.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixPresetList : IDescriptor {

		IMatrixPresetSequence Sequence { get; }

	}

}
