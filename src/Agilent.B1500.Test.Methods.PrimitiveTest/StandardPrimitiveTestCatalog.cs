namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <l>ja</l><c>StandardPrimitiveTestCatalog</c>
    /// <l>en</l><c>StandardPrimitiveTestCatalog</c>
    /// The catalog of the primitive tests this assembly provides, as the host loads it.
    /// </summary>
    public class StandardPrimitiveTestCatalog : PrimitiveTestCatalog
    {
        /// <summary>
        /// CreateProviders is called once per argument, so the two base arguments get separate
        /// arrays and separate provider instances.
        /// </summary>
        public StandardPrimitiveTestCatalog() : base(CreateProviders(), CreateProviders()) { }

        private static PrimitiveTestProvider[] CreateProviders()
        {
            return new PrimitiveTestProvider[] {
                new IvSweepTestProvider(),
                new MatrixTestProvider(),
                new IvtSamplingTestProvider(),
                new CvSweepTestProvider(),
                new SpguControlTestProvider(),
                new VersatileTestProvider(),
                new MultiChannelIvSweepTestProvider(),
                new IvListSweepTestProvider(),
            };
        }
    }
}
