/*
 * Binds a measurement function to an analysis suite, streams its samples through operation macros
 * into a test data stream, and then evaluates operation and analysis macros into an internal
 * script context that auto analysis runs against. BindOutput picks the suite, selects the data the
 * function must produce, builds the stream and its streamers, and installs WriteBuffering as the
 * function's sinks. During Run the sinks buffer rows until a partition is full and write them. An
 * end-of-data call seals the stream after rebuilding the context and running auto analysis.
 * ApplyDataProcess and ApplyAutoAnalysis repeat that processing later, but only against a sealed
 * stream. Subclasses supply the function, channel assignment, stream creation and channel data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Agilent.B1500;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl=false)]
	[Guid("C5694829-D78F-45ea-B692-6262F7EF9877")]
	[XmlRoot("PrimitiveTestSetup", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public abstract class PrimitiveTestSetup : TestSetup, IPrimitiveTestSetup
	{
		/// <summary>
		/// Common signature of the three static auto-analysis steps, so that ProcessAutoAnalysis
		/// can wrap each of them in the same guard and exception mapping.
		/// </summary>
		private delegate void AutoAnalysisProcess(AnalysisSuite suite, AutoAnalysisSetup setup, IScriptContext context);

		/// <summary>
		/// function implementations for the above delegate
		/// </summary>
		private static readonly AutoAnalysisProcess autoAnalysisPluginProcess;
		private static readonly AutoAnalysisProcess autoAnalysisOperationProcess;
		private static readonly AutoAnalysisProcess autoAnalysisSignalProcess;

		/// <summary>
		/// Wrapped profile; GetPrimitiveTestSetupProfile substitutes a null profile object when
		/// reading through this binding throws NullReferenceException.
		/// </summary>
		private PrimitiveTestSetupProfile.Binding profile;
		/// <summary>
		/// Suite chosen by BindOutput, or set by Restore or the AnalysisSuite property; while null,
		/// the auto-analysis and data-process steps do nothing.
		/// </summary>
		private AnalysisSuite analysis;
		/// <summary>
		/// Stream created by BindOutput when the function has selected data, and replaced by
		/// RebindOutput; it is null when nothing was selected.
		/// </summary>
		private TestDataStream stream;
		private ScriptingStreamerSet streamers;
		/// <summary>
		/// Number of rows shifted into the streamers but not yet written to the stream; it is set
		/// back to 0 whenever the streamers are rebuilt or drained.
		/// </summary>
		private int buffered;
		/// <summary>
		/// Named results handed to the suite; every BuildInternalContext that finds data clears and
		/// refills them, and AddNamedVector and AddNamedScalar skip them while they are null.
		/// </summary>
		private NamedVectorSet vectors;
		private NamedScalarSet scalars;

		/// <summary>
		/// Both handlers start with the empty Fallback, so they can be invoked without a null check
		/// even when nobody has subscribed.
		/// </summary>
		private DataEventHandler dataReady;
        protected DataEventHandler dataSealed;

		protected DataProcessDefinition dataProcessDefinition;
		protected AutoAnalysisSetup.Binding autoAnalysis;
		protected OutputDefinition output;
		/// <summary>
		/// Replaced wholesale by BuildInternalContext, which ends with a nested scope that holds
		/// the readout functions and the analysis macros.
		/// </summary>
		protected IScriptContext internalContext;
		/// <summary>
		/// Until SetExternalScriptContextQuery supplies another query, this one returns a fresh
		/// empty ScriptContext on every call.
		/// </summary>
		protected ScriptContextQuery externalContextQuery;

		/// <summary>
		/// This set is to keep track of which external (measured, etc) datum descriptors
		///	were referred in the current operation and analysis macro functions.
		/// </summary>
        private DatumDescriptorSet userFucntionReferedDatum;
        /// <summary>
        /// Both sets stay null until the first refresh; the Get...RefDataNames methods fall back to
        /// the base result while they are null.
        /// </summary>
        private DatumDescriptorSet analysisFunctionReferedDatum;

		/// <summary>
		/// Subclass mapping to and from the transport package; the envelope overloads further down
		/// wrap these and handle naming and errors.
		/// </summary>
		public abstract void Import(Agilent.B1500.Transport.PrimitiveTestSetup package);
		public abstract void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package);

		protected abstract IMeasurementFunction BoundFunction { get; }

		/// <summary>
		/// Called first by DefineChannels, so the data collected right after it reflects the
		/// assigned channels.
		/// </summary>
		protected abstract void AssignChannels();
		
		protected abstract TestDataStream CreateTestDataStream();
		/// <summary>
		/// Called by BuildInternalContext with the names collected from the data process
		/// definition, before any macro is added to the context.
		/// </summary>
		protected abstract void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask);

		/// <summary>
		/// Creates the three delegates once; every instance shares them.
		/// </summary>
		static PrimitiveTestSetup() 
		{
			autoAnalysisPluginProcess = new AutoAnalysisProcess(RunAutoAnalysisPlugin);
			autoAnalysisOperationProcess = new AutoAnalysisProcess(OperateAutoAnalysis);
			autoAnalysisSignalProcess = new AutoAnalysisProcess(SignalAutoAnalysis);
		}

		/// <summary>
		/// Starts unbound: the suite, stream, streamers and result sets appear only after
		/// BindOutput or Restore.
		/// </summary>
		protected PrimitiveTestSetup(PrimitiveTestSetupProfile profile)
		{
			this.profile = new PrimitiveTestSetupProfile.Binding(profile);
			this.analysis = null;
			this.stream = null;
			this.streamers = null;
			this.buffered = 0;
			this.vectors = null;
			this.scalars = null;
			
			this.dataReady = new DataEventHandler(Fallback);
			this.dataSealed = new DataEventHandler(Fallback);

			this.dataProcessDefinition = new DataProcessDefinition();
			this.output = new OutputDefinition();
			this.internalContext = new ScriptContext();
			this.externalContextQuery = new ScriptContextQuery(CreateScriptContext);
			this.autoAnalysis = new AutoAnalysisSetup.Binding(new AutoAnalysisSetup());
		}

		/// <summary>
		/// Clones the profile, the data process definition, the output and the auto-analysis setup.
		/// Runtime state, meaning the suite, stream, buffers, event subscribers and external query,
		/// is not carried over, so the copy starts unbound.
		/// </summary>
		protected PrimitiveTestSetup(PrimitiveTestSetup x) : base(x)
		{
			this.profile = new PrimitiveTestSetupProfile.Binding((PrimitiveTestSetupProfile)x.profile.Bound.Clone());
			this.analysis = null;
			this.stream = null;
			this.streamers = null;
			this.buffered = 0;
			this.vectors = null;
			this.scalars = null;

			this.dataReady = new DataEventHandler(Fallback);
			this.dataSealed = new DataEventHandler(Fallback);

			this.dataProcessDefinition = (DataProcessDefinition)x.dataProcessDefinition.Clone();
			this.output = (OutputDefinition)x.output.Clone();
			this.internalContext = new ScriptContext();
			this.externalContextQuery = new ScriptContextQuery(CreateScriptContext);
			this.autoAnalysis = new AutoAnalysisSetup.Binding((AutoAnalysisSetup)x.autoAnalysis.Bound.Clone());
		}

		public override event DataEventHandler DataReady
		{
			add
			{
				dataReady += value;
			}
			remove
			{
				dataReady -= value;
			}
		}

		public override event DataEventHandler DataSealed
		{
			add
			{
				dataSealed += value;
			}
			remove
			{
				dataSealed -= value;
			}
		}

		[XmlIgnore]
		IPrimitiveTestSetupProfile IPrimitiveTestSetup.Profile
		{
			get
			{
				return GetPrimitiveTestSetupProfile();
			}
		}

		public PrimitiveTestSetupProfile Profile
		{
			get
			{
				return GetPrimitiveTestSetupProfile();
			}
		}

		public PrimitiveTestSetupProfile.Binding ProfileBinding
		{
			get
			{
		
				return profile;
			}
			set
			{
				Throw.ForNotBindable(value);
				profile = value; 
			}
		}
		
		[XmlIgnore]
		IDataProcessDefinition IPrimitiveTestSetup.DataProcessDefinition
		{
			get
			{
				// Before returning the definition, this installs identifier queries bound to this
				// instance: operation macros are offered the external functions, and analysis
				// macros the functions including readout functions; both get the variable list
				// that starts with measured data. The public property returns it without
				// installing them.
				return ((DataProcessDefinition)(((DataProcessDefinition)dataProcessDefinition.SetQueriesForOperation(new MacroDefinition.IdentifierQuery(QueryExternalFunctions), new MacroDefinition.IdentifierQuery(QueryVariablesForMacros))).SetQueriesForAnalysis(new MacroDefinition.IdentifierQuery(QueryFunctionsForAnalysisMacros), new MacroDefinition.IdentifierQuery(QueryVariablesForMacros))));
			}
		}

		[XmlIgnore]
		public DataProcessDefinition DataProcessDefinition
		{
			get
			{
				return dataProcessDefinition;
			}
		}

		[XmlIgnore]
		public bool DataProcessApplicable
		{
			get
			{
				return TestDataProcessApplicability();
			}
		}

		[XmlIgnore]
		IOutputDefinition IPrimitiveTestSetup.Output
		{
			get
			{
				return Output;
			}
		}

		[XmlIgnore]
		public OutputDefinition Output
		{
			get
			{
				// Each read refreshes the output's data with the measured names plus the names
				// defined by operation and analysis macros.
				return output.SetData(CollectDataSource());
			}
		}

		[XmlIgnore]
		IAutoAnalysisSetup IPrimitiveTestSetup.AutoAnalysis
		{
			get
			{
				return AutoAnalysis;
			}
		}

		[XmlIgnore]
		public AutoAnalysisSetup AutoAnalysis
		{
			get
			{
				return autoAnalysis.Bound;
			}
		}

		public virtual AutoAnalysisSetup.Binding AutoAnalysisBinding
		{
			get
			{
				return autoAnalysis;
			}
			set
			{
				Throw.ForNotBindable(value);
				autoAnalysis = value;
			}
		}

		[XmlIgnore]
		public bool AutoAnalysisApplicable
		{
			get
			{
				return TestAutoAnalysisApplicability();
			}
		}

		/// <summary>
		/// Channels are assigned before data is collected, and a clone is handed to the definition
		/// so the original set is still available for the duplicate check below.
		/// </summary>
		public virtual void DefineChannels()
		{
			try
			{
				AssignChannels();
				DatumDescriptorSet data = BoundFunction.CollectData();
				try
				{
					dataProcessDefinition.CollectData(data.Clone());
				}
				catch (DuplicateMacroNameException x)
				{
					// A clash with a name the function does not measure is rethrown as is; a clash
					// with measured data, such as a macro named like a measured "Id", becomes
					// DuplicateChannelDataNameException("Id").
					if (data.IndexOf(new DatumDescriptor(x.Name)) < 0) throw x;
					throw new DuplicateChannelDataNameException(x.Name, x);
				}
			}
			catch (DuplicateDataNameException x)
			{
				// Duplicate names from channel assignment or data collection are reported as
				// channel data conflicts as well.
				throw new DuplicateChannelDataNameException(x.DataName, x);
			}
		}

		public virtual void DefineDataProcess()
		{
			dataProcessDefinition.Inspect();
			dataProcessDefinition.CollectData(BoundFunction.CollectData());
		}

		/// <summary>
		/// Runs only when at least one macro exists and a sealed stream with result sets is bound.
		/// RebindOutput rebuilds the stream for the newly referenced data, and the context is
		/// rebuilt a second time whenever the plugin step actually ran.
		/// </summary>
		public void ApplyDataProcess()
		{
			if (!TestDataProcessApplicability())
			{
				return;
			}
			RebindOutput();
			BuildInternalContext();
			if (PerformAutoAnalysis())
			{
				BuildInternalContext();
			}
		}

		public void ApplyAutoAnalysis()
		{
			ApplyAutoAnalysis(false);
		}

		/// <summary>
		/// force only skips the local Nop and sealed-stream test; ProcessAutoAnalysis still returns
		/// without work when no suite is bound or the setup is Nop.
		/// </summary>
		public void ApplyAutoAnalysis(bool force)
		{
			if (!force)
			{
				if (!TestAutoAnalysisApplicability())
				{
					return;
				}
			}
			
			if (PerformAutoAnalysis())
			{
				BuildInternalContext();
			}
		}

		public override void SetExternalScriptContextQuery(ScriptContextQuery query)
		{
			Throw.ForNull(query);
			// The query is stored and also forwarded to the output definition, so both resolve the
			// same external scope.
			output.SetExternalContextQuery(externalContextQuery = query);
		}

		public string[] QueryExternalFunctions()
		{
			return CreateFunctionList(externalContextQuery());
		}

		public string[] QueryExternalVariables()
		{
			return CreateVariableList(externalContextQuery());
		}

		public virtual void Preset()
		{
		}

		public override void BindOutput(AnalysisSuiteSelector analysisSelector)
		{
			// An operable output selects the suite by profile name; otherwise the suite already
			// selected is reused. When neither yields a suite, the sinks are detached at the else
			// branch.
			if ((analysis = output.Operable ? analysisSelector.Select(Profile.Name) : analysisSelector.Selected) != null)
			{
                // Output data must be current before the graph, list and scalar bindings read from
                // it.
                output.SetData(CollectDataSource());

				String name = GetPrimitiveTestSetupProfile().Name;
				
				analysis.Setup.Title = name;
				analysis.Setup.Vector.Graph.Name = name;
				analysis.Setup.Vector.Graph.Operation.Reset();
				analysis.Setup.Vector.Graph.SetNotes(Summarize());
				SetupInfo info = new SetupInfo();
				GetSetupInfo(ref info);
				analysis.Setup.Vector.Graph.SetupInfo = info;
                

                BindGraphOutput(analysis.Setup.Vector.Graph);
				BindListOutput(analysis.Setup.Vector.List);
				BindScalarOutput(analysis.Setup.Scalar);
				// Names referenced by macros and outputs decide what the function produces; with
				// no selection, all runtime state is cleared and both sinks are detached.
				BoundFunction.SelectData(CollectDataReference());
                if (BoundFunction.GetData().Count == 0)
				{
					stream = null;
					streamers = null;
					buffered = 0;
					vectors = null;
					scalars = null;

					BoundFunction.SetDataSinker(null);
					BoundFunction.SetBulkyDataSinker(null);
				}
				else
				{
					// The stream must exist before BuildStreamers, which reads its descriptors and
					// partition size. Both sinks route into WriteBuffering, and DataReady fires
					// only once the suite holds the stream and the fresh result sets.
					BuildStreamers(stream = CreateTestDataStream());
					analysis.SetDataStream(stream);
					analysis.SetVectorDataSet(vectors = new NamedVectorSet());
					analysis.SetScalarDataSet(scalars = new NamedScalarSet());
					BoundFunction.SetDataSinker(new DataSinkingMethod(WriteBuffering));
					BoundFunction.SetBulkyDataSinker(new BulkyDataSinkingMethod(WriteBuffering));
					dataReady(this, new DataEventArgs(this, analysis));
				}
			}
			else
			{
				BoundFunction.SetDataSinker(null);
				BoundFunction.SetBulkyDataSinker(null);
			}
		}

		public override Boolean IsBound(IAnalysisSuite suite)
		{
			return (analysis != null && Object.ReferenceEquals(analysis, suite));
		}

		/// <summary>
		/// The Var2 step is checked before Invoke, so an invalid step count throws before
		/// measuring. DataSealed fires in finally even when the function is missing or throws, and
		/// analysis may be null at that point.
		/// </summary>
		public override bool Run()
		{
			try
			{
				if (BoundFunction != null)
				{
					BindAutoAnalysis();
                    validateVar2StepForAnalysis();
					return BoundFunction.Invoke();
				}
				else return true;
			}
			finally
			{
				dataSealed(this, new DataEventArgs(this, analysis));
			}
		}

		public override void Abort()
		{
			BoundFunction.Abort();
		}

		public override void Flush(IScriptContext external)
		{
			// Copies values from the internal context into the external one as the output
			// definition describes.
			output.External.Assign(external, internalContext);
		}

		/// <summary>
		/// This for restoring the databindings of the setup.
		/// </summary>
		public override void Restore(AnalysisSuite suite, TestDataStream stream)
		{
			// Reattaches an existing suite and stream without measuring. The result sets are
			// recreated and the context is rebuilt from the stream's chunk; the streamers are not
			// rebuilt.
			Throw.ForNull(suite);
			analysis = suite;
			analysis.SetVectorDataSet(vectors = new NamedVectorSet());
			analysis.SetScalarDataSet(scalars = new NamedScalarSet());
			this.stream = stream;
			BuildInternalContext();
		}

		public override void Import(Agilent.B1500.Transport.TestSetup envelope)
		{
			Throw.ForNull(envelope);
			// The envelope title becomes the profile name before the subclass import runs.
			// NlsException and SystemException, which includes the ArgumentException below, are
			// both wrapped with the title.
			try
			{
				Agilent.B1500.Transport.PrimitiveTestSetup package = null;
				envelope.GetSetup(ref package);
				if (package == null)
				{
					throw new System.ArgumentException("Package is not for Primitive Test Setup.");
				}
				GetPrimitiveTestSetupProfile().Name = envelope.Title;
				Import(package);
			}
			catch (NlsException x)
			{
				throw new PackageImportFailureException(envelope.Title, x);
			}
			catch (SystemException x)
			{
				throw new PackageImportFailureException(envelope.Title, x);
			}
		}

		public override void Export(out Agilent.B1500.Transport.TestSetup envelope)
		{
			Agilent.B1500.Transport.PrimitiveTestSetup package;
			Export(out package);
			envelope = new Agilent.B1500.Transport.TestSetup(GetPrimitiveTestSetupProfile().Name, package);
		}

		public virtual ResourceLabelTable CreateResourceLabels()
		{
			return new ResourceLabelTable();
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			Preset();
		}

		protected override TestSetupProfile GetTestSetupProfile()
		{
			return GetPrimitiveTestSetupProfile();
		}

		/// <summary>
		/// When the binding field is null, reading Bound throws NullReferenceException. Each such
		/// call then returns a new NullPrimitiveTestSetupProfile, so values written to one are not
		/// seen by the next call.
		/// </summary>
		protected PrimitiveTestSetupProfile GetPrimitiveTestSetupProfile()
		{
			try
			{
				return profile.Bound;
			 }
			catch (NullReferenceException)
			{
				return new NullPrimitiveTestSetupProfile();
			}
		}

		/// <summary>
		/// Every call makes a new inner scope of the external context, so entries added to one
		/// context do not appear in another.
		/// </summary>
		protected virtual IScriptContext CreateInternalContext()
		{
			return externalContextQuery().CreateInnerScopeContext();
		}

		protected virtual void PostCollectDataReference(DatumDescriptorSet data)
		{
		}

		protected virtual IList<string> Summarize()
		{
			return new List<string>();
		}

		protected void AddNamedVector(IDatumDescriptor datum, VectorDataType vector)
		{
			if (vectors != null) vectors.Add(datum, vector);
		}

		protected void AddNamedScalar(IDatumDescriptor datum, MacroProxy scalar)
		{
			if (scalars != null) scalars.Add(datum, new Function(datum.Name, scalar));
		}

		/// <summary>
		/// Empty when no suite is bound, so analysis macros see readout functions only after
		/// BindOutput or Restore.
		/// </summary>
		private IdentifiableScriptObjectPool CreateReadoutFunctionPool()
		{
			IdentifiableScriptObjectPool ret = new IdentifiableScriptObjectPool();
			foreach (Function f in analysis == null ? new Function[] {} : ReadoutFunctionProvider.CreateAllFunctionSet(analysis))
			{
				ret.Add(f);
			}
			return ret;
		}

		private string[] QueryFunctionsForAnalysisMacros()
		{
			return CreateFunctionListForAnalysisMacros(externalContextQuery());
		}

		private string[] QueryVariablesForMacros()
		{
			return CreateVariableListForMacros(externalContextQuery());
		}

		/// <summary>
		/// Names are sorted with the default ArrayList comparer; duplicates are kept.
		/// </summary>
		private string[] CreateFunctionList(IScriptContext context)
		{
			DatumDescriptorSet funcs = new DatumDescriptorSet();
			context.CollectFunctions(funcs);
			ArrayList list = new ArrayList();
			for (int i = 0; i < funcs.Count; i++)
			{
				list.Add(funcs[i].Name);
			}
			list.Sort();
			return (string[])list.ToArray(typeof(string));
		}

		private string[] CreateVariableList(IScriptContext context)
		{
			DatumDescriptorSet consts = new DatumDescriptorSet();
			context.CollectConstants(consts);
			context.CollectVariables(consts);
			ArrayList list = new ArrayList();
			for (int i = 0; i < consts.Count; i++)
			{
				list.Add(consts[i].Name);
			}
			list.Sort();
			return (string[])list.ToArray(typeof(string));
		}

		private string[] CreateFunctionListForAnalysisMacros(IScriptContext context)
		{
			DatumDescriptorSet funcs = new DatumDescriptorSet();
			context.CreateInnerScopeContext(CreateReadoutFunctionPool()).CollectFunctions(funcs);
			ArrayList list = new ArrayList();
			for (int i = 0; i < funcs.Count; i++)
			{
				list.Add(funcs[i].Name);
			}
			list.Sort();
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Starts from the measured data names, so macros can be offered them alongside constants
		/// and variables.
		/// </summary>
		private string[] CreateVariableListForMacros(IScriptContext context)
		{
			DatumDescriptorSet consts = BoundFunction.CollectData();
			context.CollectConstants(consts);
			context.CollectVariables(consts);
			ArrayList list = new ArrayList();
			for (int i = 0; i < consts.Count; i++)
			{
				list.Add(consts[i].Name);
			}
			list.Sort();
			return (string[])list.ToArray(typeof(string));
		}

		private DatumDescriptorSet CollectDataSource()
		{
			DatumDescriptorSet ret = BoundFunction.CollectData();
			dataProcessDefinition.OperationMacros.CollectData(ret);
			dataProcessDefinition.AnalysisMacros.CollectData(ret);
			return ret;
		}

		private void BindGraphOutput(GraphAnalysisSetup setup)
		{
			if (!(setup.Enabled = output.Graph.Enabled)) return; // do not assign unnecessary values because only one output will be displayed.
			setup.XAxis.Assign(output.Graph.XAxis.GetAdjustedAxisSetup());
			// The axes are cleared first so the suite ends up with exactly as many Y axes as the
			// output defines.
			setup.YAxes.Clear();
			for (int i = 0; i < output.Graph.YAxes.Count; i++)
			{
				setup.YAxes.Add(output.Graph.YAxes[i].GetAdjustedAxisSetup());
			}
		}

		private void BindListOutput(ListAnalysisSetup setup)
		{
			setup.Clear();
			for (int i = 0; i < output.List.Count; i++)
			{
				setup.Add((IDatumDescriptor)output.List[i].Datum.Clone());
			}
		}

		private void BindScalarOutput(ScalarAnalysisSetup setup)
		{
			setup.Clear();
			for (int i = 0; i < output.Scalar.Count; i++)
			{
				setup.Add((IDatumDescriptor)output.Scalar[i].Datum.Clone());
			}
		}

		/// <summary>
		/// Measured names are added as one-element placeholder vectors so macro expressions can
		/// resolve them. Operation macros are scanned in the outer scope and analysis macros in a
		/// nested scope with readout functions. The result holds the referenced data and the
		/// macro-defined names, then output references and subclass additions.
		/// </summary>
		private DatumDescriptorSet CollectDataReference()
		{
			DatumDescriptorSet dataFromOperation = new DatumDescriptorSet();
			DatumDescriptorSet refData = BoundFunction.CollectData();
			IScriptContext context = CreateInternalContext();

			AddConstantVectors(context, refData);
			dataProcessDefinition.OperationMacros.CollectDataReference(context, refData, dataFromOperation);
			dataProcessDefinition.OperationMacros.CollectData(dataFromOperation);
			dataProcessDefinition.AnalysisMacros.CollectDataReference(context.CreateInnerScopeContext(CreateReadoutFunctionPool()), refData, dataFromOperation);
			dataProcessDefinition.AnalysisMacros.CollectData(dataFromOperation);

			output.CollectDataReference(dataFromOperation);
			PostCollectDataReference(dataFromOperation);
			return dataFromOperation;
		}

		/// <summary>
		/// Any failure while collecting falls back to the base implementation.
		/// </summary>
		public override string[] GetUserFuncDataNames()  // the "base" data of user function
		{
			try
			{
                DatumDescriptorSet data = new DatumDescriptorSet();
                ArrayList dataNameList = new ArrayList();

                dataProcessDefinition.OperationMacros.CollectData(data);
                for (int cnt = data.Count, i = 0; i < cnt; i++)
                {
                    dataNameList.Add(data[i].Name);
                }

                return (string[])dataNameList.ToArray(typeof(string));
			}
			catch
			{
				return base.GetUserFuncDataNames();
			}
		}

		public override string[] GetAnalysisFuncDataNames() // the "base" data of Analilys function
		{
			try
			{
                DatumDescriptorSet data = new DatumDescriptorSet();
                ArrayList dataNameList = new ArrayList();

                dataProcessDefinition.AnalysisMacros.CollectData(data);
                for (int cnt = data.Count, i = 0; i < cnt; i++)
                {
                    dataNameList.Add(data[i].Name);
                }

                return (string[])dataNameList.ToArray(typeof(string));
			}
			catch
			{
				return base.GetAnalysisFuncDataNames();
			}
		}

        public override string[] GetUserFuncRefDataNames(Boolean bRefresh)  // the referred data of user function
		{
			try
			{
                // Without a refresh, the sets from the last refresh are reported; before any
                // refresh they are null, the loop throws, and the catch returns the base result.
                if (bRefresh)
                    InitializeAndCreateDatumDescriptors();

                ArrayList dataNameList = new ArrayList();
                for (int cnt = userFucntionReferedDatum.Count, i = 0; i < cnt; i++)
                {
                    dataNameList.Add(userFucntionReferedDatum[i].Name);
                }

                return (string[])dataNameList.ToArray(typeof(string));
			}
			catch
			{
				return base.GetUserFuncRefDataNames(false);
			}
		}

		public override string[] GetAnalysisFuncRefDataNames(Boolean bRefresh) // the referred data of Analysis function
		{
			try
			{
                if (bRefresh)
                    InitializeAndCreateDatumDescriptors();

                ArrayList dataNameList = new ArrayList();
                for (int cnt = analysisFunctionReferedDatum.Count, i = 0; i < cnt; i++)
                {
                    dataNameList.Add(analysisFunctionReferedDatum[i].Name);
                }

                return (string[])dataNameList.ToArray(typeof(string));
			}
			catch
			{
				return base.GetAnalysisFuncRefDataNames(false);
			}
		}

		private void AddReference(DatumDescriptorSet source, DatumDescriptorSet target)
		{
			for (int cnt = source.Count, i = 0; i < cnt; i++)
				target.Add(source[i]);
		}

		/// <summary>
		/// Existing sets are cleared rather than replaced, so references already held to them see
		/// the new contents.
		/// </summary>
		private void ResetDatumDescriptors()
		{
			// reset the vectors without initializing
			if (userFucntionReferedDatum != null)
				userFucntionReferedDatum.Clear();
			else
				userFucntionReferedDatum = new DatumDescriptorSet();

			if (analysisFunctionReferedDatum != null)
				analysisFunctionReferedDatum.Clear();
			else
				analysisFunctionReferedDatum = new DatumDescriptorSet();

		}

		/// <summary>
		/// Same scan as CollectDataReference, but operation and analysis references go into
		/// separate sets instead of one.
		/// </summary>
		private void InitializeAndCreateDatumDescriptors()
		{
			ResetDatumDescriptors();
			DatumDescriptorSet refDatum = BoundFunction.CollectData();
			IScriptContext context = CreateInternalContext();

			AddConstantVectors(context, refDatum);
			dataProcessDefinition.OperationMacros.CollectDataReference(context, refDatum, userFucntionReferedDatum);
			dataProcessDefinition.AnalysisMacros.CollectDataReference(context.CreateInnerScopeContext(CreateReadoutFunctionPool()), refDatum, analysisFunctionReferedDatum);
		}


		/// <summary>
		/// For each stream datum, procedureContext gets a one-element placeholder vector. A datum
		/// with no operation macro gets the same placeholder in elementContext; otherwise its macro
		/// is added and the rank of its name is read. Macros whose rank is at most PartitionSize
		/// get a parsed procedure expression, and the largest such rank is kept. For example, with
		/// PartitionSize 4 and macro ranks 1, 3 and 5, the rank becomes 3, and the rank-5 datum is
		/// treated as immediate.
		/// </summary>
		private void BuildStreamers(TestDataStream stream)
		{
			IDatumDescriptorSet descriptors = stream.Descriptors;
			IScriptContext elementContext = CreateInternalContext();
			IScriptContext procedureContext = CreateInternalContext();
			MacroDefinitionSet definitions = DataProcessDefinition.OperationMacros;
			Hashtable expressions = new Hashtable();
			int rank = 0;

			for (Int32 i = 0; i < descriptors.Count; i++)
			{
				IDatumDescriptor descriptor = descriptors[i];
				procedureContext.Add(new Constant(descriptor.Name, new VectorDataType(new QualifiedDoubleVectorCollection(1))));
				MacroDefinition definition = definitions.Find(descriptor);
				if (definition == null)
				{
					elementContext.Add(new Constant(descriptor.Name, new VectorDataType(new QualifiedDoubleVectorCollection(1))));
				}
				else
				{
					elementContext.Add(definition.ToFunctionMacro());
					Expression result = elementContext.Parse(descriptor.Name);
					try
					{
						Int32 elementRank = result.Rank;
						if (elementRank <= stream.PartitionSize)
						{
							expressions.Add(descriptor, procedureContext.Parse(definition.Procedure));
							if (rank < elementRank) 
							{
								rank = elementRank;
							}
						}
					}
					catch (UnknownRankException) 
					{
					}
				}
			}

			// One streamer per datum in stream order, all using the shared maximum rank, each
			// given the vector bound to that name in procedureContext.
			ScriptingStreamer[] streamers = new ScriptingStreamer[descriptors.Count];
			for (Int32 i = 0; i < descriptors.Count; i++)
			{
				IDatumDescriptor descriptor = descriptors[i];
				VectorDataType vector = (VectorDataType)procedureContext.LookUpVectorConstant(descriptor.Name).TypedValue;
				Expression expression = (Expression)expressions[descriptor];
				if (expression == null)
				{
					streamers[i] = new ImmediateStreamer(rank, vector);
				}
				else
				{
					streamers[i] = new ExpressionStreamer(rank, vector, expression);
				}
			}
			
			this.streamers = new ScriptingStreamerSet(streamers);
			this.buffered = 0;
		}

		/// <summary>
		/// A null row means end of data: all buffered rows are written, the streamers are reset,
		/// and the stream is sealed. Before the streamers are ready, rows are only shifted in and
		/// counted; for example, with PartitionSize 3, the third row brings Count to 3 and the
		/// three buffered rows are written. Once ready, each row yields one write. A negative Write
		/// result sets the running total to -1.
		/// </summary>
		private int WriteBuffering(IQualifiedDouble[] buffer)
		{
			int ret = 0;
			if (buffer == null)
			{
				while (buffered > 0)
				{
					int result = stream.Write(streamers.Shift());
					ret = (result < 0) ? -1 : ret + result;
					--buffered;
				}
				streamers.Reset();
				SealStream();
			}
			else if (!streamers.Ready)
			{
				streamers.Shift(buffer);
				++buffered;
				if (streamers.Count == stream.PartitionSize)
				{
					while (buffered > 0)
					{
						int result = stream.Write(streamers.Shift());
						ret = (result < 0) ? -1 : ret + result;
						--buffered;
					}
					streamers.Reset();
				}
			}
			else
			{
				int result = stream.Write(streamers.Shift(buffer));
				ret = (result < 0) ? -1 : ret + result;
				if (streamers.Count == stream.PartitionSize)
				{
					while (buffered > 0)
					{
						int r = stream.Write(streamers.Shift());
						ret = (r < 0) ? -1 : ret + r;
						--buffered;
					}
					streamers.Reset();
				}
			}
			return ret;
		}

		/// <summary>
		/// The stream lock is held across the whole batch. An empty or null batch counts as end of
		/// data, the loop stops at the first failing row, and flushing appends the end-of-data
		/// call. For example, row results 2, 2, -1 return -1.
		/// </summary>
		private int WriteBuffering(IQualifiedDouble[][] buffer, bool flushing)
		{
			int ret;
			using (DataStream.Lock locking = stream.CreateLock())
			{
				ret = 0;
				if (buffer == null || buffer.Length == 0)
				{
					ret = WriteBuffering((IQualifiedDouble[])null);
				}
				else
				{
					for (int cnt = buffer.Length, i = 0; i < cnt; i++)
					{
						int result = WriteBuffering(buffer[i]);
						if (result < 0)
						{
							ret = -1;
							break;
						}
						ret += result;
					}
					if (flushing)
					{
						int r = WriteBuffering((IQualifiedDouble[])null);
						ret = (r < 0 || ret < 0) ? -1 : ret + r;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Writes a batch straight to the stream without the streamers; an empty batch or a null
		/// first row only seals it.
		/// </summary>
		private int WriteFlushing(IQualifiedDouble[][] buffer, bool flushing)
		{
			int ret;
			using (DataStream.Lock locking = stream.CreateLock())
			{
				ret = 0;
				if (buffer == null || buffer.Length == 0 || buffer[0] == null)
				{
					SealStream();
				}
				else
				{
					int result = stream.Write(buffer);
					ret = (result < 0) ? -1 : ret + result;
					if (flushing)
					{
						SealStream();
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The context is built from the completed data before the operation step, and rebuilt if
		/// that step ran. The stream is sealed in finally even when auto analysis throws, so the
		/// later Apply methods can still see it as sealed.
		/// </summary>
		private void SealStream()
		{
			BuildInternalContext();

			try 
			{
				if (OperateAutoAnalysis()) 
				{
					BuildInternalContext();
				}
				SignalAutoAnalysis();
			} 
			finally 
			{
				stream.Seal();
			}
		}

		/// <summary>
		/// The context is replaced before the early returns, so macro evaluation always starts
		/// fresh. The result sets are cleared only when the chunk holds data. Channel data comes
		/// first, so operation macros can use it, and analysis macros are added last.
		/// </summary>
		private void BuildInternalContext()
		{
			internalContext = CreateInternalContext();

			if (stream == null) return;

			TestDataChunk chunk = stream.GetChunk();
			if (chunk.PartitionSize < 1) return;

			DatumDescriptorSet source = new DatumDescriptorSet();
			dataProcessDefinition.CollectData(source);

			if (vectors != null) vectors.Clear();
			if (scalars != null) scalars.Clear();
			AddChannelDataToInternalContext(chunk, source);
			AddOperationMacrosToInternalContext(chunk);
			AddAnalysisMacrosToInternalContext(chunk);
		}

		private void AddOperationMacrosToInternalContext(TestDataChunk chunk)
		{
			MacroDefinitionSet macros = dataProcessDefinition.OperationMacros;
			for (int i = 0; i < macros.Count; i++)
			{
				FunctionMacro function = macros[i].ToFunctionMacro();
				internalContext.Add(function);

				// Find the index to the macroName inside the measured data
				int index = chunk.Data.IndexOf(macros[i].Datum);

				try
				{
					// Vector results are written back into the chunk column when the macro defines
					// a stream datum, and are always exported as a named vector.
					IQualifiedDoubleVectorCollection vec = internalContext.EvaluateAsNumericVector(function.Label);
					if (index >= 0) DataStreaming.OverwriteSamples(chunk, index, vec);
					AddNamedVector(macros[i].Datum, new VectorDataType(vec as QualifiedDoubleVectorCollection));
				} 
				catch (NonNumericVectorScriptException) 
				{
					// A non-vector result is evaluated as a single number and written as one
					// sample.
					IQualifiedDouble num = internalContext.EvaluateAsNumeric(function.Label);
					if (index >= 0) DataStreaming.OverwriteSamples(chunk, index, num);
					//
					// internally it will be cast to a vector of 1-length
					//
					QualifiedDoubleVectorCollection toVec = new QualifiedDoubleVectorCollection(new QualifiedDouble[1][] {new QualifiedDouble[1] {new QualifiedDouble(num)}});
					AddNamedVector(macros[i].Datum, new VectorDataType(toVec));
				}
			}
		}

		private void AddAnalysisMacrosToInternalContext(TestDataChunk chunk)
		{
			// From here on internalContext is this nested scope, which holds the readout functions
			// of the bound suite.
			internalContext = internalContext.CreateInnerScopeContext(CreateReadoutFunctionPool());
			MacroDefinitionSet macros = dataProcessDefinition.AnalysisMacros;
			for (int i = 0; i < macros.Count; i++)
			{
				FunctionMacro function = macros[i].ToFunctionMacro();
				// The proxy keeps this context and function, and each analysis macro is exported
				// as a scalar even when it is not a stream datum.
				MacroProxy proxy = new MacroProxy(internalContext, function);

				internalContext.Add(function);

				int index = chunk.Data.IndexOf(macros[i].Datum);
				if (index >= 0)
				{
					try
					{
						IQualifiedDoubleVectorCollection vec = internalContext.EvaluateAsNumericVector(function.Label);
						DataStreaming.OverwriteSamples(chunk, index, vec);
					} 
					catch (NonNumericVectorScriptException) 
					{
						IQualifiedDouble num = internalContext.EvaluateAsNumeric(function.Label);
						DataStreaming.OverwriteSamples(chunk, index, num);
					}
				}
				//
				// We don't assume analysis functions as vectors
				//
				AddNamedScalar(macros[i].Datum, proxy);
			}
		}

		private AutoAnalysisSetup BindAutoAnalysis()
		{
			return autoAnalysis.Bound;
		}

        /// <summary>
        /// The step comes from the script, evaluated in a fresh internal context and truncated, or
        /// from the stored count, and must lie in 1..Var2Count. For example, with Var2Count 5 a
        /// script value of 2.7 gives 2 and passes, while 0 or 6 throw. Any evaluation failure
        /// becomes NonNumericScriptException. A count of 0 resets the step to 1 and clears the
        /// script.
        /// </summary>
        private void validateVar2StepForAnalysis()
        {
            int var2count = BoundFunction.Var2Count;
            if (var2count > 0)
            {
                // in this case we need to Validate AntoAnalysis.Var2StepCount and AntoAnalysisVar2StepScript here 
                // because the var2Steps can be changed in the meanwhile of the test conditions.
                int var2Step = 0;
                if (autoAnalysis.Bound.Var2StepScript != null)
                {
                    try
                    {
                        ExpressionParser parser = new ExpressionParser();
                        double dVar2 = double.Parse(parser.Parse(autoAnalysis.Bound.Var2StepScript, 
                                                CreateInternalContext().Pool).DoEvaluation().ToString());
                        var2Step = (int)dVar2;
                    }
                    catch
                    {
                        throw new NonNumericScriptException(autoAnalysis.Bound.Var2StepScript);
                    }
                }
                else
                {
                    var2Step = autoAnalysis.Bound.Var2StepCount;
                }

                if (var2Step > var2count || var2Step < 1)
                    throw new Agilent.B1500.Analysis.Methods.ServiceInterface.AutoAnalysisDataNotFoundException();

            }
            else if (var2count == 0)
            {
                autoAnalysis.Bound.Var2StepCount = 1;
                autoAnalysis.Bound.Var2StepScript = null;
            }
            return;
        }

		/// <summary>
		/// Returns true whenever the step was attempted, meaning a suite is bound and the setup is
		/// not Nop, even if it ended in an AutoAnalysisDataNotFoundException that was swallowed. A
		/// ProgramAbendException is unwrapped to its inner exception, NLS errors are wrapped as
		/// AutoAnalysisFailureException, and other exceptions propagate.
		/// </summary>
		private bool ProcessAutoAnalysis(AutoAnalysisProcess process)
		{
			if (analysis != null && !autoAnalysis.Bound.Nop)
			{
				try
				{
					process(analysis, autoAnalysis.Bound, internalContext);
				} 
				catch (ProgramAbendException x)
				{
					try 
					{
						throw x.InnerException == null ? x : x.InnerException;
					}
					catch (AutoAnalysisDataNotFoundException)
					{
					}
					catch (NlsException y)
					{
						throw new AutoAnalysisFailureException(y);
					}
				}
				catch (NlsException x)
				{
					throw new AutoAnalysisFailureException(x);
				}
				return true;
			}
			return false;
		}

		private bool PerformAutoAnalysis() 
		{
			return ProcessAutoAnalysis(autoAnalysisPluginProcess);
		}

		private bool OperateAutoAnalysis()
		{
			return ProcessAutoAnalysis(autoAnalysisOperationProcess);
		}

		private bool SignalAutoAnalysis()
		{
			return ProcessAutoAnalysis(autoAnalysisSignalProcess);
		}

		private bool TestDataProcessApplicability()
		{
			// With no operation or analysis macros there is nothing to apply, whatever the stream
			// state.
			return dataProcessDefinition.OperationMacros.Count == 0 && dataProcessDefinition.AnalysisMacros.Count == 0 ? false : TestAnalysisApplicability();
		}

		private bool TestAutoAnalysisApplicability()
		{
			return autoAnalysis.Bound.Nop ? false : TestAnalysisApplicability();
		}

		private bool TestAnalysisApplicability()
		{
			return analysis != null && stream != null && stream.Sealed && vectors != null && scalars != null;
		}

		/// <summary>
		/// Reselects the referenced data and, if any is selected, copies the matching columns of
		/// the current chunk into a new sealed stream with the same partition size. That stream and
		/// fresh result sets then replace the old ones on the suite; with no selection, the old
		/// stream stays.
		/// </summary>
		private void RebindOutput()
		{
			if (analysis == null) return;

			output.SetData(CollectDataSource());
			analysis.Setup.Vector.Graph.Operation.Reset();
			BindGraphOutput(analysis.Setup.Vector.Graph);
			BindListOutput(analysis.Setup.Vector.List);
			BindScalarOutput(analysis.Setup.Scalar);

			BoundFunction.SelectData(CollectDataReference());
			if (BoundFunction.GetData().Count == 0) return;

			TestDataStream temp = new TestDataStream(BoundFunction.GetData(), stream.PartitionSize);
			DataStreaming.WriteMatchingData(temp, stream.GetChunk());
			temp.Seal();

			analysis.SetDataStream(stream = temp);
			analysis.SetVectorDataSet(vectors = new NamedVectorSet());
			analysis.SetScalarDataSet(scalars = new NamedScalarSet());
		}

		/// <summary>
		/// Preprocess, run against the context pool, and postprocess, in that order.
		/// </summary>
		private static void RunAutoAnalysisPlugin(AnalysisSuite suite, AutoAnalysisSetup setup, IScriptContext context)
		{
			AutoAnalysisPlugin plugin = new AutoAnalysisPlugin(setup);
			plugin.Preprocess(suite);
			plugin.Run(context.Pool);
			plugin.Postprocess(suite);
		}

		/// <summary>
		/// Binds the setup's output to the suite before running, passing false as the second
		/// argument of Run.
		/// </summary>
		private static void OperateAutoAnalysis(AnalysisSuite suite, AutoAnalysisSetup setup, IScriptContext context)
		{
			AutoAnalysisPlugin plugin = new AutoAnalysisPlugin(setup);
			setup.BindOutput(suite);
			plugin.Run(context.Pool, false);
		}

		private static void SignalAutoAnalysis(AnalysisSuite suite, AutoAnalysisSetup setup, IScriptContext context)
		{
			setup.Signal();
		}

		/// <summary>
		/// One-element placeholders let expressions naming these data resolve before real values
		/// exist.
		/// </summary>
		private static void AddConstantVectors(IScriptContext context, DatumDescriptorSet vecs)
		{
			for (int i = 0; i < vecs.Count; i++)
			{
				context.Add(new Constant(vecs[i].Name, new VectorDataType(new QualifiedDoubleVectorCollection(1))));
			}
		}

		private static IScriptContext CreateScriptContext()
		{
			return new ScriptContext();
		}

		private static void DebugWriteTsv(IQualifiedDouble value)
		{
		}

		/// <summary>
		/// Default handler that keeps both events non-null.
		/// </summary>
		private static void Fallback(TestSetup sender, DataEventArgs args)
		{
		}

		#region "IPrimitiveTestSetup support members" 
		/// <summary>
		/// The setter casts, so a non-null suite of another IAnalysisSuite type throws
		/// InvalidCastException.
		/// </summary>
		[XmlIgnore]
		public IAnalysisSuite AnalysisSuite
		{
			get
			{
				return analysis;
			}
			set
			{
				analysis = (AnalysisSuite)value;
			}
		}
		#endregion

		[XmlRoot("Binding", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.PrimitiveTestSetup")]
		public class Binding : TestSetup.Binding
		{
			public Binding()
			{
			}
			
			public Binding(PrimitiveTestSetup target) : base(target)
			{
			}

			protected Binding(Binding x) : base(x)
			{
			}

			/// <summary>
			/// Casts the base target, which the constructors set from a PrimitiveTestSetup.
			/// </summary>
			new public PrimitiveTestSetup Bound
			{
				get
				{
					return (PrimitiveTestSetup)base.Bound;
				}
			}

			public override TestSetup.Binding Clone()
			{
				return new Binding(this);
			}
		}
	}
}
