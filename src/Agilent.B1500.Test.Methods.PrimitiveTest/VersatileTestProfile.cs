/*
 * Supplies the display name, description and icon of the "Direct Control" primitive test profile.
 * Its Name constant is also the key that VersatileTestProvider compares against when importing a
 * package.
 */
#region Using Directives

using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

#endregion Using Directives

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[FunctionModule( typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false )]
	[Guid("5D736DB2-AAEA-4166-AEA7-3D5E811BE7FF")]
	[XmlRoot( "VersatileTestProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public class VersatileTestProfile : PrimitiveTestProfile, IPrimitiveTestProfile
	{
		#region  Public Methods -      Construction

		/// <summary>
		/// A const, so its value is compiled into callers; a changed name no longer matches
		/// packages saved with the old one.
		/// </summary>
		public const string Name = "Direct Control";

		public VersatileTestProfile()
		{ }

		#endregion  Public Methods -      Construction

		#region  Protected Methods

		protected override string GetName()
		{
			return Name;
		}

		protected override string GetDescription()
		{
			return "Control B1500A with FLEX command set";
		}

		protected override Image GetIcon()
		{
			return CreateIcon();
		}

		#endregion  Protected Methods

		#region  Private Method

		/// <summary>
		/// Loads the embedded bitmap resource scoped by this type's namespace; each call creates a
		/// new Image.
		/// </summary>
		private static Image CreateIcon()
		{
			return new Bitmap( typeof(VersatileTestProfile), "VersatileTestProfile.bmp" );
		}

		#endregion  Private Method
	}
}
