using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// MatrixPresetProvider provides a profile information of a matrix preset.
	/// </summary>
	[XmlRoot("MatrixPresetProvider", 
		Namespace="Agilent.B1500.Test.Methods.PrimitiveTest"),
	 Guid("D4F0B7CB-B7F6-44d1-BC43-79783393F43D"),
	 FunctionModule(typeof(CodeModule), typeof(DataModule),
		typeof(PrivateProfile), ModificationControl=false)
	]
	public sealed class MatrixPresetProvider : FunctionModule, IMatrixPresetDescriptor, IDescriptor, IComparable, ICloneable
	{
		/// <summary>
		/// MatrixPresetProvider is constructed.
		/// </summary>
		public MatrixPresetProvider()
		{
			// With nothing bound, Name comes from a default profile ("Matrix Preset") and Recall
			// returns a new MatrixPreset.
			profile = null;
			profileCache = null;
			setup = null;
		}

		/// <summary>
		/// MatrixPresetProvider is constructed.
		/// </summary>
		/// <param name="setup">setup</param>
		public MatrixPresetProvider(MatrixPreset setup)
		{
			Throw.ForNull(setup);
			// Works on a clone so the caller's preset is not saved or bound. The parameter hides
			// the field, hence the "this." qualifiers below.
			setup = (MatrixPreset)setup.Clone();
			// Profile and setup are saved before the bindings to them are created.
			setup.Profile.Save();
			setup.Save();
			// Bindings are stored as copies. The IO properties also copy on both get and set, so
			// no caller shares a stored binding.
			this.profile = (new MatrixPresetProfile.Binding(setup.Profile)).Clone();
			this.profileCache = null;
			this.setup = (new MatrixPreset.Binding(setup)).Clone();
		}
		/// <summary>
		/// MatrixPresetSet is constructed.
		/// </summary>
		private MatrixPresetProvider(MatrixPresetProvider x)
		{
			profile = x.profile;
			// Shares the binding objects with x, but starts with no cached profile.
			profileCache = null;
			setup = x.setup;
		}

		#region properties
		#region Interface IMatrixPresetDescriptor
		public string Name
		{
			get
			{
				// CompareTo, Equals and GetHashCode all depend on this name, so renaming the
				// profile changes a provider's hash code.
				return this.GetProfile().Name;
			}
		}
		public string Description
		{
			get
			{
				return string.Empty;
			}
		}
		public string Tag
		{
			get
			{
				return null;
			}
		}

		[XmlIgnore]
		IMatrixPresetProfile IMatrixPresetDescriptor.Profile
		{
			get
			{
				return this.GetProfile();
			}
		}
		#endregion
		/// <summary>
		/// Gets a profile.
		/// </summary>
		[XmlIgnore]
		public MatrixPresetProfile Profile
		{
			get
			{
				return this.GetProfile();
			}
		}

		/// <summary>
		/// Gets or sets a profile binding for IO. This property is provided
		/// for serialization.
		/// </summary>
		public MatrixPresetProfile.Binding ProfileBindingIO
		{
			get
			{
				return (profile == null)? null: profile.Clone();
			}
			set
			{
				Throw.ForNotBindable(value);
				profile = value.Clone();
			}
		}
		/// <summary>
		/// Gets or sets a setup binding for IO. This property is provided
		/// for serialization.
		/// </summary>
		public MatrixPreset.Binding SetupBindingIO
		{
			get
			{
				return (setup == null)? null: setup.Clone();
			}
			set
			{
				Throw.ForNotBindable(value);
				setup = value.Clone();
			}
		}
		#endregion

		#region Excutions

		#region interface ICloneable
		public object Clone()
		{
			return new MatrixPresetProvider(this);
		}
		#endregion
		#region interface IComparable
		public int CompareTo(object obj)
		{
			try
			{
				MatrixPresetProvider x = obj as MatrixPresetProvider;
				// A null or non-provider argument leaves x null; the NullReferenceException
				// becomes ArgumentException. string.CompareTo is culture-sensitive.
				return this.Name.CompareTo(x.Name);
			}
			catch (NullReferenceException)
			{
				throw new ArgumentException();
			}
		}
		#endregion

		#region overriden
		#region virtual methods
		public override bool Equals(object obj)
		{
			try
			{
				// Any two providers whose names compare equal are Equal. Any exception yields
				// false.
				return (CompareTo(obj) == 0);
			}
			catch
			{
				return false;
			}
		}
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
		#endregion
		#endregion

		#region interface IMatrixPresetDescriptor
		/// <summary>
		/// Recalls a MatrixPreset.
		/// </summary>
		/// <returns>MatrixPreset</returns>
		public MatrixPreset Recall()
		{
			try
			{
				// Each call resolves through a new copy of the setup binding. With no setup bound,
				// the NullReferenceException yields a new default MatrixPreset.
				return this.setup.Clone().Bound;
			}
			catch (NullReferenceException)
			{
				return new MatrixPreset();
			}
		}
		#endregion
		#endregion
		/// <summary>
		/// Performs the saving process.
		/// </summary>
		/// <para>
		/// This method stamps the module property to the saving profile.
		/// </para>
		protected override void OnSave()
		{
			SetProperty(ModuleProperties.VersionInfoStamped);
			base.OnSave();
		}

		#region helper methods
		/// <summary>
		/// Gets a profile data.
		/// </summary>
		/// <returns>profile</returns>
		private MatrixPresetProfile GetProfile()
		{
			// The cache is replaced when empty or when the cached profile reports IsModified.
			// Without a profile binding, a default-named profile is cached.
			if (this.profileCache == null || this.profileCache.IsModified)
			{
				if (this.profile != null)
				{
					return this.profileCache = this.profile.Clone().Bound;
				}
				return this.profileCache = new MatrixPresetProfile();
			}
			return this.profileCache;
		}
		#endregion

		#region fields
		/// <summary>
		/// Profile
		/// </summary>
		private MatrixPresetProfile.Binding profile;
		/// <summary>
		/// Profile binding cache
		/// </summary>
		private MatrixPresetProfile profileCache;
		/// <summary>
		/// Binding data of setup
		/// </summary>
		private MatrixPreset.Binding setup;
		#endregion

		#region Binding class
		/// <summary>
		/// Binding of a MatrixPresetProvider.
		/// </summary>
		[XmlRoot("Binding",
			Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPresetProvider")
		]
		public class Binding : ModuleBinding, ICloneable
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			public Binding()
			{
			}
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="record">bound</param>
			public Binding(MatrixPresetProvider record)
				: base(record)
			{
			}
			/// <summary>
			/// Constructor for cloning.
			/// </summary>
			/// <param name="x">x</param>
			protected Binding(Binding x)
				: base(x.ModuleId)
			{
			}

			/// <summary>
			/// Gets a bound.
			/// </summary>
			public MatrixPresetProvider Bound
			{
				get
				{
					return ((MatrixPresetProvider)this.FunctionModule);
				}
			}
			#region Interfaces
			#region interface ICloneable
			/// <summary>
			/// Clones this binding.
			/// </summary>
			/// <returns>clone</returns>
			public virtual Binding Clone()
			{
				// The copy is built from ModuleId alone.
				return new Binding(this);
			}

			/// <summary>
			/// Clones this binding.
			/// </summary>
			/// <returns>clone</returns>
			object ICloneable.Clone()
			{
				return this.Clone();
			}
			#endregion
			#endregion
		}
		#endregion
	}
}
