/*
 * Script function that takes one numeric argument, truncates it to an int port number, and returns
 * the resource descriptor that the matrix configuration's SwmToModule gives for that port, wrapped
 * as DescriptorType. TestEvaluation and GetTypedEvaluationType check the signature from argument
 * types alone, before any value exists. DoTypedEvaluation checks the actual argument objects.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class SwmToModuleImplementation: IFunctionImplementation
    {
        public SwmToModuleImplementation(MatrixConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void TestEvaluation(Type[] types)
        {
            AssertSingleStringArgument(types);
        }

        public ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            // Anything other than exactly one NumericType argument throws
            // FunctionSignatureMismatchException.
            if (args == null || args.Length != 1)
                throw new FunctionSignatureMismatchException();

            NumericType numeric = args[0] as NumericType;
            if (null == numeric)
                throw new FunctionSignatureMismatchException();
            
			// The numeric payload is cast to QualifiedDoubleBase; any other Obj type throws
			// InvalidCastException.
			return GetReturnValue((QualifiedDoubleBase)numeric.Obj);
        }

        public Type GetTypedEvaluationType(Type[] types)
        {
            AssertSingleStringArgument(types);
            
			return GetReturnValue();
        }

        public Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(NumericType) };
        }

        /// <summary>
        /// Accepts exactly one argument type equal to NumericType. A null array, any other count or
        /// any other type throws FunctionSignatureMismatchException.
        /// </summary>
        private void AssertSingleStringArgument(Type[] types)
        {
            if (types != null && types.Length == 1 && types[0] == typeof(NumericType))
                return;
            
			throw new FunctionSignatureMismatchException();
        }

        private ScriptDataType GetReturnValue(QualifiedDoubleBase port)
        {
            // The cast truncates toward zero, so a value of 3.7 looks up port 3.
            IResourceDescriptor unit = configuration.SwmToModule((int)port.Value);
            DescriptorType descriptor = new DescriptorType(unit);

            return (descriptor);
        }

        private Type GetReturnValue()
        {
            return typeof(DescriptorType);
        }

        protected MatrixConfiguration configuration;
    }
}
