using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// IvListSweepTestSetup holds the editable configuration setup information of IvListSweep primitive.
    /// A user can edit it.
    /// </summary>
    [XmlRoot(elementName: "IvListSweepTestSetup", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    [Guid("C74730BE-DE70-4197-93C0-5C0C15D4FA6B")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class IvListSweepTestSetup : PrimitiveTestSetup, IIvListSweepTestSetup
    {
        private IvListSweepScriptFunction function;
        private IvListSweepChannelDefinition channelDefinition;

        /// <summary>
        /// Create a IvListSweepSetup instance using the GlobalContext.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTestSetup()
            : base(new IvListSweepTestSetupProfile())
        {
            // The channel definition is built on this same function instance. The parameterless
            // constructor uses the full function with the global context, while the context
            // constructor uses CreateMinimum.
            function = new IvListSweepScriptFunction(Setup.GlobalContext);
            channelDefinition = new IvListSweepChannelDefinition(Setup.GlobalContext, function);
        }

        /// <summary>
        /// Create a IvListSweepSetup instance using the given setup context.
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public IvListSweepTestSetup(ISetupContext context)
            : base(new IvListSweepTestSetupProfile())
        {
            Throw.ForNull(context);
            // Unlike the parameterless constructor, this starts from the minimum function for the
            // given context.
            function = IvListSweepScriptFunction.CreateMinimum(context);
            channelDefinition = new IvListSweepChannelDefinition(context, function);
        }

        /// <summary>
        /// Creates a IvListSweepSetup instance using the given IvListSweepSetup object.
        /// </summary>
        /// <param name="x">The IvListSweepSetup object.</param>
        /// <stereotype>constructor</stereotype>
        protected IvListSweepTestSetup(IvListSweepTestSetup x)
            : base(x)
        {
            // The function and the channel definition are cloned separately. The following Define
            // call then ties the cloned channel definition to the cloned function instead of the
            // function it was copied from on x.
            function = (IvListSweepScriptFunction)((MeasurementFunction)x.function).Clone();
            channelDefinition = (IvListSweepChannelDefinition)x.channelDefinition.Clone();
            channelDefinition.Define(function);
        }

        [XmlIgnore]
        IIvListSweepScriptFunction IIvListSweepTestSetup.Function
        {
            get { return function; }
        }

        [XmlIgnore]
        public IvListSweepScriptFunction Function
        {
            get { return function; }
        }

        [XmlIgnore]
        IIvListSweepChannelDefinition IIvListSweepTestSetup.ChannelDefinition
        {
            get
            {
                // Define is called on every access, so the returned definition always reflects the
                // current function.
                IvListSweepChannelDefinition schDef = channelDefinition.Define(function);
                return schDef;
            }
        }

        [XmlIgnore]
        IOptionalDataSymbolDefinition IIvListSweepTestSetup.OptionalDataSymbolDefinition
        {
            get { return channelDefinition.OptDataSymDef; }
        }

        /// <summary>
        /// Gets a bound function object.
        /// </summary>
        override protected IMeasurementFunction BoundFunction
        {
            get { return function; }
        }
        /// <summary>
        /// Gets the byte array binding to the current values of this setup. Or, sets values
        /// to this setup by specifying the package byte array. When you set a null value to this
        /// property, the setup isn't affected by the set operation, even though no exception is thrown.
        /// </summary>
        /// <exception cref="Agilent.B1500.Transport.ServiceInterface.InvalidPackageImageException"></exception>
        public byte[] PackageIO
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Serializes the current setup state into a fresh array on every get.
                    WritePackageImage(stream);
                    return stream.ToArray();
                }
            }
            set
            {
                // A null package is ignored, so the setup keeps its current values.
                if (value == null) { return; }
                using (MemoryStream stream = new MemoryStream(value))
                {
                    ReadPackageImage(stream);
                }
            }
        }

        [XmlIgnore()]
        public override Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding AutoAnalysisBinding
        {
            // Auto analysis binding is not offered by this setup. It always reads as null, and any
            // value set is discarded.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Create a clone object of the IvListSweepTestSetup type.
        /// </summary>
        /// <returns>A new clone object.</returns>
        /// <stereotype>creational</stereotype>
        public override object Clone()
        {
            return new IvListSweepTestSetup(this);
        }

        public override void Preset()
        {
            //
            // Any before preset-ting preparation, hook it up in here.
            //
            base.Preset();

            // The base preset runs first, then the function is preset against the global context.
            function.Preset(Setup.GlobalContext);
        }

        /// <summary>
        /// Evaluate the executing context with identifier text(s) assigned by users.
        /// It will update the setup respectively.
        /// </summary>
        /// <arg name="context">The executing context.</arg>
        public override void Evaluate(IScriptContext context)
        {
            // Channels are assigned from the script context before the function evaluates, so the
            // function sees the assigned channels.
            channelDefinition.Define(function).AssignChannels(context);

            function.Evaluate(context);

            this.output.Evaluate(context);
        }

        /// <summary>
        /// Apply a transport object to the setup bound. It will exchange necessary information
        /// with function module.
        /// </summary>
        /// <param name="x">The transport.</param>
        /// <exception cref="Agilent.B1500.Transport.ServiceInterface.PackageImportFailureException">
        /// If there is error in Import method.
        /// </exception>
        public override void Import(Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull(package);
            try
            {

                IParameterPack paramPack = package.CreateTestParameterPack();

                IvListSweepScriptFunction sweepFunction = this.function;

                // Some of Unpack() must be called before the rest of them.
                // Otherwise, channel configuration crashes since global variables
                // related to the channel configuration remain as default values.
                channelDefinition.Define(sweepFunction).Unpack(paramPack);

                // Bypass channel unit validation.
                // It is validated separately w/SMU & SPGU inspection.
                using (IvListSweepChannelUnitBypass bypass = new IvListSweepChannelUnitBypass(this.channelDefinition))
                {
                    // The same bypass translation is applied to both the port unit key and the
                    // monitor unit key while the function unpacks.
                    TranslationSet translation = new TranslationSet();
                    translation.Add("Measurement.Port.Unit", bypass.Translation);
                    translation.Add("Measurement.Monitor.Unit", bypass.Translation);
                    sweepFunction.Unpack(paramPack, translation);
                }

                // Syncronizes setup Port Scripts to reflect setup.
                this.channelDefinition.SyncPortScripts();

                // Data processing, output and auto analysis are unpacked only after the channels
                // and the function are in place.
                this.dataProcessDefinition.Unpack(paramPack);
                this.output.Unpack(paramPack);

                this.autoAnalysis.Bound.Unpack(paramPack, "AutoAnalysis");
            }
            catch (Agilent.B1500.Nls.NlsException e)
            {
                // Only NlsException and SystemException are wrapped with the package name. Any
                // other exception propagates unchanged.
                throw new PackageImportFailureException(package.Name, e);
            }
            catch (SystemException e)
            {
                throw new PackageImportFailureException(package.Name, e);
            }
        }

        /// <summary>
        /// Format a transport object from the IvListSweepTestSetup setup bound. If this object
        /// is not in a valid state, an exception will be thrown.
        /// </summary>
        /// <param name="x">A generated transport object.</param>
        public override void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            package = new Agilent.B1500.Transport.PrimitiveTestSetup(IvListSweepTestProfile.Name);

            {
                IParameterPack paramPack = package.CreateTestParameterPack();

                // Channels are assigned before anything is packed, so the package records the
                // current assignment. An invalid channel setup throws from here.
                this.channelDefinition.Define(function).AssignChannels();
                this.channelDefinition.Pack(paramPack);
                this.function.Pack(paramPack);
                this.dataProcessDefinition.Pack(paramPack);
                this.output.Pack(paramPack);
                this.autoAnalysis.Bound.Pack(paramPack, "AutoAnalysis");
            }
        }

        public override ResourceLabelTable CreateResourceLabels()
        {
            ResourceLabelTable table = new ResourceLabelTable();
            // The labels of every channel are pooled into one table.
            for (int i = 0; i < channelDefinition.Count; i++)
            {
                channelDefinition[i].PoolResourceLabel(table);
            }
            return table;
        }

        protected override void OnSave()
        {
            base.OnSave();
            try
            {
                // A ChannelDefinitionException is swallowed so that saving still completes when
                // the channels cannot be assigned.
                this.channelDefinition.AssignChannels();
            }
            catch (ChannelDefinitionException)
            {
            }
        }

        protected override void AssignChannels()
        {
            this.channelDefinition.AssignChannels();
        }

        protected override TestDataStream CreateTestDataStream()
        {
            IvListSweepScriptFunction primFunction = this.function;

            // The stream is sized by the primary sweep point count.
            TestDataStream stream = new TestDataStream(primFunction.GetData(), function.Sweep.Primary.Count);
            return stream;
        }

        /// <summary>
        /// This shared placeholder fills sample positions the chunk does not contain. It is marked
        /// invalid.
        /// </summary>
        static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble(Double.NaN, new InvalidValidityQualifier());

        protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask)
        {
            IvListSweepScriptFunction primFunction = this.function;

            int primCount = primFunction.Sweep.Primary.Count;
            // With the secondary sweep disabled, the data forms a single row.
            int secondaryCount = primFunction.Sweep.Secondary.Sweep.Enabled ? primFunction.Sweep.Secondary.Sweep.Count : 1;

            for (int d = 0; d < chunk.Data.Count; d++)
            {
                DatumDescriptor datumDescriptor = chunk.Data[d];

                if (mask.IndexOf(datumDescriptor) >= 0)
                {
                    // Skip descriptors in data mask
                    continue;
                }

                // Samples are laid out row by row, one row per secondary step. For example, with
                // primCount 3 and secondaryCount 2, row 1 column 2 is sample 1*3+2 = 5, and a
                // chunk holding only 4 samples gets nan for indices 4 and 5.
                IQualifiedDouble[][] a2dVariable = new IQualifiedDouble[secondaryCount][];

                int samplesLength = chunk.DataSamples.Length;
                for (int i = 0; i < a2dVariable.Length; i++)
                {
                    IQualifiedDouble[] a1dVariable = a2dVariable[i] = new IQualifiedDouble[primCount];
                    for (int j = 0; j < a1dVariable.Length; j++)
                    {
                        int sampleIndex = i * primCount + j;
                        // The index d selects this datum's column within each sample.
                        a1dVariable[j] = sampleIndex < samplesLength ? chunk.DataSamples[sampleIndex][d] : nan;
                    }
                }
                VectorDataType container = new VectorDataType(new QualifiedDoubleVectorCollection(a2dVariable));
                this.internalContext.Add(new Constant(datumDescriptor.Name, container));

                AddNamedVector(datumDescriptor, container);
            }
        }

        /// <summary>
        /// Extracts a setup info from the own instance.
        /// </summary>
        /// <param name="info"></param>
        public override void GetSetupInfo(ref SetupInfo info)
        {
            // Only the first source's list supplies Var2Values. It must hold at least Count
            // values.
            SmuSecondaryListSweepSetup sweep = this.Function.Sweep.Secondary.Sweep;
            if (sweep.Enabled)
            {
                info.Var2Name = sweep.DatumName;
                double[] buf = new double[sweep.Count];
                for (int i = 0; i < buf.Length; i++)
                {
                    buf[i] = sweep.Sources[0][i];
                }
                info.Var2Values = buf;
            }
            else
            {
                // Var2Name is left untouched when the secondary sweep is disabled.
                info.Var2Values = null;
            }
        }
    }
}
