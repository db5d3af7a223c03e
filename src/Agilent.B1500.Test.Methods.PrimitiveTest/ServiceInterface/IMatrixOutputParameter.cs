/*
 * A matrix output parameter: a settable script text and a get-only qualified double value.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IMatrixOutputParameter {

		string Script { get; set; }
		IQualifiedDouble Value { get; }

	}

}
