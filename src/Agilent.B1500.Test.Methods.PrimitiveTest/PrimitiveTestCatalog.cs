using System;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// <l>ja</l><c>PrimitiveTestCatalog</c>
    /// <l>en</l><c>PrimitiveTestCatalog</c>
    /// クラスは、このアセンブリーのすべてのPrimitiveTestを表すインターフェース機能を実装します。
    /// </summary>
    public abstract class PrimitiveTestCatalog : Agilent.B1500.InterOpModels.AutoMarshalByRefObject, IPrimitiveTestCatalog
    {
        /// <summary>
        /// Natives are what the catalog lists and indexes. Importables are used only by
        /// ImportSetup.
        /// </summary>
        private PrimitiveTestProvider[] natives;
        private PrimitiveTestProvider[] importables;

        /// <summary>
        /// Intializes the primitive test catalog.
        /// </summary>
        protected PrimitiveTestCatalog(PrimitiveTestProvider[] natives, PrimitiveTestProvider[] importables)
        {
            // Both arrays must be non-null; an empty array is allowed, as NullPrimitiveTestCatalog
            // shows.
            Verify.NotNull(natives);
            Verify.NotNull(importables);

            this.natives = natives;
            this.importables = importables;
        }


        #region IPrimitiveTestCatalog Members

        /// <summary>
        /// Gets the number of primitive tests available.
        /// </summary>
        int IPrimitiveTestCatalog.Count
        {
            get
            {
                // Count and both indexers cover only the natives, so importables cannot be reached
                // by index.
                return natives.Length;
            }
        }
        /// <summary>
        /// Gets the primitive test informtion by the specified index.
        /// </summary>
        IPrimitiveTestDescriptor IPrimitiveTestCatalog.this[int index]
        {
            get
            {
                return natives[index];
            }
        }
        /// <summary>
        /// Gets the index of the specified item.
        /// </summary>
        public int IndexOf(IPrimitiveTestDescriptor item)
        {
            // This returns -1 when the item is not one of the natives.
            return Array.IndexOf(natives, item);
        }
        /// <summary>
        /// Gets the item specified by the index.
        /// </summary>
        public PrimitiveTestProvider this[int index]
        {
            get
            {
                return natives[index];
            }
        }
        /// <summary>
        /// Parses the specified setup package to import.
        /// </summary>
        public PrimitiveTestSetup ImportSetup(Transport.TestSetup envelope)
        {
            Throw.ForNull(envelope);

            try
            {
                Transport.PrimitiveTestSetup package = null;
                envelope.GetSetup(ref package);
                if (package == null)
                {
                    // An envelope without a primitive test setup yields null rather than an
                    // exception.
                    return null;
                }
                // Providers are tried in array order and the first non-null setup wins, so the
                // order of importables decides which provider claims a package.
                for (int i = 0; i < importables.Length; ++i)
                {
                    PrimitiveTestSetup setup = importables[i].CreateSetup(package);
                    if (setup != null)
                    {
                        // The imported setup's profile name is taken from the envelope title.
                        setup.Profile.Name = envelope.Title;
                        return setup;
                    }
                }
                return null;
            }
            catch (NlsException ex)
            {
                // Both NlsException and SystemException are wrapped with the envelope title; other
                // exception types pass through unwrapped.
                throw new PackageImportFailureException(envelope.Title, ex);
            }
            catch(SystemException ex)
            {
                throw new PackageImportFailureException(envelope.Title, ex);
            }
        }
        
        #endregion
    }
}
