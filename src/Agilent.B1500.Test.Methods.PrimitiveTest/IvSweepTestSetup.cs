using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// <para>The LTD for the function module of the <c>IvSweepTest</c> primitive method.</para>
	/// 
	/// <para>
	/// The IV sweep test performs I/V sweep measurements using SMU channels,
	/// optionally together with SPGU channels.
	/// </para>
	/// 
	/// <para>
	/// The IV sweep test setup object provides a function module,
	/// and a callback bridge between its runtime model of the B1500,
	/// and the service interface requirements of the software framework
	/// hosting it.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="IvSweepTestProfile"/>
	/// <seealso cref="IvSweepTestSetupProfile"/>
	/// <seealso cref="IvSweepTestSetupPluginProvider"/>
	/// 
	[Guid("B436EE48-9C15-4aa8-B6D8-252E2DA5709A")]
	[XmlRoot(
		Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"
		)]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class IvSweepTestSetup :
		PrimitiveTestSetup,
		IIvSweepTestSetup
	{
		/// <summary>
		/// <para>Null point for symbol pool.</para>
		/// 
		/// <para>
		/// We'll want to pad the data rows with virtual records to fill
		/// out missing points, for whatever reason (requested or otherwise).
		/// </para>
		/// </summary>
		private static readonly IQualifiedDouble nan =
			new FullScaleQualifiedDouble(
				double.NaN,
				new InvalidValidityQualifier()
			);


		/// <summary>
		/// Encapsulates the I-V sweep parameters.
		/// </summary>
		private IvSweepScriptFunction.Binding function;

		/// <summary>
		/// Encapsulates the port-to-script mapping, and logically
		/// assigns SPA channel assignments to these ports.
		/// </summary>
		private IvSweepChannelDefinition channelDefinition;


		/// <summary>
		/// Default construction: chooses execution defaults.
		/// </summary>
		public IvSweepTestSetup(): base((PrimitiveTestSetupProfile) new IvSweepTestSetupProfile()) {

			// The channel definition is built on the function inside the binding, so both refer to
			// one instance.
			function = new IvSweepScriptFunction.Binding(new IvSweepScriptFunction(Setup.GlobalContext));
			channelDefinition = new IvSweepChannelDefinition(Setup.GlobalContext, function.Bound);
		}


		/// <summary>
		/// Construction using the specified instrument configuration context as a basis.
		/// </summary>
		/// 
		/// <param name="context">
		/// The instrument configuration context used to define port-related
		/// properties.
		/// </param>
		/// 
		public IvSweepTestSetup(ISetupContext context): base((PrimitiveTestSetupProfile) new IvSweepTestSetupProfile()) {

			Throw.ForNull(context);

			// Unlike the parameterless constructor, this starts from the minimum function for the
			// given context.
			function = new IvSweepScriptFunction.Binding(IvSweepScriptFunction.CreateMinimum(context));
			channelDefinition = new IvSweepChannelDefinition(context, function.Bound);
		}


		/// <summary>
		/// <para>Copy construction supporting clone.</para>
		/// <para>Exists purely to facilitate the Clone
		/// override by providing a construction naming convention.</para>
		/// </summary>
		/// 
		protected IvSweepTestSetup(IvSweepTestSetup x): base(x) {

			// The bound function is cloned and wrapped in a new binding. The following Define call
			// ties the cloned channel definition to this clone.
			function = new IvSweepScriptFunction.Binding((IvSweepScriptFunction) ((MeasurementFunction)x.function.Bound).Clone());
			channelDefinition = (IvSweepChannelDefinition) ((VolatileObject)x.channelDefinition).Clone();
			channelDefinition.Define(function.Bound);
		}


		#region Abstract Member Implementation


		/// <summary>
		/// <para>Read-only hook for underlying measurement function.</para>
		/// 
		/// <para>
		/// This hook may appear readwrite as we export an IObservableObject type
		/// that satisfies this need, but we don't actually want consumers performing
		/// direct object replacement.
		/// </para>
		/// </summary>
		/// 
		[XmlIgnore()]
		IIvSweepScriptFunction IIvSweepTestSetup.Function {
			get {
				return function.Bound;
			}
		}

		/// <summary>
		/// <para>Read-only hook for underlying measurement function.</para>
		/// 
		/// <para>
		/// This hook may appear readwrite as we export an IObservableObject type
		/// that satisfies this need, but we don't actually want consumers performing
		/// direct object replacement.
		/// </para>
		/// </summary>
		/// 
		[XmlIgnore()]
		public IvSweepScriptFunction Function {
			get {
				return function.Bound;
			}
		}

		/// <summary>
		/// Binding expression for the measurement function object.
		/// </summary>
		/// 
		public IvSweepScriptFunction.Binding FunctionBinding {
			get {
				return function;
			}
			set {
				// Non-bindable values are rejected. The channel definition is not rebound here;
				// that happens at the next Define call in the ChannelDefinition getter, Evaluate,
				// Import or Export.
				Throw.ForNotBindable(value);
				function = value;
			}
		}

		/// <summary>
		/// <para>Read-only hook for underlying channel definition.</para>
		/// 
		/// <para>
		/// This hook may appear readwrite as we export an IObservableObject type
		/// that satisfies this need, but we don't actually want consumers performing
		/// direct object replacement.
		/// </para>
		/// </summary>
		/// 
		[XmlIgnore()]
		IIvSweepChannelDefinition IIvSweepTestSetup.ChannelDefinition {
			get {
				return channelDefinition.Define(function.Bound);
			}
		}

		/// <summary>
		/// <para>
		/// Read-only hook for underlying synchronous optional data symbol definition.
		/// </para>
		/// 
		/// <para>
		/// This hook may appear readwrite as we export an IObservableObject type that satisfies
		/// this need, but we don't actually want consumers performing direct object replacement.
		/// </para>
		/// </summary>
		/// 
		[XmlIgnore()]
		IOptionalDataSymbolDefinition IIvSweepTestSetup.OptionalDataSymbolDefinition {
			get {
				return channelDefinition.OptDataSymDef;
			}
		}

		/// <summary>
		/// <para>
		/// Read-write hook for underlying optional data symbol definition.
		/// </para>
		/// </summary>
		/// 
		public OptionalDataSymbolDefinition OptDataSymDefIO {
			get {
				return channelDefinition.OptDataSymDef;
			}
			set {
				// The value is stored as given, unlike DataProcessDefinitionIO and OutputIO, which
				// store a clone.
				channelDefinition.OptDataSymDef = value;
			}
		}

		/// <see cref="PrimitiveTestSetup.DataProcessDefinitionIO"/>
		/// 
		public DataProcessDefinition DataProcessDefinitionIO {
			get {
				return dataProcessDefinition;
			}
			set {
				// Null is rejected, and the result of Clone() is stored instead of the caller's
				// object.
				dataProcessDefinition = (DataProcessDefinition) Verify.NotNull((ICloneable) value).Clone();
			}
		}

		/// <see cref="PrimitiveTestSetup.OutputIO"/>
		/// 
		public OutputDefinition OutputIO {
			get {
				return output;
			}
			set {
				output = (OutputDefinition) Verify.NotNull((ICloneable) value).Clone();
			}
		}

		/// <see cref="PrimitiveTestSetup.BoundFunction"/>
		protected override IMeasurementFunction BoundFunction {
			get {
				return function.Bound;
			}
		}


		#endregion


		/// <see cref="PrimitiveTestSetup.Clone"/>
		///
		public override object Clone() {

			return new IvSweepTestSetup(this);
		}


		/// <see cref="PrimitiveTestSetup.Preset"/>
		///
		public override void Preset() {
			// The base preset runs first, then the bound function is preset against the global
			// context.
			base.Preset();
			((MeasurementFunction) function.Bound).Preset(Setup.GlobalContext);
		}


		/// <see cref="PrimitiveTestSetup.Evaluate"/>
		///
		public override void Evaluate(IScriptContext context) {

			IvSweepScriptFunction fcn = function.Bound;

			// Channels are assigned before the function evaluates, so the function sees the
			// assigned channels.
			channelDefinition.Define(fcn).AssignChannels(context);
			fcn.Evaluate(context);
            output.Evaluate(context);
		}


		/// <see cref="PrimitiveTestSetup.Import"/>
		///
		public override void Import(Agilent.B1500.Transport.PrimitiveTestSetup package) {

			Throw.ForNull(package);

			try {

				IParameterPack testPack = package.CreateTestParameterPack();

				IvSweepScriptFunction fcn = function.Bound;

				// The channel definition must unpack before the function, otherwise the
				// channel-related globals still hold default values when the function unpacks.
				channelDefinition.Define(fcn).Unpack(testPack);

				using(IvSweepChannelUnitBypass bypass = new IvSweepChannelUnitBypass(channelDefinition))
				{
					TranslationSet t = new TranslationSet();

					t.Add("Measurement.Port.Unit", bypass.Translation);
					t.Add("Measurement.Monitor.Unit", bypass.Translation);

					fcn.Unpack(testPack, t);
				}

				channelDefinition.SyncPortScripts();
				dataProcessDefinition.Unpack(testPack);
				output.Unpack(testPack);
				autoAnalysis.Bound.Unpack(testPack, "AutoAnalysis");
			}
			catch(NlsException xx) {

				// Only NlsException and SystemException are wrapped with the package name. Any
				// other exception propagates unchanged.
				throw new PackageImportFailureException(package.Name, xx);
			}
			catch(System.SystemException xx) {

				throw new PackageImportFailureException(package.Name, xx);
			}
		}


		/// <see cref="PrimitiveTestSetup.Export"/>
		///
		public override void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package) {

			package = new Agilent.B1500.Transport.PrimitiveTestSetup(IvSweepTestProfile.Name);

			IParameterPack testPack = package.CreateTestParameterPack();

			// Unlike the list sweep export, this package also records the mainframe model under
			// "Context.MainFrame".
			testPack.AddParameter("Context.MainFrame", 0, GetMainFrameModelName());

			IvSweepScriptFunction fcn = function.Bound;

			// Channels are assigned before packing, so the package records the current assignment.
			// An invalid channel setup throws from here.
			channelDefinition.Define(fcn).AssignChannels();

			channelDefinition.Pack(testPack);
			fcn.Pack(testPack);
			dataProcessDefinition.Pack(testPack);
			output.Pack(testPack);
			autoAnalysis.Bound.Pack(testPack, "AutoAnalysis");
		}


		/// <see cref="PrimitiveTestSetup.CreateResourceLabels"/>
		///
		public override ResourceLabelTable CreateResourceLabels() {

			ResourceLabelTable t = new ResourceLabelTable();

			for(int i = 0; i < channelDefinition.Count; i++) {

				channelDefinition[i].PoolResourceLabel(t);
			}

			return t;
		}


		/// <see cref="PrimitiveTestSetup.OnSave"/>
		///
		protected override void OnSave() {

			base.OnSave();

			try {
				// A ChannelDefinitionException is swallowed so that saving still completes when no
				// assignable channels exist.
				channelDefinition.AssignChannels();
			}
			catch(ChannelDefinitionException) {
				// The real exception is omitted, as this OnSave() strategy works even when
				// assignable channels don't even exist.
			}
		}


		/// <see cref="PrimitiveTestSetup.AssignChannels"/>
		///
		protected override void AssignChannels() {

			channelDefinition.AssignChannels();
		}


		/// <see cref="PrimitiveTestSetup.CreateTestDataStream"/>
		///
		protected override TestDataStream CreateTestDataStream() {

			IvSweepScriptFunction fcn = function.Bound;

			// The stream is sized by the primary SampleCount rather than by a step count.
			return new TestDataStream(((MeasurementFunction) fcn).GetData(), fcn.Sweep.Primary.Sweep.SampleCount);
		}


		/// <see cref="PrimitiveTestSetup.AddChannelDataToInternalContext"/>
		///
		protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask) {

			IvSweepScriptFunction fcn = function.Bound;

			int c1View = fcn.Sweep.Primary.Sweep.SampleCount;
			// With the secondary sweep disabled, the data forms a single row.
			int c2View = fcn.Sweep.Secondary.Sweep.Enabled ? fcn.Sweep.Secondary.Sweep.Count : 1;

			for(int i = 0; i < chunk.Data.Count; i++) {

				DatumDescriptor d = chunk.Data[i];

				if(mask.IndexOf(d) < 0) {

					IQualifiedDouble[][] vv = new IQualifiedDouble[c2View][];

					int l = chunk.DataSamples.Length;

					for(int j = 0; j < vv.Length; j++) {

						IQualifiedDouble[] v = vv[j] = new IQualifiedDouble[c1View];

						for(int k = 0; k < v.Length; k++) {

							// Row-major by secondary step. For example, with c1View 4, row 2
							// column 1 is sample 2*4+1 = 9.
							int n = j * c1View + k;

							// Positions beyond the samples in the chunk are padded with the
							// invalid nan placeholder.
							v[k] = n < l ? chunk.DataSamples[n][i] : nan;
						}
					}

					VectorDataType q = new VectorDataType(
						new QualifiedDoubleVectorCollection(vv)
						);

					internalContext.Add(
						new Constant(d.Name, q)
						);

					AddNamedVector(d, q);
				}
			}
		}


		protected override IList<string> Summarize() {

			// The cast throws InvalidCastException if the bound function is not an
			// IvSweepSetupFunctionBase.
			return IvSweepTestSetupSummary.Summarize(
				(IvSweepSetupFunctionBase)function.Bound
				);
		}


		/// <summary>
		/// Obtains the "default" mainframe model string. This nonsense is
		/// dependent on the fact that no test library supports more than one
		/// mainframe model. Once that assumption breaks down, this will require
		/// revisit to be dynamic.
		/// </summary>
		private static string GetMainFrameModelName() {

			// Always the same model, whatever hardware is connected.
			return "B1500A";
		}


		public override void GetSetupInfo(ref SetupInfo info)
		{
			IvSweepScriptFunction setup = Function;

			// Start, step width and step count are filled in even when the secondary sweep is
			// disabled.
			info.Var2Start = setup.Sweep.Secondary.Sweep.Start.Value;
			info.Var2StepWidth = setup.Sweep.Secondary.Sweep.StepWidth.Value;
			// The cast to int truncates any fractional part of StepCount.
			info.Var2StepCount = (int) setup.Sweep.Secondary.Sweep.StepCount.Value;

			SmuSecondarySweepSetup param = Function.Sweep.Secondary.Sweep;

			if (param.Enabled)
			{
				info.Var2Name = param.DatumName;

				// StepCount must be at least 1, or the next line throws IndexOutOfRangeException.
				double[] values = new double[info.Var2StepCount]; 

				values[0] = info.Var2Start;

				// Each value adds one step width to the previous one. For example, start 0, width
				// 0.5 and count 3 give 0, 0.5, 1.0. Rounding error accumulates over many steps.
				for (int i = 1; i < values.Length; i++)
				{
					values[i] = values[i - 1] + info.Var2StepWidth;
				}

				info.Var2Values = values;
			}
			else
			{
				// Var2Name is left untouched when the secondary sweep is disabled.
				info.Var2Values = null;
			}
		}

	}		// class IvSweepTestSetup
}
