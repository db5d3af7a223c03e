/*
 * Defines the SPGU control task as a primitive test setup. It owns a script function holding the
 * SPGU parts and a channel definition built over that function, and keeps the two in step. Most
 * operations first call channelDefinition.Define(function) so the definition refers to the current
 * function before channels are assigned, packed or unpacked. Evaluate assigns channels, evaluates
 * the function's scripts, rebuilds the progress graph and list from the monitor flags, and then
 * evaluates the output. Import and Export move the channel definition and the function through a
 * transport parameter pack, and measured chunks become named vector constants for later scripts.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Nls;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// task configuration for SPGU Control
    /// </summary>
    [XmlRoot( "SpguControlTestSetup", Namespace = @"Agilent.B1500.Test.Methods.PrimitiveTest" ), Guid( "B9B7226A-F7A0-4ee4-9547-E1B083772EDC" ), FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( Agilent.B1500.Library.ServiceInterface.PrivateProfile ), ModificationControl = false )]
    public class SpguControlTestSetup : PrimitiveTestSetup, ISpguControlTestSetup
    {
        /// <remarks>
        /// must provide full quantity of Guid attribute to comply COM interface requirement
        /// </remarks>

        private const string ProgressName = "Progress";
        /// <summary>
        /// Owned by this setup and replaced by a clone in the clone constructor. The channel steps
        /// and display steps all read from it.
        /// </summary>
        private SpguControlScriptFunction function;
        /// <summary>
        /// Must refer to the current function, which is why Define(function) is called before it is
        /// used.
        /// </summary>
        private SpguControlChannelDefinition channelDefinition;

        /// <summary>
        /// Filler sample with an invalid qualifier. It is used when a chunk has no samples, so each
        /// vector still has one element.
        /// </summary>
        private static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble( double.NaN, new InvalidValidityQualifier() );

        /// <summary>
        /// a constructor
        /// </summary>
        public SpguControlTestSetup()
            : base( new SpguControlTestSetupProfile() )
        {
            // Builds the function with only the parts its constructor supplies. The first SPGU
            // port and pulse bias that CreateMinimum adds are missing; this form is the one Import
            // fills.
            function = new SpguControlScriptFunction( Setup.GlobalContext );
            channelDefinition = new SpguControlChannelDefinition( Setup.GlobalContext, function );
        }

        /// <summary>
        /// a constructor for initialization
        /// </summary>
        public SpguControlTestSetup( ISetupContext context )
            : base( new SpguControlTestSetupProfile() )
        {
            Throw.ForNull( context );

            // CreateMinimum seeds the first SPGU in the context's port map, or a virtual SPGU,
            // with the bias switched to the pulse bias.
            function = SpguControlScriptFunction.CreateMinimum( context );
            channelDefinition = new SpguControlChannelDefinition( context, function );
        }

        /// <summary>
        /// a clone constructor
        /// </summary>
        protected SpguControlTestSetup( SpguControlTestSetup x )
            : base( x )
        {
            // Clones the function through MeasurementFunction.Clone. The cloned definition is then
            // bound to that new function, so the clone's channel definition works on the clone's
            // own function.
            function = (SpguControlScriptFunction)((MeasurementFunction)x.function).Clone();
            channelDefinition = (SpguControlChannelDefinition)x.channelDefinition.Clone();
            channelDefinition.Define(function);
        }

        [XmlIgnore]
        ISpguControlScriptFunction ISpguControlTestSetup.Function
        {
            get
            {
                return function;
            }
        }

        /// <summary>
        /// function definition
        /// </summary>
        [XmlIgnore]
        public SpguControlScriptFunction Function
        {
            get
            {
                return function;
            }
        }

        [XmlIgnore]
        ISpguControlChannelDefinition ISpguControlTestSetup.ChannelDefinition
        {
            get
            {
                // Binds the definition to the current function before returning it, so callers
                // going through the interface get the definition tied to this setup's function.
                return channelDefinition.Define( function );
            }
        }

        /// <summary>
        /// Exposes the same function object to the base class.
        /// </summary>
        protected override IMeasurementFunction BoundFunction
        {
            get
            {
                return function;
            }
        }

        /// <summary>
        /// binary setup data of this instance for SDK API
        /// </summary>
        public byte[] PackageIO
        {
            get
            {
                // Each read serializes the current state into a new array through
                // WritePackageImage. The stream is disposed after its contents are copied.
                using ( MemoryStream image = new MemoryStream() )
                {
                    WritePackageImage( image );
                    return image.ToArray();
                }
            }
            set
            {
                // A null array is ignored and leaves the setup unchanged.
                if ( value == null )
                {
                    return;
                }
                using ( MemoryStream image = new MemoryStream( value ) )
                {
                    ReadPackageImage( image );
                }
            }
        }

        [XmlIgnore]
        override public AutoAnalysisSetup.Binding AutoAnalysisBinding
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override object Clone()
        {
            return new SpguControlTestSetup( this );
        }

        public override void Preset()
        {
            // The base is reset first, and then the function parts are preset against the global
            // setup context.
            base.Preset();
            ((MeasurementFunction)function).Preset( Setup.GlobalContext );
        }

        /// <summary>
        /// Evaluate all scripts property, set the evaluated values to this instance
        /// </summary>
        /// <exception cref="InvalidParameterException">Parameter is invalid, or wrong parameters combination</exception>
        /// <exception cref="NonStringScriptException">The script result is not convertible to string</exception>
        /// <exception cref="UnknownVariableException">Script contains an unknown variable</exception>
        /// <exception cref="UnknownFunctionException">Script contains an unknown mathmatical function</exception>
        /// <exception cref="InvalidExpressionException">Script contains an invalid expression or syntax</exception>
        /// <exception cref="NonNumericScriptException">The Script evaluation result is non-numeric value(+INF, -INF, or NaN)</exception>
        public override void Evaluate( IScriptContext context )
        {
            // Channels are assigned before the function's scripts run. The progress display is
            // built afterwards because it reads the evaluated monitor flags and the SPGU duration.
            channelDefinition.Define( function ).AssignChannels( context );

            function.Evaluate( context );

            BuildProgressDisplay();

            // The output is evaluated last, after BuildProgressDisplay has replaced its graph axes
            // and list entries.
            output.Evaluate( context );
        }

        public override void Import( Agilent.B1500.Transport.PrimitiveTestSetup package )
        {
            Throw.ForNull( package );

            try
            {
                IParameterPack image = package.CreateTestParameterPack();
                var function = this.function;

                // The channel definition is read first. The bypass built from it supplies the
                // translation that Port.Unpack applies to the Measurement.Port.Unit name.
                channelDefinition.Define(function).Unpack(image);
                // The bypass lives only while the function is unpacked and is disposed right
                // afterwards.
                using ( var bypass = new SpguControlChannelUnitBypass( channelDefinition ) )
                {
                    function.Unpack( image, new TranslationSet { { "Measurement.Port.Unit", bypass.Translation } } );
                }
                // Port scripts are synchronised with the channel definition once both the
                // definition and the function have been read.
                channelDefinition.SyncPortScripts();
            }
            catch ( NlsException nls )
            {
                // Localized and system exceptions from unpacking are both wrapped together with
                // the package name. Other exception types propagate as they are.
                throw new PackageImportFailureException( package.Name, nls );
            }
            catch ( SystemException se )
            {
                throw new PackageImportFailureException( package.Name, se );
            }
        }

        public override void Export( out Agilent.B1500.Transport.PrimitiveTestSetup package )
        {
            package = new Agilent.B1500.Transport.PrimitiveTestSetup( SpguControlTestProfile.Name );

            IParameterPack image = package.CreateTestParameterPack();

            // Channels are assigned before packing so the written definition matches the
            // function's current ports. The definition is written before the function, in the same
            // order Import reads them.
            channelDefinition.Define(function).AssignChannels();
            channelDefinition.Pack( image );
            function.Pack( image );
        }

        /// <summary>
        /// Collect labeled resources that have been consumed by this setup
        /// </summary>
        /// <returns>All labled resources in this setup</returns>
        public override ResourceLabelTable CreateResourceLabels()
        {
            ResourceLabelTable labels = new ResourceLabelTable();

            // Each channel adds its own resource labels to the shared table.
            for ( int i = 0; i < channelDefinition.Count; i++ )
            {
                channelDefinition[i].PoolResourceLabel( labels );
            }
            return labels;
        }

        /// <summary>
        /// Allow to update resource information before <see cref="TestSetup"/> instance is saved to memory.
        /// </summary>
        protected override void OnSave()
        {
            base.OnSave();

            try
            {
                // A channel definition that cannot be assigned yet does not block saving, because
                // the exception is swallowed.
                channelDefinition.AssignChannels();
            }
            catch ( ChannelDefinitionException )
            {
            }
        }

        /// <summary>
        /// assign channel to channel list
        /// </summary>
        protected override void AssignChannels()
        {
            channelDefinition.AssignChannels();
        }

        /// <summary>
        /// create a instance of <see cref="TestDataStream"/>
        /// </summary>
        protected override TestDataStream CreateTestDataStream()
        {
            // The stream is built from the data descriptors that the function reports.
            return new TestDataStream( ((MeasurementFunction)function).GetData() );
        }

        protected override void AddChannelDataToInternalContext( TestDataChunk chunk, DatumDescriptorSet mask )
        {
            // Turns each unmasked datum into a one-row vector of its column across all samples.
            // For example, with 3 samples, datum i gets DataSamples[0][i], DataSamples[1][i] and
            // DataSamples[2][i]. With 0 samples it gets a single invalid NaN.
            for ( int i = 0; i < chunk.Data.Count; i++ )
            {
                DatumDescriptor datum = chunk.Data[i];
                // Data listed in the mask are skipped and get no vector.
                if ( mask.IndexOf( datum ) >= 0 ) continue;

                IQualifiedDouble[][] raws = new IQualifiedDouble[1][];
                int n = chunk.DataSamples.Length;
                // The length is at least 1, so an empty chunk still yields a one-element vector.
                IQualifiedDouble[] array = raws[0] = new IQualifiedDouble[n > 0 ? n : 1];
                for ( int j = 0; j < array.Length; j++ )
                {
                    array[j] = j < n ? chunk.DataSamples[j][i] : nan;
                }

                var data = new VectorDataType( new QualifiedDoubleVectorCollection( raws ) );
                // The vector is registered under the datum's name, both as a constant in the
                // internal script context and through AddNamedVector.
                internalContext.Add( new Constant( datum.Name, data ) );
                AddNamedVector( datum, data );
            }
        }

        /// <summary>
        /// build progress GUI
        /// </summary>
        private void BuildProgressDisplay()
        {
            BuildProgressGraphDisplay();
            BuildProgressListDisplay();
            // Graph and list are rebuilt before the data process is defined, and both read the
            // monitor flags evaluated just before.
            DefineDataProcess();
        }

        /// <summary>
        /// a utility to support progress monitor graph display
        /// </summary>
        private void BuildProgressGraphDisplay()
        {
            IDataProcessDefinition definition = ((IPrimitiveTestSetup)this).DataProcessDefinition;
            // Removes every operation macro from last to first, so each removal does not shift the
            // entries still to be visited.
            for ( int i = definition.OperationMacros.Count - 1; i >= 0; i-- )
            {
                definition.OperationMacros.Remove( definition.OperationMacros[i] );
            }
            IMacroDefinition macro;

            if ( function.Monitor.GraphEnabled )
            {
                macro = definition.OperationMacros.Add();
                macro.Name = ProgressName;
                macro.Unit = "%";
                // Progress is elapsed time as a percentage of the SPGU duration. With a duration
                // of 0.002 the macro reads 100 * Time/0.002, so a Time of 0.001 gives 50.
                macro.Procedure = string.Format( "100 * Time/{0}", function.Spgu.GetDuration() );
                
                try
                {
                    // A failing inspection is written to the console and does not stop the rest of
                    // the display from being built.
                    definition.Inspect();
                }
                catch ( System.Exception e )
                {
                    Console.WriteLine( e.StackTrace );
                }
            }

            IOutputDefinition output = ((IPrimitiveTestSetup)this).Output;
            IGraphicOutputDefinition graph = output.Graph;
            // Y axes are cleared from the end in the same way before being rebuilt, so repeated
            // evaluations do not pile up axes.
            for ( int i = graph.YAxes.Count - 1; i >= 0; i-- )
            {
                graph.YAxes.Remove( graph.YAxes[i] );
            }

            if ( function.Monitor.GraphEnabled )
            {
                graph.Enabled = true;

                // The X axis plots time from 0 to the SPGU duration, and the Y axis plots progress
                // from 0 to 100.
                IAxisDatumDefinition axis = graph.XAxis;
                DatumDescriptor time = CreateTimeStamp();
                axis.Datum = time;
                axis.LeftBottom = time.Range.MinValue;
                axis.RightTop = time.Range.MaxValue;

                axis = graph.YAxes.Add();
                DatumDescriptor progress = CreateProgress();
                axis.Datum = progress;
                axis.LeftBottom = progress.Range.MinValue;
                axis.RightTop = progress.Range.MaxValue;
            }
            else
            {
                graph.Enabled = false;
            }
            // Inspected after the enabled flag and axes are set, whether the graph is on or off.
            output.Inspect();
        }

        /// <summary>
        /// a utility to support progress monitor list display
        /// </summary>
        private void BuildProgressListDisplay()
        {
            IOutputDefinition output = ((IPrimitiveTestSetup)this).Output;
            // The list is cleared from the end, and it gets a single time entry only when the list
            // flag is set.
            for ( int i = output.List.Count - 1; i >= 0; i-- )
            {
                output.List.Remove( output.List[i] );
            }
            if ( function.Monitor.ListEnabled )
            {
                output.List.Add().Datum = CreateTimeStamp();
            }
        }

        private DatumDescriptor CreateTimeStamp()
        {
            // Spans 0 to the SPGU duration, so the graph's X axis and the list share this range.
            return new DatumDescriptor( "Time", null, PhysicalUnit.Time, new QualifiedDoubleRange( new FullScaleQualifiedDouble( 0.0 ), new FullScaleQualifiedDouble( function.Spgu.GetDuration() ) ) );
        }

        private DatumDescriptor CreateProgress()
        {
            // Uses the same name as the macro defined in BuildProgressGraphDisplay and the fixed 0
            // to 100 range of a percentage.
            return new DatumDescriptor( ProgressName, null, PhysicalUnit.None, new QualifiedDoubleRange( new FullScaleQualifiedDouble( 0.0 ), new FullScaleQualifiedDouble( 100.0 ) ) );
        }
    }
}
