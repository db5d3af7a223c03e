/*
 * Represents one entry of a matrix preset sequence: a binding to a provider that holds a stored
 * MatrixPreset, plus a Subjected flag and an optional key. The profile and setup are read through
 * the provider binding, falling back to a blank MatrixPresetProfile or MatrixPreset when that
 * chain hits a null, and the setup is cached until the binding changes or the item is renamed.
 * Rename and Copy recall the setup, rename its profile and build a provider from
 * PrepareForStoring; Rename saves the item in place, while Copy returns a new unsaved item.
 */
#region Using Directives
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Test.Methods.ServiceInterface;

using PS = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    //-----------------------------------------------------------------------------------------------------

    // [PA] Public

    #region MatrixPresetSequenceItem
    [FunctionModuleAttribute(
        typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile),
        ModificationControl=false)]
    [XmlRoot("MatrixPresetSequenceItem", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("F02D7EAB-671F-4c79-A75C-F887EDD91D6A")]
    public class MatrixPresetSequenceItem:FunctionModule, PS.IMatrixPresetSequenceItem
    {
        MatrixPresetProvider.Binding provider;
        bool  subjected;
        /// <summary>
        /// Stored trimmed; when empty, Key falls back to the profile name.
        /// </summary>
        string key;
        /// <summary>
        /// Cache for Setup; null means the setup is recalled on the next access.
        /// </summary>
        MatrixPreset  setup;


        [XmlRoot("Binding", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPresetSequenceItem")]
        public class Binding:ModuleBinding, ICloneable
        {
            public Binding()
            {
            }

            public Binding(MatrixPresetSequenceItem target)
            :base(target)
            {
            }

            /// <summary>
            /// Builds a new binding from the same ModuleId; Clone relies on this.
            /// </summary>
            protected Binding(Binding x)
            :base(x.ModuleId)
            {
            }

            public MatrixPresetSequenceItem	Bound
            {
                get { return (MatrixPresetSequenceItem)FunctionModule; }
            }

            public Binding Clone()
            {
                return new Binding(this);
            }

            #region ICloneable Members

            object System.ICloneable.Clone()
            {
                return Clone();
            }
            #endregion
        }

        /// <summary>
        /// With provider null, Profile and Setup return new blank objects until ProviderBinding is
        /// set.
        /// </summary>
        public MatrixPresetSequenceItem():base()
        {
            provider = null;
            subjected = false;
            key = String.Empty;
            setup = null;
        }

        public MatrixPresetSequenceItem(MatrixPreset setup, bool subjected)
            : this(setup, subjected, null) { }

        /// <summary>
        /// setup only seeds a new provider; the cache starts empty, so Setup recalls through that
        /// provider.
        /// </summary>
        public MatrixPresetSequenceItem(MatrixPreset setup, bool subjected, string key)
        {
            provider = new MatrixPresetProvider.Binding(new MatrixPresetProvider(setup));
            this.subjected = subjected;
            this.key = (key == null) ? String.Empty : key.Trim();

            this.setup = null;
        }

        public MatrixPresetSequenceItem(MatrixPreset setup) : this(setup, false)
        {
        }

        #region IMatrixPresetSequenceItem members
        [XmlIgnore]
        PS.IMatrixPresetProfile PS.IMatrixPresetSequenceItem.Profile
        {
            get { return GetProfile(); }
        }

        public MatrixPresetProfile  Profile
        {
            get { return GetProfile(); }
        }

        public bool Subjected
        {
            get { return subjected; }
            set { subjected = value; }
        }

        [XmlIgnore]
        public string Key
        {
            get
            {
                // return the name if key has no character
                if(key.Length > 0)
                    return key;
                else
                    return GetProfile().Name;
            }
            set
            {
				// Both null and whitespace-only values store an empty key.
				key = (value == null) ? String.Empty : value.Trim();
            }
        }

        public MatrixPreset Setup
        {
            get
            {
                // do lazy evaluation
                if(setup != null) return setup;
                return setup = GetSetup();
            }
        }

        /// <summary>
        /// Replacing the provider drops the cached setup so the next Setup reads through the new
        /// one.
        /// </summary>
        public MatrixPresetProvider.Binding ProviderBinding
        {
            get { return provider; }
            set
            {
                Throw.ForNotBindable(value);
                provider = value;
                setup = null;
            }
        }

        /// <summary>
        /// Uses the cached setup or recalls it, renames its profile, then replaces the provider
        /// with one built from PrepareForStoring. The cache is cleared even if renaming throws, and
        /// the item is saved only when renaming succeeds.
        /// </summary>
        public void Rename(string value)
        {
            Throw.ForNull(value);
            lock(this)
            {
                try
                {
                    ((setup != null) ? setup : (setup = GetSetup())).Profile.Rename(value);
                    provider = new MatrixPresetProvider.Binding(new MatrixPresetProvider(setup.PrepareForStoring()));
                }
                finally
                {
                    setup = null;
                }

                Save(); // save at persistent storage
            }
        }

        /// <summary>
        /// The setup is cloned so this item's own setup is not renamed, though it is left cached
        /// here. The new item wraps the renamed clone, is not subjected, has no stored key and is
        /// neither saved nor added to a sequence.
        /// </summary>
        public MatrixPresetSequenceItem Copy(string name)
        {
            Throw.ForNull(name);
            MatrixPreset            copied;
            MatrixPresetSequenceItem     item;
            lock(this)
            {
                copied = (MatrixPreset)
                    ((setup != null) ? setup : (setup = GetSetup())).Clone();
                copied.Profile.Rename(name);
                item = new MatrixPresetSequenceItem(copied.PrepareForStoring());
            }
            return item;
        }

        /// <summary>
        /// Recalls through the provider on every call and neither reads nor fills the cache.
        /// </summary>
        public MatrixPreset RecallSetup()
        {
            return GetSetup();
        }
        #endregion

        // [PR] PrivateMember
        private MatrixPresetProfile GetProfile()
        {
            try
            {
                return (MatrixPresetProfile)provider.Bound.Profile;
            }
            catch(NullReferenceException)
            {
                return new MatrixPresetProfile();
            }
        }

        private MatrixPreset GetSetup()
        {
            try
            {
                // A recalled object that is not a MatrixPreset throws InvalidCastException, which
                // is not caught here.
                return (MatrixPreset)provider.Bound.Recall();
            }
            catch(NullReferenceException)
            {
                return new MatrixPreset();
            }
        }
    }
    #endregion
}
