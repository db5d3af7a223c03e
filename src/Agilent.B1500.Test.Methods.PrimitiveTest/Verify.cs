/*
 * Null checks that return their argument, so they can sit inline inside an expression; the
 * ICloneable overload keeps that static type.
 */
using System;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    internal class Verify
    {
        public static ICloneable NotNull(ICloneable x)
        {
            Throw.ForNull(x);
            return x;
        }

        public static object NotNull(object x)
        {
            Throw.ForNull(x);
            return x;
        }
    }
}
