/*
 * Supplies a primitive test catalog with no native and no importable providers, so it lists no
 * tests and imports no setups.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <l>ja</l><c>NullPrimitiveTestCatalog</c>
    /// <l>en</l><c>NullPrimitiveTestCatalog</c>
    /// クラスは、このアセンブリーの空のPrimitiveTestCatalogを表すインターフェース機能を実装します。
    /// </summary>
    public class NullPrimitiveTestCatalog : PrimitiveTestCatalog
    {
        /// <summary>
        /// With both arrays empty, Count is zero, any index throws IndexOutOfRangeException, and
        /// ImportSetup finds no provider and returns null.
        /// </summary>
        public NullPrimitiveTestCatalog() : base(new PrimitiveTestProvider[0], new PrimitiveTestProvider[0]) { }
    }
}
