/*
 * Builds the table of script-callable functions for a matrix setup, which holds one entry that
 * binds the name "swmToModule" to an implementation made from the context's Configuration. That
 * Configuration is read once, when the set is built, and each call creates new Function and
 * implementation objects.
 */
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class MatrixFunctionProvider
    {
        #region public data
        public class Label
        {
            #region public common data
            public const string SwmToModule = "swmToModule";  // Returns a module corresponding to the specified SWM resource
            #endregion
        }
        #endregion

        #region public common methods
        public static Function[] CreateMatrixFunctionSet(IMatrixSetupContext context)
        {
            Function[] methods =
            {
                new Function(Label.SwmToModule, new SwmToModuleImplementation(context.Configuration)),
            };
            return methods;
        }
        #endregion
    }
}
