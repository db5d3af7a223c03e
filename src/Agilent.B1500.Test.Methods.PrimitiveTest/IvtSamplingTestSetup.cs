/*
 * Holds one I/V-t sampling measurement as a scriptable test setup. Its parts are a bound sampling
 * function, a channel definition tied to that function and a stop-condition script, next to the
 * data-process, output and auto-analysis definitions reached through the base. Evaluate and Export
 * bind the channel definition to the current function and assign channels, then run or pack each
 * part in a fixed order; Import reads the parts back from a transport parameter pack. The
 * stop-condition script calls back into TryParseOperationMacro and
 * CollectDataSourceWithoutAnalysisMacro, so each constructor and the XML setter register those
 * callbacks on this instance. At run time, channel data chunks are padded to the sample count and
 * published as named vectors.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Nls;
using Agilent.B1500.DataModels; 
using Agilent.B1500.ObjectModels; 
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives; 
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions; 

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{

	[XmlRoot ("IvtSamplingTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	[Guid ("EB5D85AC-27A0-42e9-BC82-35384E850C67")]
	[FunctionModuleAttribute (typeof (CodeModule), typeof (DataModule), typeof (PrivateProfile), ModificationControl=false)]
    public class IvtSamplingTestSetup 
        : PrimitiveTestSetup, IIvtSamplingTestSetup, IScript 
    {
        #region Definition

        /// <summary>
        /// Binding around the sampling function. Evaluation, import, export and the data stream all
        /// read the bound function, and FunctionBinding replaces the binding during XML loading.
        /// </summary>
        private IvtSamplingScriptFunction.Binding function;
        private IvtSamplingChannelDefinition channelDefinition;
        private IvtSamplingStopConditionScript stopConditionScript;

        #endregion

        /// <summary>
        /// Parameterless form, used for XML loading and by the provider's package import. It builds
        /// its function from the global context rather than the minimum form.
        /// </summary>
        public IvtSamplingTestSetup ()
            : base (new IvtSamplingTestSetupProfile ())
        {
            this.function = new IvtSamplingScriptFunction.Binding (
                new IvtSamplingScriptFunction (Setup.GlobalContext));
            this.channelDefinition = new IvtSamplingChannelDefinition (
                Setup.GlobalContext, this.function.Bound);
            this.stopConditionScript = new IvtSamplingStopConditionScript ();

            // The stop-condition script resolves operation macros and lists data names through
            // these callbacks, which read this setup's function and data-process definition.
            this.stopConditionScript.SetParseOperationMacroTrier (new IvtSamplingStopConditionScript.TryParseOperationMacroMethod (this.TryParseOperationMacro));
            this.stopConditionScript.SetNamesGetter (new IvtSamplingStopConditionScript.NamesGettingMethod (this.CollectDataSourceWithoutAnalysisMacro));
        }

        /// <summary>
        /// The context goes through Throw.ForNull before the minimum function and the channel
        /// definition are built on it.
        /// </summary>
        public IvtSamplingTestSetup (ISetupContext context)
            : base (new IvtSamplingTestSetupProfile ())
        {
            Throw.ForNull (context);
            this.function = new IvtSamplingScriptFunction.Binding (
                IvtSamplingScriptFunction.CreateMinimum (context));
            this.channelDefinition = new IvtSamplingChannelDefinition (
                context, this.function.Bound); 
            this.stopConditionScript = new IvtSamplingStopConditionScript ();

            this.stopConditionScript.SetParseOperationMacroTrier (new IvtSamplingStopConditionScript.TryParseOperationMacroMethod (this.TryParseOperationMacro));
            this.stopConditionScript.SetNamesGetter (new IvtSamplingStopConditionScript.NamesGettingMethod (this.CollectDataSourceWithoutAnalysisMacro));
        }

        /// <summary>
        /// for Clone
        /// </summary>
        protected IvtSamplingTestSetup (IvtSamplingTestSetup x)
            : base (x)
        {
            // The function is cloned first. The cloned channel definition is then rebound to that
            // new function, so it does not refer to the source setup's function.
            this.function = new IvtSamplingScriptFunction.Binding (
                (IvtSamplingScriptFunction) x.function.Bound.Clone ());
            this.channelDefinition = (IvtSamplingChannelDefinition)
                x.channelDefinition.Clone ();
            this.channelDefinition.Define (this.function.Bound); 
            this.stopConditionScript = (IvtSamplingStopConditionScript)
                x.stopConditionScript.Clone ();

            // Registered on the cloned script so its callbacks target this copy.
            this.stopConditionScript.SetParseOperationMacroTrier (new IvtSamplingStopConditionScript.TryParseOperationMacroMethod (this.TryParseOperationMacro));
            this.stopConditionScript.SetNamesGetter (new IvtSamplingStopConditionScript.NamesGettingMethod (this.CollectDataSourceWithoutAnalysisMacro));
        }

        //-- Setup

        [XmlIgnore]
        IIvtSamplingScriptFunction IIvtSamplingTestSetup.Function
        {
            get { return this.function.Bound; }
        }

        [XmlIgnore]
        public IvtSamplingScriptFunction Function
        {
            get { return this.function.Bound; }
        }

        // xml serialize purpose
        public IvtSamplingScriptFunction.Binding FunctionBinding
        {
            get { return this.function; }
            set 
            {
                // The channel definition is not redefined here; the explicit ChannelDefinition
                // getter and Evaluate, Import and Export call Define with the new function.
                Throw.ForNotBindable (value);
                this.function = value; 
            }
        }

        [XmlIgnore]
        IIvtSamplingChannelDefinition IIvtSamplingTestSetup.ChannelDefinition
        {
            // Define is called on every read, so a function replaced through FunctionBinding is
            // picked up.
            get { return this.channelDefinition.Define (this.function.Bound); }
        }

        [XmlIgnore]
        IOptionalDataSymbolDefinition IIvtSamplingTestSetup.OptionalDataSymbolDefinition
        {
            get { return this.channelDefinition.OptDataSymDef; }
        }

        /// <summary>
        /// XML-visible pass-through to the channel definition's optional data symbol definition;
        /// setting it replaces that object inside the channel definition.
        /// </summary>
        [XmlElement()]
        public IvtSamplingOptionalDataSymbolDefinition OptDataSymDefIO
        {
            get { return this.channelDefinition.OptDataSymDef; }
            set { this.channelDefinition.OptDataSymDef = value; }
        }

        [XmlIgnore]
        IIvtSamplingStopConditionScript IIvtSamplingTestSetup.StopConditionScript
        {
            get { return this.stopConditionScript; }
        }

        //for XML Biding
        public IvtSamplingStopConditionScript StopConditionScriptIO
        {
            get { return this.stopConditionScript; }
            set
            {
                // XML loading replaces the whole script object, so the callbacks below must be
                // registered on the new one or it would not be wired to this setup.
                this.stopConditionScript = value;

                this.stopConditionScript.SetParseOperationMacroTrier (new IvtSamplingStopConditionScript.TryParseOperationMacroMethod (this.TryParseOperationMacro));
                this.stopConditionScript.SetNamesGetter (new IvtSamplingStopConditionScript.NamesGettingMethod (this.CollectDataSourceWithoutAnalysisMacro));
            }
        }
        public DataProcessDefinition DataProcessDefinitionIO
        {
            get { return this.dataProcessDefinition; }
            // The value passes through Verify.NotNull and the result of its Clone call is stored,
            // not the caller's instance; OutputIO follows the same rule.
            set { this.dataProcessDefinition = (DataProcessDefinition) Verify.NotNull (value).Clone (); }
        }
        public OutputDefinition OutputIO
        {
            get { return this.output; }
            set { this.output = (OutputDefinition) Verify.NotNull (value).Clone (); }
        }

        /// <summary>
        /// The base reaches the measurement function through this override; here it is the bound
        /// sampling function.
        /// </summary>
        protected override IMeasurementFunction BoundFunction
        {
            get { return this.function.Bound; }
        }

        /// <summary>
        /// <see cref="ICloneable.Clone"></see> 
        /// </summary>
        public override Object Clone ()
        {
            return new IvtSamplingTestSetup (this);
        }

        //----------------------------------------------------------
        public override void Preset ()
        {
            base.Preset();
            // The base preset runs first, then the function is preset against the global context
            // rather than a context held by this setup.
            this.function.Bound.Preset (Setup.GlobalContext);
        }

        public override void Evaluate (IScriptContext context)
        {
            IvtSamplingScriptFunction fn = this.function.Bound; 
            // Channels are assigned into the script context before the function is evaluated. The
            // stop condition follows the function, and output is evaluated last.
            this.channelDefinition.Define (fn).AssignChannels (context);
            fn.Evaluate (context);

            this.stopConditionScript.Evaluate (context);

            this.output.Evaluate (context);
        }

        public override void Import (Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull (package); 
            try
            {
                IParameterPack pack = package.CreateTestParameterPack (); 

                IvtSamplingScriptFunction fn = this.function.Bound;
                // The channel definition is unpacked before the function because the bypass built
                // from it supplies the translation for the port and monitor unit parameters. The
                // using block disposes the bypass once the function has been read.
                this.channelDefinition.Define (fn).Unpack (pack); 
                using (IvtSamplingChannelUnitBypass bypass = new IvtSamplingChannelUnitBypass (this.channelDefinition))
                {
                    TranslationSet ts = new TranslationSet (); 
                    ts.Add ("Measurement.Port.Unit", bypass.Translation);
                    ts.Add ("Measurement.Monitor.Unit", bypass.Translation);
                    fn.Unpack (pack, ts);
                }
                // Port scripts are synchronised only after both the channels and the function have
                // been unpacked.
                this.channelDefinition.SyncPortScripts (); 

                this.dataProcessDefinition.Unpack (pack);
                this.output.Unpack (pack);
                // Auto-analysis is read under the "AutoAnalysis" key, the same key Export packs it
                // under.
                this.autoAnalysis.Bound.Unpack (pack, "AutoAnalysis");

                this.stopConditionScript.Unpack (pack);
            }
            catch (NlsException e)
            {
                // NlsException and SystemException are both wrapped with the package name; any
                // other exception type passes through unwrapped.
                throw new Transport.ServiceInterface.PackageImportFailureException
                    (package.Name, e);
            }
            catch (SystemException e)
            {
                throw new Transport.ServiceInterface.PackageImportFailureException
                    (package.Name, e);
            }
        }

        public override void Export (out Transport.PrimitiveTestSetup package)
        {
            package = new Transport.PrimitiveTestSetup ("I/V-t Sampling");
            IParameterPack pack = package.CreateTestParameterPack ();

            // The main frame model is written at index 0 as the fixed string from
            // GetMainFrameModelName.
            pack.AddParameter ("Context.MainFrame", 0, GetMainFrameModelName ());

            IvtSamplingScriptFunction fn = this.function.Bound; 
            // Channels are assigned before packing, so the channel definition is packed as
            // assigned for the current function. A ChannelDefinitionException here is not caught,
            // unlike in OnSave.
            this.channelDefinition.Define (fn).AssignChannels ();
            this.channelDefinition.Pack (pack);
            fn.Pack (pack);
            
            this.dataProcessDefinition.Pack (pack);
            this.output.Pack (pack);
            this.autoAnalysis.Bound.Pack (pack, "AutoAnalysis");

            this.stopConditionScript.Pack (pack);
        }

        public override ResourceLabelTable CreateResourceLabels ()
        {
            ResourceLabelTable table = new ResourceLabelTable ();
            // Each channel entry adds its labels to the one shared table, so an empty channel
            // definition yields an empty table.
            for (int i = 0; i < this.channelDefinition.Count; i++)
            {
                this.channelDefinition[i].PoolResourceLabel (table); 
            }
            return table; 
        }

        protected override void OnSave()
        {
            base.OnSave();
            // Only ChannelDefinitionException is swallowed. base.OnSave has already run by then,
            // and other exceptions propagate.
            try
            {
                this.channelDefinition.AssignChannels();
            }
            catch (ChannelDefinitionException)
            {
                /* 
                 チャネル定義内のユニットの再計算は、各ロード・インポートメソッド内で
                 AssignChannels を呼び出しているために不要だし、
                 編集画面からSave(メソッド保存)を押しただけの状態で
                 チャネル未定義エラー例外が発生しないようにしたい。
                 */
            }
        }

        protected override void AssignChannels()
        {
            this.channelDefinition.AssignChannels(); 
        }
        
        protected override TestDataStream CreateTestDataStream ()
        {
            IvtSamplingScriptFunction fn = this.function.Bound;
            // The stream gets the function's GetData result, the configured sample count and a
            // stop condition that the script builds from the sampling settings.
            return new TestDataStream (
                fn.GetData(), 
                fn.Sampling.SampleCount, 
                this.stopConditionScript.Create (fn.Sampling)
                );
        }

        /// <summary>
        /// Shared NaN value with an invalid-validity qualifier, used to pad samples missing from a
        /// chunk.
        /// </summary>
        private static readonly IQualifiedDouble nan
            = new FullScaleQualifiedDouble (Double.NaN, new InvalidValidityQualifier ());

        protected override void AddChannelDataToInternalContext (TestDataChunk chunk, DatumDescriptorSet mask)
        {
            // If sampling condition is [log] scale, 
            // and some of the sampling data is over the upper limit, 
            // then first chunk data is shorter than the sampling count temporarily.
            // In this case, padding with NaN are required. 
            IvtSamplingScriptFunction fn = this.function.Bound;
            // Each published vector has exactly this length, whatever number of samples the chunk
            // holds.
            int sampleCount = fn.Sampling.SampleCount;

            for (int iChan = 0; iChan < chunk.Data.Count; iChan ++)
            {
                DatumDescriptor descriptor = chunk.Data [iChan];
                // Descriptors found in the mask are skipped; only the other channels are
                // published.
                if (mask.IndexOf (descriptor) < 0)
                {
                    IQualifiedDouble[][] raw = new IQualifiedDouble [1][];
                    int dataCount = chunk.DataSamples.Length;
                    // Example: with SampleCount 5 and 3 samples in the chunk, entries 0 to 2 come
                    // from the chunk and entries 3 and 4 are nan. A chunk holding more samples
                    // than SampleCount is cut to SampleCount.
                    IQualifiedDouble[] data = raw [0] = new IQualifiedDouble [sampleCount]; 
                    for (int k = 0; k < data.Length; k++)
                    {
                        data[k] = k < dataCount 
                            ? chunk.DataSamples[k][iChan]
                            : nan;
                    }
                    VectorDataType value = new VectorDataType (
                        new QualifiedDoubleVectorCollection (raw));
                    // Each vector is added both as a named constant in the internal script context
                    // and through AddNamedVector.
                    this.internalContext.Add (new Constant (descriptor.Name, value));
                    this.AddNamedVector (descriptor, value); 
                }
                else
                {
                    /* 50 / 60Hz除去ON状態で使われるダミーチャネルについて
                     * Context[] には加えない
                     */
                }
            }
        }

        protected override void PostCollectDataReference (DatumDescriptorSet data)
        {
            // Lets the stop-condition script add the data it refers to into the collected set.
            this.stopConditionScript.CollectData (data);
        }

        private Expression TryParseOperationMacro (IDatumDescriptor target)
        {
            // The context comes from CreateInternalContext on each call and is filled only with
            // the data sources walked below.
            IScriptContext context = this.CreateInternalContext (); 
            MacroDefinitionSet operands = this.dataProcessDefinition.OperationMacros;
            DatumDescriptorSet ds = this.CollectDataSourceWithoutAnalysisMacro ();
            // Sources are walked in order and the walk stops at the target, so only sources up to
            // and including the target are defined when its procedure is parsed. Example: with
            // sources I1, V1, M1 and M1 an operation macro as target, I1 and V1 become constants,
            // M1 becomes its function macro, and then M1's procedure is parsed.
            for (int i = 0; i < ds.Count; i++)
            {
                DatumDescriptor d = ds [i];
                MacroDefinition operand = operands.Find (d);
                if (operand == null)
                {
                    // A data source with no operation macro gets a placeholder vector constant
                    // under its name, so procedures can refer to it.
                    context.Add (new Constant (d.Name, new VectorDataType (
                    new QualifiedDoubleVectorCollection(1))));
                }
                else
                {
                    context.Add (operand.ToFunctionMacro ());
                }

                if (d.Equals (target))
                {
                    MacroDefinition operation = operands.Find (target);
                    if (operation != null)
                    {
                        return context.Parse (operation.Procedure);
                    }
                    else
                    {
                        // The target is a data source with no operation macro, so there is no
                        // procedure to parse.
                        return null;
                    }
                }
            }
            // 見つからなかった場合
            return null;
        }

        private DatumDescriptorSet CollectDataSourceWithoutAnalysisMacro ()
        {
            try
            {
                // Collects the function's data names and then the operation macro names into one
                // set. A duplicate name in either yields an empty set, which makes
                // TryParseOperationMacro return null.
                DatumDescriptorSet ds = this.BoundFunction.CollectData ();
                this.dataProcessDefinition.OperationMacros.CollectData (ds);
                return ds; 
            }
            catch (DuplicateDataNameException) { return new DatumDescriptorSet (); }
            catch (DuplicateMacroNameException) { return new DatumDescriptorSet (); }
        }

        private static string GetMainFrameModelName ()
        {
            // Fixed model name written into every exported package.
            return "B1500A";
        }
    }
}
