/*
 * Builds the matrix CMU compensation script functions: one Function per Label constant, each
 * pairing the label with its implementation built from the matrix context's configuration.
 */
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// cmuにおける、マトリクスcompen用のスクリプト関数を生成するコード
    /// </summary>
    public class MatrixCmuCompensationFunctionProvider
    {
        /// <summary>
        /// スクリプト関数名
        /// </summary>
        public class Label
        {
            public const string CompenReZ = "compenReZ";
            public const string CompenImZ = "compenImZ";
            public const string CompenReY = "compenReY";
            public const string CompenImY = "compenImY";
        }

        /// <summary>
        /// cmu compensation用の関数生成
        /// </summary>
        /// <param name="context"> マトリクスsetupコンテキスト </param>
        /// <returns></returns>
        public static Function[] CreateCmuCompensationFunctionSet(IMatrixSetupContext context)
        {
            // A new four-element array is built on each call, in the order of the Label constants.
            // A null context fails with NullReferenceException when Configuration is read.
            Function[] ret = new Function[4] {
                new Function(Label.CompenReZ, new CompenReZImplementation(context.Configuration)),
                new Function(Label.CompenImZ, new CompenImZImplementation(context.Configuration)),
                new Function(Label.CompenReY, new CompenReYImplementation(context.Configuration)),
                new Function(Label.CompenImY, new CompenImYImplementation(context.Configuration)),
            };
            return ret;
        }
    }
}
