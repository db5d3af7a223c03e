/*
 * A cloneable data process definition that holds analysis and operation macro sets, with a
 * parameterless Inspect method.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IDataProcessDefinition : System.ICloneable {

		IMacroDefinitionSet AnalysisMacros { get; }
		IMacroDefinitionSet OperationMacros { get; }

		void Inspect();

	}

}
