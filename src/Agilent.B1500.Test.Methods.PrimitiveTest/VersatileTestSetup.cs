using System;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using CodeModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CodeModule;
using DataModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.DataModule;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.InterOpModels.Data;
using IVersatileTestSetup = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IVersatileTestSetup;
using IInteroperableTranslatablePackableItem = Agilent.B1500.Test.Methods.PrimitiveTest.IInteroperableTranslatablePackableItem;
using IOptionalDataSymbolDefinition = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IOptionalDataSymbolDefinition;
using IVersatileScriptFunction = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IVersatileScriptFunction;
using IVersatileChannelDefinition = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IVersatileChannelDefinition;
using Agilent.B1500.DataModels;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Executable test setup for test user to perform
	/// direct instrument control.
	/// This test setup cannot be run from scripting client; or
	/// it cannot be used for CalWiz.
	/// </summary>
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	[System.Runtime.InteropServices.Guid("B24AE481-DB8D-4de5-8E53-0C2531F08BB3")]
	[XmlRoot("VersatileTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class VersatileTestSetup : PrimitiveTestSetup
		, IVersatileTestSetup
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetup"/>
		/// class with its default parameters.
		/// </summary>
		public VersatileTestSetup()
			: base(new VersatileTestSetupProfile())
		{
			// The function is given a callback to this setup rather than a copied name, so it
			// always reports the profile's current name.
			function = new VersatileScriptFunction.Binding(new VersatileScriptFunction(Setup.GlobalContext));
			function.Bound.SetTestSetupNameQuery(GetTestSetupName);
			channelDefinition =
				new VersatileChannelDefinition(Setup.GlobalContext, function.Bound);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetup"/>
		/// class with its default parameters, but functions are
		/// constructed without its elements.
		/// </summary>
		/// <param name="context">
		/// A <see cref="SetupContext"/> for minimum function construction.
		/// </param>
		public VersatileTestSetup(ISetupContext context)
			: base(new VersatileTestSetupProfile())
		{
			// A null context is rejected before anything is built. The function and the channel
			// definition below share this context instead of Setup.GlobalContext.
			Throw.ForNull(context);

			function = new VersatileScriptFunction.Binding(VersatileScriptFunction.CreateMinimum(context));
			function.Bound.SetTestSetupNameQuery(GetTestSetupName);
			channelDefinition = new VersatileChannelDefinition(context, function.Bound);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetup"/> class as a copy of an existing object.
		/// </summary>
		/// <param name="x">
		/// A <see cref="VersatileTestSetup"/> object to copy from.
		/// </param>
		protected VersatileTestSetup(VersatileTestSetup x)
			: base(x)
		{
			// The cloned function gets a new binding. Its name query is pointed at this copy so
			// that it reports this setup's name, not the name of x.
			function = new VersatileScriptFunction.Binding((VersatileScriptFunction)x.function.Bound.Clone());
			function.Bound.SetTestSetupNameQuery(GetTestSetupName);

			// The cloned channel definition is defined again against this copy's function, so it
			// stops referring to the function of x.
			channelDefinition = (VersatileChannelDefinition)x.channelDefinition.Clone();
			channelDefinition.Define(function.Bound);
		}

		#region Resources
		#region IVersatileTestSetup

		/// <summary>
		/// Gets the algorithm of this test setup.
		/// </summary>
		[XmlIgnore]
		IVersatileScriptFunction IVersatileTestSetup.Function { get { return function.Bound; } }

		/// <summary>
		/// Gets the algorithm of this test setup.
		/// </summary>
		[XmlIgnore]
		public VersatileScriptFunction Function { get { return function.Bound; } }
		/// <summary>
		/// Gets the algorithm binding of this test setup.
		/// </summary>
		public VersatileScriptFunction.Binding FunctionBinding
		{
			get	{ return function;	}
			set
			{
				// Only the binding is replaced here. The channel definition is re-defined against
				// the new function the next time Define is called, on ChannelDefinition access,
				// Evaluate, Import or Export.
				Throw.ForNotBindable(value);
				function = value;
			}
		}

		/// <summary>
		/// Gets the definition of test data vectors.
		/// Acquisition channel status will be synchronized with
		/// the <see cref="FunctionSet"/> when this property is accessed.
		/// </summary>
		/// <exception cref="ChannelDefinitionException">
		/// Failed to resolve Versatile function channels.
		/// </exception>
		[XmlIgnore]
		IVersatileChannelDefinition IVersatileTestSetup.ChannelDefinition
		{
			// Each access defines the channels again against the current function, so a replaced
			// or edited function is picked up. This can throw ChannelDefinitionException.
			get { return channelDefinition.Define(function.Bound); }
		}

		/// <summary>
		/// Gets the definition of optional variable data streams.
		/// </summary>
		[XmlIgnore]
		IOptionalDataSymbolDefinition IVersatileTestSetup.OptionalDataSymbolDefinition
		{
			get { return channelDefinition.OptDataSymDef; }
		}

		/// <summary>
		/// Gets or sets the definition of optional variable data streams.
		/// </summary>
		public VersatileOptionalDataSymbolDefinition OptDataSymDefIO
		{
			get { return channelDefinition.OptDataSymDef; }
			set { channelDefinition.OptDataSymDef = value; }
		}

		/// <summary>
		/// Gets or sets the definition of post data processing.
		/// </summary>
		/// <value>
		/// A <see cref="DataProcessDefinition"/> object.
		/// Default is an 'OFF' all-pass filter.
		/// </value>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null reference.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for defining post data process.
		/// </exception>
		public DataProcessDefinition DataProcessDefinitionIO
		{
			get { return this.dataProcessDefinition; }
			// A clone of the value is stored, so later edits to the caller's object do not reach
			// this setup. The getter returns the stored instance itself.
			set { this.dataProcessDefinition = (DataProcessDefinition)Verify.NotNull(value).Clone(); }
		}

		/// <summary>
		/// Gets or sets the definition of output and measurement end procedures.
		/// </summary>
		/// <value>
		/// An <see cref="OutputDefinition"/> object.
		/// Default is no end operation procedure.
		/// </value>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null reference.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for defining output and measurement end procedures.
		/// </exception>
		public OutputDefinition OutputIO
		{
			get { return this.output; }
			// The same rule applies here: null is rejected, the value is cloned on set, and the
			// stored instance is returned on get.
			set { this.output = (OutputDefinition)Verify.NotNull(value).Clone(); }
		}
		#endregion IVersatileTestSetup

		#region BoundFunction
		/// <summary>
		/// Gets the bound object of <see cref="PrimitiveTestSetup"/>'s virtual membership <see cref="IMeasurementFunction"/>.
		/// </summary>
		/// <remarks>
		/// This property shall be overridden.
		/// Classes derived from the <see cref="PrimitiveTestSetup"/> class
		/// will identify the primitive test itself with a specific measurement algorithm.
		/// </remarks>
		protected override B1500.Instrumentation.Models.Spa.Functions.IMeasurementFunction BoundFunction
		{
			get { return function.Bound;	}		
		}
		#endregion BoundFunction

		#endregion Resources

		#region TestSetup overrides

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public override object Clone()
		{
			return new VersatileTestSetup(this);
		}

		/// <summary>
		/// Restores this measurement to its preset condition.
		/// </summary>
		public override void Preset()
		{
			base.Preset();
			// The base preset runs first, then the function is preset against the global context.
			function.Bound.Preset(Setup.GlobalContext);
			// The name query is set again after the function preset, so that the function stays
			// bound to this setup.
			function.Bound.SetTestSetupNameQuery(GetTestSetupName);
		}

		/// <summary>
		/// Evaluates script elements in this object policy.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// A string value cannot assigned to a numeric protection condition.
		/// </exception>
		/// <exception cref="ScriptException">
		/// There is errors in the script context.
		/// </exception>
		public override void Evaluate(IScriptContext context)
		{
			VersatileScriptFunction versatileFunction = function.Bound;
			// Channels are defined and assigned from the context before the function and the
			// output are evaluated. Keep this order.
			channelDefinition.Define(versatileFunction).AssignChannels(context);
			versatileFunction.Evaluate(context);
			output.Evaluate(context);
		}
		#endregion

		#region IPackable
		/// <summary>
		/// Unpacks information of this test setup from a transport package.
		/// </summary>
		/// <param name="package">
		/// A <see cref="PrimitiveTestSetup"/> object in which information of this test setup is packed.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The provided value is a null reference.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// This object contains one or more resources bound to private storage.
		/// </exception>
		public override void Import(B1500.Transport.PrimitiveTestSetup package)
		{
			// A null package throws here, outside the try block, so it is not wrapped in
			// PackageImportFailureException.
			Throw.ForNull(package);

			try
			{
				IParameterPack parameters = package.CreateTestParameterPack();

				VersatileScriptFunction versatileFunction = function.Bound;

				// The order matters. The channels are unpacked and assigned before the function
				// unpacks, and the port scripts are synced only after the function has its
				// parameters.
				channelDefinition.Define(versatileFunction).Unpack(parameters);
				channelDefinition.AssignChannels();
				
				versatileFunction.Unpack(parameters);
				channelDefinition.SyncPortScripts();

				dataProcessDefinition.Unpack(parameters);
				output.Unpack(parameters);
				// Auto-analysis settings are read under the "AutoAnalysis" key, the same key that
				// Export writes.
				autoAnalysis.Bound.Unpack(parameters, "AutoAnalysis");
			}
			catch (B1500.Nls.NlsException e)
			{
				// NLS and system exceptions are wrapped together with the package name, while
				// other exception types pass through unchanged. Steps that were applied before the
				// failure are not rolled back.
				throw new PackageImportFailureException(package.Name, e);
			}
			catch (SystemException e)
			{
				throw new PackageImportFailureException(package.Name, e);
			}
		}

		/// <summary>
		/// Packs information of this test setup to a transport package.
		/// </summary>
		/// <param name="package">
		/// A <see cref="PrimitiveTestSetup"/> object in which information of this test setup will be packed.
		/// </param>
		public override void Export(out B1500.Transport.PrimitiveTestSetup package)
		{
			package = new B1500.Transport.PrimitiveTestSetup("Direct Control");

			// The package is always named "Direct Control", whatever the profile name is. Channels
			// are assigned before packing so that the packed channel data matches the current
			// function.
			IParameterPack parameters = package.CreateTestParameterPack();

			VersatileScriptFunction versatileFunction = function.Bound;
			channelDefinition.Define(versatileFunction).AssignChannels();

			// The pack order follows the unpack order in Import: channels, function, data process,
			// output, then auto-analysis.
			channelDefinition.Pack(parameters);
			versatileFunction.Pack(parameters);
			dataProcessDefinition.Pack(parameters);
			output.Pack(parameters);
			autoAnalysis.Bound.Pack(parameters, "AutoAnalysis");
		}
		#endregion IPackable

		/// <summary>
		/// Creates basic set of resource label to the MUX configuration map.
		/// </summary>
		/// <returns>
		/// A pool of resource label.
		/// </returns>
		/// <remarks>
		/// This method is a sub-function of <see cref="PoolAllMeasurementChannels"/>.
		/// </remarks>
		public override ResourceLabelTable CreateResourceLabels()
		{
			// Each channel pools its labels in index order. An empty channel definition yields an
			// empty table.
			ResourceLabelTable channels = new ResourceLabelTable();

			for (int i = 0; i < channelDefinition.Count; ++i)
			{
				channelDefinition[i].PoolResourceLabel(channels);
			}

			return channels;
		}

		#region TestSetup Overrides

		/// <summary>
		/// Prepares this object for the object store.
		/// </summary>
		protected override void OnSave()
		{
			base.OnSave();

			try
			{
				channelDefinition.AssignChannels();
			}
			catch (ChannelDefinitionException)
			{
			}
		}

		/// <summary>
		/// Executes channel macid assignment process.  
		/// </summary>
		/// <exception cref="ChannelDefinitionException">
		/// Failed to define channel with such object.
		/// </exception>
		/// <exception cref="ScanModeDefinitionException">
		/// Scan mode is defied invalid list sweep sources.
		/// </exception>
		protected override void AssignChannels()
		{
			channelDefinition.AssignChannels();
		}

		/// <summary>
		/// Creates a test data stream according to channel setup and data process definition.
		/// </summary>
		/// <returns>
		/// A <see cref="TestDataStream"/> object.
		/// </returns>
		/// <exception cref="ScanModeDefinitionException">
		/// Scan mode is invalid.
		/// </exception>
		/// <exception cref="ChannelDefinitionException">
		/// Failed to define channel with the specified object.
		/// </exception>
		/// <exception cref="DataRefinementException">
		/// Failed to define data process.
		/// </exception>
		protected override TestDataStream CreateTestDataStream()
		{
			VersatileScriptFunction f = function.Bound;
			return new TestDataStream(f.GetData());
		}

		/// <summary>
		/// Adds data in a measurement data block to internal scripting context.
		/// </summary>
		/// <param name="chunk">
		/// A chunk of measurement data to be stored in internal scripting context.
		/// </param>
		/// <param name="mask">
		/// A set of data descriptress in the chunk to be hidden.
		/// </param>
		protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask)
		{
			for (int i = 0; i < chunk.Data.Count; ++i)
			{
				DatumDescriptor descriptor = chunk.Data[i];

				// Descriptors found in the mask are skipped and get no script vector.
				if (mask.IndexOf(descriptor) < 0)
				{
					// To build NaN padded array.
					// Versatile script can export constant vectors.
					// Since TestDataStream builds IQualifiedDouble[][](1, straem.Count),
					// it cannot padded with NaN in post-measurement phase.
					// We do padding here (i.e. in dirctive control).
					// Since data process can be altered during direct control,
					// paddings by TestDataStream and this another padding will be not synchronized table numbers.
					IQualifiedDouble[][] tables = new IQualifiedDouble[1][];
					int dataCount = chunk.DataSamples.Length;
					// With no samples the vector still holds one element, which is the NaN
					// padding. For example, 5 samples give 5 values, and 0 samples give [NaN].
					Int32 count = dataCount > 0 ? dataCount : 1;
					IQualifiedDouble[] table = tables[0] = new IQualifiedDouble[count];
					int j;
					for (j = 0; j < table.Length; j++)
					{
						// The index i selects both the descriptor and its column in every sample
						// row, so each row must hold one value per entry of chunk.Data, in the
						// same order.
						table[j] = j < dataCount ? chunk.DataSamples[j][i] : nan;
					}

					VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(tables));
					// The vector is registered twice: as a named constant in the internal context
					// and through AddNamedVector.
					internalContext.Add(new Constant(descriptor.Name, vector));
					AddNamedVector(descriptor, vector);
				}
			}
		}

		/// <summary>
		/// Creates new scripting context.
		/// </summary>
		/// <returns>
		/// A <see cref="IScriptContext"/> object, actually a <see cref="MeasurementScriptContext"/> object.
		/// </returns>
		protected override IScriptContext CreateInternalContext()
		{
			// The inner scope context carries the CMU compensation functions on top of the
			// external context.
			return externalContextQuery().CreateInnerScopeContext(CreateCmuCompensationFunctionPool());
		}
		#endregion TestSetup Overrides

		private IdentifiableScriptObjectPool CreateCmuCompensationFunctionPool()
		{
			IdentifiableScriptObjectPool pool = new IdentifiableScriptObjectPool();
			// The pool is rebuilt from the global matrix on each call, so each new context
			// reflects the matrix as it is at that moment.
			Function[] librayFunctions =
				MatrixCmuCompensationFunctionProvider.CreateCmuCompensationFunctionSet(Setup.GlobalContext.Matrix);

			foreach (Function libfunc in librayFunctions)
			{
				pool.Add(libfunc);
			}

			return pool;
		}

		private string GetTestSetupName()
		{
			return this.GetPrimitiveTestSetupProfile().Name;
		}

		private VersatileScriptFunction.Binding function;
		private VersatileChannelDefinition channelDefinition;

		/// <summary>
		/// One shared NaN instance marked invalid is used for every padded slot.
		/// </summary>
		private static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble(double.NaN, new InvalidValidityQualifier());
	}
}
