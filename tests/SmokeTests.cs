using System;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ForNull_Null_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => Throw.ForNull(null));
        }
    }
}
