/*
 * Abstract base that reduces the primitive test setup contract to no-ops for setups that use no
 * channels, data streams or analysis. It binds no measurement function and no auto-analysis,
 * creates no data stream, and its Run just returns true. Subclasses such as MatrixTestSetup
 * override only the members they need.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using TSM = Agilent.B1500.Test.Methods;
using TSA = Agilent.B1500.Test.Methods.ServiceInterface;
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	
	[
	FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false),
	XmlRoot("PrimitiveTestSetupAdapter", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"),
	Guid("198053F8-4A87-4a3a-A6AF-27DEDB32FEC1")
	]
	public abstract class PrimitiveTestSetupAdapter : PrimitiveTestSetup {
		
		protected PrimitiveTestSetupAdapter(PrimitiveTestSetupProfile profile) : base(profile) {}
		
		protected PrimitiveTestSetupAdapter(PrimitiveTestSetupAdapter x) : base(x) {}
		
		public override AutoAnalysisSetup.Binding AutoAnalysisBinding {
			
			// Reads always return null and assignments are discarded, so no auto-analysis binding
			// is ever kept.
			get { return null; }
			
			set {}
		}

		protected override IMeasurementFunction BoundFunction {
			get { return null; }
		}

		public override void DefineChannels() {}

		public override void DefineDataProcess() {}

		public override void BindOutput(AnalysisSuiteSelector selector) {}

		public override bool Run() {
			return true;
		}
		
		public override void Abort() {}

		public override void Flush(IScriptContext context) {}

		public override void Restore(AnalysisSuite suite, TestDataStream stream) {}

		public override void Import(Transport.PrimitiveTestSetup package) {}
		
		public override void Export(out Transport.PrimitiveTestSetup package) {
			package = new Transport.PrimitiveTestSetup("Dummy");
		}

		protected override void AssignChannels() {
		}

		protected override TestDataStream CreateTestDataStream() {
			// No data stream is created; the result is always null.
			return null;
		}

		protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask) {}

		public override void Evaluate(IScriptContext context) {}
	}
}
