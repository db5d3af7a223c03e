using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Trivial architectural implementation of the test setup profile.
	/// </summary>
	/// 
	[Guid("6F305C64-806B-40eb-9159-8FA59BA922A5")]
	[XmlRoot(
		Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"
		)]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class IvSweepTestSetupProfile: PrimitiveTestSetupProfile {


		#region Constructors

		/// <summary>
		/// Constructs an object with default properties.
		/// </summary>
		///
		public IvSweepTestSetupProfile(): base(new IvSweepTestProfile()) {}


		/// <summary>
		/// Used by Clone. The base constructor does the copying.
		/// </summary>
		protected IvSweepTestSetupProfile(IvSweepTestSetupProfile x): base(x) {}


		#endregion
		#region Prototype overrides


		/// <see cref="PrimitiveTestSetupProfile.Clone"/>
		///
		public override object Clone() {

			// Returns a new instance, unlike IvSweepTestProvider.Clone, which returns itself.
			return new IvSweepTestSetupProfile(this);
		}


		#endregion
	}		// class IvSweepTestSetupProfile
}
