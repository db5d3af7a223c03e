/*
 * Connects a matrix preset fixture to the shared preset library. It recalls stored presets into
 * the fixture, stores the fixture's preset back, and exports the preset as a test setup.
 * MatrixPresetManager.Presets holds the library lists, and library writes run inside a
 * LibraryManager transaction. Uniqueness checking and test-setup storage go to replaceable
 * callbacks that default to a no-op. The test setup built by AssertUniqueness is kept, so a
 * following ExportToCurrentMyFavoriteGroup reuses it instead of building another.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.Library;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Library.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;


    public class MatrixManipulation : AutoMarshalByRefObject, IMatrixManipulation, IDisposable
    {
        /// <summary>
        /// Defines the signature of the <see cref="M:AssertUniqueness"/> method.
        /// </summary>
        /// <param name="setup">The input.</param>
        public delegate void AssertUniquenessMethod(TestSetup setup);
        /// <summary>
        /// Defines the signature of the <see cref="M:StoreTestSetup"/> method.
        /// </summary>
        /// <param name="seup">The input.</param>
        public delegate void StoreTestSetupMethod(TestSetup seup);


        /// <summary>
        /// The fixture is owned by this object and released in Dispose.
        /// </summary>
        private MatrixPresetFixture fixture;
        /// <summary>
        /// The callbacks are never null, because the constructor and both setters substitute
        /// Fallback.
        /// </summary>
        private AssertUniquenessMethod assertUniqueness;
        private StoreTestSetupMethod storeTestSetup;
        /// <summary>
        /// Test setup kept between AssertUniqueness and ExportToCurrentMyFavoriteGroup; null means
        /// none is pending.
        /// </summary>
        private MatrixTestSetup testSetup;


        public MatrixManipulation()
        {
            this.fixture = new MatrixPresetFixture();
            this.assertUniqueness = new AssertUniquenessMethod(Fallback);
            this.storeTestSetup = new StoreTestSetupMethod(Fallback);
            this.testSetup = null;
        }

        public void Dispose()
        {
            this.fixture.Dispose();
        }


        IMatrixPresetFixture IMatrixManipulation.Fixture
        {
            get
            {
                return this.fixture;
            }
        }

        public MatrixPresetFixture Fixture
        {
            get
            {
                return this.fixture;
            }
        }


        IMatrixPresetListSet IMatrixManipulation.Presets
        {
            get
            {
                return MatrixPresetManager.Presets;
            }
        }

        public MatrixPresetListSet Presets
        {
            get
            {
                return MatrixPresetManager.Presets;
            }
        }


        public void Recall(IMatrixPresetSequenceItem item)
        {
            // Only an item that is in the effective list can be recalled; any other item throws
            // ArgumentException before the fixture changes.
            if (MatrixPresetManager.Presets.EffectiveList.Sequence.IndexOf(item) < 0)
            {
                throw new ArgumentException();
            }

            // The item's stored setup is recalled and applied to the fixture.
            this.fixture.SetUp((item as MatrixPresetSequenceItem).RecallSetup());
        }

        public void StoreAsPreset()
        {
            var transaction = LibraryManager.BeginTransaction();

            try
            {
                // With no preset there is nothing to store; this return still passes through
                // finally, which commits the transaction.
                var preset = this.fixture.Preset;
                if (preset == null)
                {
                    return;
                }

                var item = new MatrixPresetSequenceItem(preset.PrepareForStoring(), false);

                var sequence = MatrixPresetManager.Presets.EffectiveList.Sequence;
                // Entries are matched by profile name. An existing entry with the same name is
                // swapped in place and keeps its position; otherwise the item is appended.
                var index = sequence.IndexOf(preset.Profile.Name);
                if (index < 0)
                {
                    sequence.Add(item);
                }
                else
                {
                    sequence.SwapAt(index, item);
                }

                // The library is saved only after the list has changed.
                MatrixPresetManager.Presets.Save();
            }
            catch (FunctionLibraryException)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Commit();
            }
        }


        public void AssertProfileValidity()
        {
            // The prepared result is discarded; the call is made only for what PrepareForStoring
            // does or throws.
            this.fixture.Preset.Profile.PrepareForStoring();
        }

        public void AssertUniqueness()
        {
            // Builds a fresh test setup on every call and keeps it for a following export.
            this.testSetup = this.fixture.Preset.CreateMatrixTestSetup();
            this.assertUniqueness.Invoke(this.testSetup);
        }

        public void ExportToCurrentMyFavoriteGroup()
        {
            var transaction = LibraryManager.BeginTransaction();

            try
            {
                // Reuses the setup pending from AssertUniqueness if there is one; otherwise it
                // builds a new one.
                this.testSetup = (this.testSetup == null) ? this.fixture.Preset.CreateMatrixTestSetup() : this.testSetup;
                this.storeTestSetup.Invoke(this.testSetup);
                // Clearing the cache after a successful store makes the next export build a fresh
                // setup; if the store throws, the cached setup stays.
                this.testSetup = null;
            }
            catch (FunctionLibraryException)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Commit();
            }
        }


        public void SetAssertUniquenessMethod(AssertUniquenessMethod value)
        {
            // Passing null restores the no-op fallback.
            this.assertUniqueness = value == null ? new AssertUniquenessMethod(MatrixManipulation.Fallback) : value;
        }

        public void SetStoreTestSetupMethod(StoreTestSetupMethod value)
        {
            this.storeTestSetup = value == null ? new StoreTestSetupMethod(MatrixManipulation.Fallback) : value;
        }


        #region static

        /// <summary>
        /// No-op default for both callback types, so calls without a configured callback do
        /// nothing.
        /// </summary>
        private static void Fallback(TestSetup setup)
        { }

        #endregion static
    }
}
