using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// This type is provided to satisfy prescribed plug-in architecture.
	/// Its principal responsibility is to surface a properly instantiated
	/// plug-in.
	/// </summary>
	///
	[Guid("A0E06C41-91E6-4b53-A7C8-3BAC710266DC")]
	[XmlRoot(
		Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"
		)]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class IvSweepTestSetupPluginProvider:
		PrimitiveTestSetupPluginProvider
	{
		/// <summary>
		/// Default construction.
		/// </summary>
		public IvSweepTestSetupPluginProvider() {}


		/// <summary>
		/// Clone construction.
		/// </summary>
		/// <param name="x">
		/// The object's prototype.
		/// </param>
		/// <remarks>
		/// Unlike the vast majority of providers, this one requires
		/// protected visibility in support of its public Clone method.
		/// </remarks>
		protected IvSweepTestSetupPluginProvider(IvSweepTestSetupPluginProvider x): base(x) {}


		#region IProvider overrides


		/// <see cref="PrimitiveTestSetupPluginProvider.Clone"/>
		///
		public override object Clone() {

			// The copy goes through the protected clone constructor, so the base class does the
			// copying.
			return new IvSweepTestSetupPluginProvider(this);
		}


		#endregion


		#region ITestPlugInProvider overrides


		/// <see cref="PrimitiveTestSetupPluginProvider.CreateTestSetupPlugin"/>
		/// 
		public override ITestSetupPlugin CreateTestSetupPlugin() {

			// Each call wraps a fresh setup bound to Setup.GlobalContext. No setup is shared
			// between plugins.
			return new TestSetupPlugin(new IvSweepTestSetup(Setup.GlobalContext));
		}


		/// <see cref="PrimitiveTestSetupPluginProvider.CanCreate"/>
		/// 
		public override bool CanCreate(ITestSetupPlugin plugin) {

			// A null plugin gives false instead of throwing. The type test also accepts setups
			// derived from IvSweepTestSetup.
			return (plugin != null) && (plugin.TestSetup is IvSweepTestSetup);
		}


		#region PrimitiveTest overrides


		/// <see cref="PrimitiveTestSetupPluginProvider.GetTestProfile"/>
		/// 
		protected override TestProfile GetTestProfile() {

			// Every instance, clones included, returns the one static profile, so any change to it
			// is seen by all of them.
			return testProfile;
		}


		/// <summary>
		/// Because our test profile is not direct-linked to the test setup, we keep
		/// this shared instance to reply with.
		/// </summary>
		/// 
		private static readonly IvSweepTestProfile testProfile = new IvSweepTestProfile();


		#endregion
		#endregion
	}		// class IvSweepTestSetupPluginProvider
}
