/*
 * Registers the matrix test setup with the plug-in system. It creates plug-ins that wrap a new
 * MatrixTestSetup bound to the global matrix context. It recognises plug-ins whose setup is a
 * MatrixTestSetup, and it reports a single profile shared by every provider.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.Analysis.Methods;
using TSM = Agilent.B1500.Test.Methods;
using TSA = Agilent.B1500.Test.Methods.ServiceInterface;
using TSS = Agilent.B1500.Test.Methods.ServiceInterface;
using IPS = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using ISP = Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

	[
	Guid("A5AC96B9-CB0A-443f-A0D1-D496504D5C2F"),
	XmlRoot("MatrixTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"),
	FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false)
	]
	public class MatrixTestSetupPluginProvider : PrimitiveTestSetupPluginProvider {
		
		/// <summary>
		/// Static, so every provider instance and every clone returns the same profile object.
		/// </summary>
		private static readonly MatrixTestProfile testProfile = new MatrixTestProfile();

		public MatrixTestSetupPluginProvider() {}

		protected MatrixTestSetupPluginProvider(MatrixTestSetupPluginProvider x) : base(x) {}

		public override object Clone() {
			return new MatrixTestSetupPluginProvider(this);
		}

		public override TSA.ITestSetupPlugin CreateTestSetupPlugin() {
			// Passes the global matrix context explicitly to the constructor, which rejects null.
			return new TestSetupPlugin(new MatrixTestSetup(ISP.GlobalContext.Context.Matrix));
		}
		
		public override bool CanCreate(TSA.ITestSetupPlugin plugin) {
			// A null plugin yields false rather than throwing, and setups of types derived from
			// MatrixTestSetup also match.
			return plugin != null && plugin.TestSetup is MatrixTestSetup;
		}
		
		protected override TestProfile GetTestProfile() {
			return testProfile;
		}
	}
}
