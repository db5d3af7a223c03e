using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// MatrixPresetProfile provides a profile information of a matrix preset.
	/// </summary>
	[XmlRoot("MatrixPresetProfile",
		Namespace="Agilent.B1500.Test.Methods.PrimitiveTest"),
	 Guid("2142002D-D32A-4a9d-A697-953F4F3E4D79"),
	 FunctionModule(typeof(CodeModule), typeof(DataModule),
		typeof(PrivateProfile), ModificationControl=false)
	]
	public class MatrixPresetProfile : FunctionModule, ICloneable, IMatrixPresetProfile
	{
		#region Construction of a MatrixPresetProfile
		/// <summary>
		/// MatrixPresetProfile is constructed.
		/// </summary>
		public MatrixPresetProfile()
			: this(MatrixPresetProfile.DefaultName)
		{
		}

		/// <summary>
		/// MatrixPresetProfile is constructed with parameters.
		/// </summary>
		/// <param name="name">name</param>
		public MatrixPresetProfile(string name)
		{
			// The name is stored as given, with no trimming or length check.
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			this.name = name;
		}
		/// <summary>
		/// MatrixPresetProfile is cloned.
		/// </summary>
		protected MatrixPresetProfile(MatrixPresetProfile x)
		{
			// Copies only the name; Clone relies on this.
			name = x.name;
		}
		#endregion

		#region properties
		#region interface IMatrixPresetProfile
		[XmlIgnore]
		string IMatrixPresetProfile.Name
		{
			get
			{
				return name;
			}
			set
			{
				// Null becomes DefaultName. The name is trimmed and limited to maxNameLength, and
				// empty is allowed.
				name = VerifyNameEmptyAllowed((value == null)? DefaultName: value.Trim());
			}
		}
		#endregion
		/// <summary>
		/// Gets or sets a name This property is provided for serialization.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Serialization path: it trims and defaults a null but has no length check, so a
				// stored name over 200 characters loads unchanged.
				name = (value == null)? DefaultName: value.Trim();
			}
		}
		#endregion

		#region Excutions
		#region interface ICloneable
		/// <summary>
		/// Clones this MatrixPresetProfile.
		/// </summary>
		/// <returns>cloned</returns>
		public object Clone()
		{
			return new MatrixPresetProfile(this);
		}
		#endregion
		#region interface IMatrixPresetProfile
		/// <summary>
		/// Rename this setup profile.
		/// </summary>
		/// <param name="value">value</param>
		public void Rename(string value)
		{
			// Null is rejected first, then a name that is empty after trimming or longer than 200
			// characters.
			Throw.ForNull(value);
			SetName(VerifyName(value));
		}
		/// <summary>
		/// Prepare for Recall/Buy action.
		/// </summary>
		public void PrepareForStoring()
		{
			// The result is discarded; this is called only for the exceptions VerifyName throws.
			VerifyName(name);
		}
		#endregion
		#endregion
		#region overriden
		#region virtual methods
		/// <summary>
		/// Performs the saving process.
		/// </summary>
		/// <para>
		/// This method stamps ver info to the saving profile.
		/// It should be called only by MatrixPresetProfile: It means that this
		/// is protected cause of this class is not sealed.
		/// </para>
		protected override void OnSave()
		{
			// The version property is set before base.OnSave so it is part of what gets saved.
			SetProperty(ModuleProperties.VersionInfoStamped);
			base.OnSave();
		}
		#endregion
		#endregion

		#region helper methods
		/// <summary>
		/// Gets a name.
		/// </summary>
		/// <returns>name</returns>
		private string GetName()
		{
			return name;
		}
		/// <summary>
		/// Sets a name.
		/// </summary>
		/// <param name="value">name</param>
		private string SetName(string value)
		{
			return name = ((value == null)? string.Empty: value.Trim());
		}
		/// <summary>
		/// Verifies a name and returns a trimmed name.
		/// </summary>
		/// <param name="value">name</param>
		/// <returns>name</returns>
		private static string VerifyName(string value)
		{
			value = value.Trim();
			// Example: "  " trims to empty and throws InvalidMatrixPresetNameException. 201
			// characters after trimming throws TooLongMatrixPresetNameException, and exactly 200
			// passes.
			if (value.Length == 0)
			{
				throw new InvalidMatrixPresetNameException();
			}
			else if (value.Length > maxNameLength)
			{
				throw new TooLongMatrixPresetNameException(maxNameLength);
			}
			return value;
		}
		/// <summary>
		/// Verifies a name and returns a trimmed name defining an empty name
		/// and replacement for a null string.
		/// </summary>
		/// <param name="value">name</param>
		/// <returns>name</returns>
		private static string VerifyNameEmptyAllowed(string value)
		{
			// Not null-checked here; the interface setter replaces null before calling.
			value = value.Trim();
			if (value.Length > maxNameLength)
			{
				throw new TooLongMatrixPresetNameException(maxNameLength);
			}
			return value;
		}
		#endregion

		#region fields
		/// <summary>
		/// Matrix name
		/// </summary>
		private string name;
		/// <summary>
		/// Max length of Matrix preset name.
		/// </summary>
		private const int maxNameLength = 200;
		/// <summary>
		/// Default matrix preset name.
		/// </summary>
		public const string DefaultName = "Matrix Preset";
		#endregion

		#region Binding class
		/// <summary>
		/// Binding of a matrix preset.
		/// </summary>
		[XmlRoot("Binding",
			Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPresetProfile")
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
			/// <param name="target">profile</param>
			public Binding(MatrixPresetProfile target)
				: base(target)
			{
			}
			/// <summary>
			/// Constructor for cloning.
			/// </summary>
			/// <param name="x">x</param>
			public Binding(Binding x)
				: base(x.ModuleId)
			{
			}

			/// <summary>
			/// Gets a bound profile.
			/// </summary>
			public MatrixPresetProfile Bound
			{
				get
				{
					return ((MatrixPresetProfile)this.FunctionModule);
				}
			}
			#region Interfaces
			#region interface ICloneable
			/// <summary>
			/// Clones this binding.
			/// </summary>
			/// <returns>clone</returns>
			public Binding Clone()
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
