/*
 * Holds a switching-matrix instruction sequence as a test setup and runs it against a matrix
 * context. The context comes from the global instrumentation context by default, or from the
 * caller. Each sequence instance is built over that context, so replacing the sequence through
 * SequeceData, Import or Preset binds it to the context the setup holds at that moment. Run opens
 * a session and dispatches the sequence's setup, then raises the data-sealed event. Import and
 * Export move the sequence data through a transport parameter pack.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Nls;
using IPS = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using TOS = Agilent.B1500.Test.Methods.ServiceInterface;
using UTS = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using AMP = Agilent.B1500.Analysis.Methods.ServiceInterface;
using AMS = Agilent.B1500.Analysis.Methods.AutoAnalysisSetup;

 namespace Agilent.B1500.Test.Methods.PrimitiveTest {

	[
	Guid("A87D504C-D946-4a25-A746-CF4C8B2988B4"),
	XmlRoot("MatrixTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"),
	FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false)
	]
	public class MatrixTestSetup : PrimitiveTestSetupAdapter, UTS.IMatrixTestSetup {
		/// <summary>
		/// 5 * 1000 = 5000, passed as the session-open timeout when Setup opens a new session.
		/// </summary>
		private const int DefaultOpenSessionTimeout = 5 * 1000;

		Instrumentation.Models.AgB220xA.Primitives.IMatrixSetupContext context;
		MatrixInstructionSequence sequence;

		public MatrixTestSetup() : base(new MatrixTestSetupProfile()) {
			context = Instrumentation.Models.Spa.Primitives.GlobalContext.Context.Matrix;
			sequence = new MatrixInstructionSequence(context);
		}

		public MatrixTestSetup(Instrumentation.Models.AgB220xA.Primitives.IMatrixSetupContext context) : base(new MatrixTestSetupProfile()) {
			Throw.ForNull(context);
			
			this.context = context;
			sequence = new MatrixInstructionSequence(this.context);
		}

		protected MatrixTestSetup(MatrixTestSetup x) : base(x) {
			 context = x.context;
			// The copy rebuilds its own sequence object from the source's saved sequence data,
			// while the context reference is shared with the source.
			sequence = new MatrixInstructionSequence(context, x.GetSequenceData());
		}

		public MatrixInstructionSequenceData SequeceData {
			get { return GetSequenceData(); }
			set { 
				// A null value is ignored and keeps the current sequence; a non-null value is
				// rebuilt over the current context.
				if (value != null) sequence = new MatrixInstructionSequence(context, value);
			}
		}
		
		[XmlIgnore]
		UTS.IMatrixInstructionSequence UTS.IMatrixTestSetup.Sequence {
			get { return Sequence; }
		}

		[XmlIgnore]
		public MatrixInstructionSequence Sequence {
			get { return sequence; }
		}

		public override void Preset() {

			base.Preset();
			// The field is reassigned to the global matrix context before the sequence is preset,
			// so a setup built with a caller's context is switched to the global one here.
			sequence.Preset(context = Instrumentation.Models.Spa.Primitives.GlobalContext.Context.Matrix);
		}

		public override bool Run() {
			// Setup throws when the dispatched setup reports an error, so the data-sealed event is
			// raised only after a setup that succeeded.
			Setup();
			dataSealed(this, new DataEventArgs(this, null));
			return true;
		}
		
		public override void Evaluate(IScriptContext context) {
			sequence.Evaluate(context);
		}
		
		public override object Clone() {
			return new MatrixTestSetup(this);
		}
		
		protected void Setup() {
			
			// The session is disposed when the block exits, including when an exception leaves it.
			using (context.OpenNewSession(DefaultOpenSessionTimeout)) {
				var setup = sequence.Setup();
				try {
					setup.Dispatch();
				} finally {
					// This runs in the finally block, so the display command is sent whether or
					// not Dispatch threw. Only afterwards does the code wait for completion and
					// raise any recorded setup error.
					new Instrumentation.Models.AgB220xA.Primitives.DisplayOnSetup(context).Dispatch();
					setup.WaitForCompletion();
					setup.ThrowOnError();
				}
			}
		}

		public override void Import(Transport.PrimitiveTestSetup package) {
			Throw.ForNull(package);
			try {

				var pack = package.CreateTestParameterPack();
				var data = new MatrixInstructionSequenceData();
				data.Unpack(pack);
				// The sequence is replaced only after the pack has unpacked without error, so a
				// failed import leaves the current sequence in place.
				this.sequence = new MatrixInstructionSequence(this.context, data);
			
			} catch (NlsException x) {
				throw new Transport.ServiceInterface.PackageImportFailureException(package.Name, x);
			} catch (SystemException x) {
				throw new Transport.ServiceInterface.PackageImportFailureException(package.Name, x);
			}
		}
		
		public override void Export(out Transport.PrimitiveTestSetup package) {

			package = new Transport.PrimitiveTestSetup("Switching Matrix Control");
			var pack = package.CreateTestParameterPack();
			this.GetSequenceData().Pack(pack);
		}

		private MatrixInstructionSequenceData GetSequenceData() {
			return this.sequence.CreateDataForSave();
		}
	}
}
