using System;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// <para>The LTP for the function module of the <c>IvSweepTest</c> primitive method.</para>
	/// 
	/// <para>
	/// The IV sweep test performs I/V sweep measurements using SMU channels,
	/// optionally together with SPGU channels.
	/// </para>
	/// 
	/// <para>
	/// The IV sweep test profile primarily provides a function
	/// module, a binder between its runtime model of the B1500,
	/// and the service interface requirements of the software framework
	/// hosting it.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="IvSweepTestSetup"/>
	/// <seealso cref="IvSweepTestSetupProfile"/>
	/// <seealso cref="IvSweepTestSetupPluginProvider"/>
	/// 
	[Guid("B86A615E-6342-4f0c-A885-7DDCA347B7AD")]
	[XmlRoot(
		Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"
		)]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class IvSweepTestProfile
		:
		PrimitiveTestProfile,
		IPrimitiveTestProfile
	{
		/// <summary>
		/// <para>The test's name, "I/V Sweep".</para>
		/// <para>
		/// While this name is unlikely to change, we promote the
		/// current value as the single "ground truth" definition
		/// of this string for all references in this assembly.
		/// </para>
		/// </summary>
		public const string Name = "I/V Sweep";


		/// <summary>
		/// Default construction with typical activation defaults for most properties.
		/// </summary>
		public IvSweepTestProfile() {}


		/// <see cref="PrimitiveTestProfile.GetName"/>
		/// 
		protected override string GetName() {
			// Returns the shared constant because IvSweepTestProvider.CreateSetup compares package
			// names against it and returns null on any mismatch.
			return Name;
		}


		/// <see cref="PrimitiveTestProfile.GetDescription"/>
		///
		protected override string GetDescription() {
			return "I/V Sweep Measurement using SMU(s)";
		}


		/// <see cref="PrimitiveTestProfile.GetIcon"/>
		/// 
		protected override Image GetIcon() {
			// Every call builds a new bitmap. Nothing is cached between calls.
			return CreateIcon();
		}


		/// <summary>
		/// Returns a bitmap of this object for window display.
		/// </summary>
		/// 
		private static Image CreateIcon() {

			// Bitmap(Type, string) finds the embedded resource by this type's namespace plus the
			// file name. Renaming the file or moving the class to another namespace breaks the
			// lookup.
			return new Bitmap(typeof(IvSweepTestProfile), "IvSweepTestProfile.bmp");
		}


	}		// class IvSweepTestProfile
}
