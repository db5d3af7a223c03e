/*
 * Holds the editable setup of a multi-channel I/V sweep: a bound script function for the sweep and
 * a channel definition for its channels. The channel definition is re-bound to the current
 * function through Define whenever it is reached, since FunctionBinding can replace the function.
 * Import and Export move everything through a parameter pack: channels, then function, then data
 * process, output and auto analysis. After a run, measured samples are reshaped into one vector
 * per datum and published in the internal script context.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using C=Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using DM=Agilent.B1500.DataModels;
using A=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using AF=Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Library;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using ThisInterface=Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepTestSetup;
using SF=Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest {
  #pragma warning disable 1591
  [ FunctionModule( typeof( CodeModule ), typeof( DataModule ), typeof( PrivateProfile ), ModificationControl=false ), Guid( "BA9F20D3-CA0C-4ea8-BCEC-34513CBC2167" ),
    XmlRoot( "MultiChannelIvSweepTestSetup", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest" ) ]
  #pragma warning restore 1591
  public class MultiChannelIvSweepTestSetup: PrimitiveTestSetup, ThisInterface {
    /// <summary>
    /// Wrapper whose Bound member is the live sweep function; replaced whole by the FunctionBinding
    /// setter.
    /// </summary>
    private MultiChannelIvSweepScriptFunction.Binding function;
    /// <summary>
    /// Channel list of this setup; its unit bypass and optional data symbol definition are reached
    /// through it.
    /// </summary>
    private MultiChannelIvSweepChannelDefinition channelDefinition;

    public MultiChannelIvSweepTestSetup()  // Necessary for serialization
     : base( new MultiChannelIvSweepTestSetupProfile() ) {
      function=
        new MultiChannelIvSweepScriptFunction.Binding(
          new MultiChannelIvSweepScriptFunction( A.Setup.GlobalContext ) );
      channelDefinition=new MultiChannelIvSweepChannelDefinition(
        A.Setup.GlobalContext, function.Bound );
    }

    public MultiChannelIvSweepTestSetup( A.ISetupContext context )
     : base( new MultiChannelIvSweepTestSetupProfile() ) {
      Throw.ForNull( context );
      function=
        new MultiChannelIvSweepScriptFunction.Binding(
          MultiChannelIvSweepScriptFunction.CreateMinimum( context ) );
      channelDefinition=new MultiChannelIvSweepChannelDefinition(
        context, function.Bound );
    }

    public MultiChannelIvSweepTestSetup( MultiChannelIvSweepTestSetup x )
     : base( x ) {
      function=
        new MultiChannelIvSweepScriptFunction.Binding(
          (MultiChannelIvSweepScriptFunction) x.function.Bound.Clone() );
      channelDefinition=(MultiChannelIvSweepChannelDefinition)
        x.channelDefinition.Clone();
      // The cloned definition is re-bound to the cloned function so it does not point at the
      // source's function.
      channelDefinition.Define( function.Bound );
    }

    [ XmlIgnore ]
    ServiceInterface.IMultiChannelIvSweepScriptFunction ThisInterface.Function {
      get { return function.Bound; }
    }

    [ XmlIgnore ]
    public MultiChannelIvSweepScriptFunction Function {
      get { return function.Bound; }
    }

    public MultiChannelIvSweepScriptFunction.Binding FunctionBinding {
      get { return function; }
      set { Throw.ForNotBindable( value );  function=value; }
    }

    [ XmlIgnore ]
    ServiceInterface.IMultiChannelIvSweepChannelDefinition ThisInterface.ChannelDefinition {
      // Re-binds the channel definition to the current function on every read.
      get { return channelDefinition.Define( function.Bound ); }
    }

    [ XmlIgnore ]
    public MultiChannelIvSweepChannelDefinition ChannelDefinition {
      get { return channelDefinition.Define( function.Bound ); }
    }

    [ XmlIgnore ]
    ServiceInterface.IOptionalDataSymbolDefinition ThisInterface.OptionalDataSymbolDefinition {
      get { return channelDefinition.OptDataSymDef; }
    }

    public MultiChannelIvSweepOptionalDataSymbolDefinition OptDataSymDefIO {
      get { return channelDefinition.OptDataSymDef; }
      set { channelDefinition.OptDataSymDef=value; }
    }

    public DataProcessDefinition DataProcessDefinitionIO {
      get { return dataProcessDefinition; }
      // Stores a clone, so later changes to the passed object do not reach this setup.
      set { dataProcessDefinition=(DataProcessDefinition) Verify.NotNull( value ).Clone(); }
    }

    public OutputDefinition OutputIO {
      get { return output; }
      set { output=(OutputDefinition) Verify.NotNull( value ).Clone(); }
    }

    protected override SF.IMeasurementFunction BoundFunction {
      get { return function.Bound; }
    }

    public override object Clone() {
      return new MultiChannelIvSweepTestSetup( this );
    }

    public override void Preset() {
      base.Preset();
      function.Bound.Preset( A.Setup.GlobalContext );
    }

    public override void Evaluate( IScriptContext context ) {
      var func=function.Bound;
      // Channels are assigned with the script context before the function is evaluated, and output
      // is evaluated last.
      channelDefinition.Define( func ).AssignChannels( context );
      func.Evaluate( context );

      output.Evaluate( context );
    }

    // Throws ArgumentException:
    //    Only when not write protected
    //  If not necessary, use (ThisInterface)this instead.
    public override void Import( Transport.PrimitiveTestSetup package ) {
      Throw.ForNull( package );
      try {
        IParameterPack par=package.CreateTestParameterPack();
        var func=function.Bound;

        // Channels are unpacked first so their units exist before the function's parameters refer
        // to them.
        channelDefinition.Define( func ).Unpack( par );
        using ( var bypass=new MultiChannelIvSweepChannelUnitBypass( channelDefinition ) ) {
          TranslationSet trans=new TranslationSet();
          trans.Add( "Measurement.Port.Unit", bypass.Translation );
          trans.Add( "Measurement.Monitor.Unit", bypass.Translation );
          // While the bypass is open, port and monitor unit parameters are read through its
          // translation; channels are assigned before the function is unpacked.
          channelDefinition.AssignChannels();
          func.Unpack( par, trans );
        }
        // After the bypass is disposed, the channels' units are written back to their ports.
        channelDefinition.SyncPortScripts();

        dataProcessDefinition.Unpack( par );

        output.Unpack( par );

        autoAnalysis.Bound.Unpack( par, "AutoAnalysis" );
      } catch(Nls.NlsException x) {
        throw new PackageImportFailureException( package.Name, x );
      } catch (SystemException x) {
        throw new PackageImportFailureException( package.Name, x );
      }
    }

    public override void Export( out Transport.PrimitiveTestSetup package ) {
      package=new Transport.PrimitiveTestSetup( MultiChannelIvSweepTestProfile.Name );
      IParameterPack par=package.CreateTestParameterPack();
      var func=function.Bound;

      // Channels are assigned before packing so the pack reflects the current function.
      channelDefinition.Define( func ).AssignChannels();
      channelDefinition.Pack( par );

      func.Pack( par );

      dataProcessDefinition.Pack( par );
      output.Pack( par );

      autoAnalysis.Bound.Pack( par, "AutoAnalysis" );
    }

    public override C.ResourceLabelTable CreateResourceLabels() {
      C.ResourceLabelTable table=new C.ResourceLabelTable();

      // All channels add their labels into one shared table.
      for ( int i=0; i<this.channelDefinition.Count; i++ )
        this.channelDefinition[i].PoolResourceLabel( table );

      return table;
    }

    // Throws ReadOnlyException:
    //  IsReadOnly is true.
    protected override void OnSave() {
      base.OnSave();

      try {
        channelDefinition.AssignChannels();
      } catch ( ServiceInterface.ChannelDefinitionException ) {  // Neglect out(abort, hbias) conditions do not apply
      }
    }

    protected override void AssignChannels() {
      channelDefinition.AssignChannels();
    }

    protected override TestDataStream CreateTestDataStream() {
      var func=function.Bound;
      return new TestDataStream(
        func.GetData(),
        func.Sweep.Primary.SampleCount );
    }

    protected override void AddChannelDataToInternalContext(
      TestDataChunk chunk, DM.DatumDescriptorSet mask
    ) {
      var func=function.Bound;
      var sweep=func.Sweep;
      var priSamples=sweep.Primary.SampleCount;
      // A disabled secondary sweep counts as one row.
      var secSamples=sweep.Secondary.Sweep.Enabled? sweep.Secondary.Sweep.Count: 1;
      var priVarNames=new StringCollection();
      for ( int i=0; i<sweep.Primary.Sequence.Count; i++ )
        priVarNames.Add( sweep.Primary.Sequence[i].Sweep.DatumName );

      for(int i=0; i<chunk.Data.Count; i++ ) {
        var d=chunk.Data[i];
        // Data in the mask are skipped and get no vector.
        if ( mask.IndexOf( d )>=0 )
          continue;

        var arr=new DM.IQualifiedDouble[secSamples][];
        int n=chunk.DataSamples.Length;
        for ( int j=0; j<arr.Length; j++ ) {
          var a=arr[j]=new DM.IQualifiedDouble[priSamples];
          for ( int k=0; k<a.Length; k++ ) {
            // Samples are laid out row by row; with priSamples 3 and secSamples 2, sample p=4 goes
            // to arr[1][1], and if the chunk holds only 4 samples, p=4 and p=5 get nan.
            var p=j*priSamples+k;
            a[k]=p<n? chunk.DataSamples[p][i]: nan;
          }
        }

        Scripting.VectorDataType v=new Scripting.VectorDataType(
          new DM.QualifiedDoubleVectorCollection( arr )  );

        // Each vector is added under the datum's name to the internal context and also through
        // AddNamedVector.
        internalContext.Add( new Scripting.Constant( d.Name, v )  );
        AddNamedVector( d, v );
      }
    }

    protected override IList<string> Summarize() {
      return MultiChannelIvSweepTestSetupSummary.Summarize((AF.MultiChannelIvSweepSetupFunctionBase) function.Bound);
    }

    public override void GetSetupInfo( ref DM.SetupInfo info ) {
      var func=function.Bound;

      // Start, step width and step count are copied even when the secondary sweep is disabled; the
      // cast requires an SMU secondary sweep setup.
      info.Var2Start=func.Sweep.Secondary.Sweep.Start.Value;
      info.Var2StepWidth=func.Sweep.Secondary.Sweep.StepWidth.Value;
      info.Var2StepCount=(int)((A.SmuSecondarySweepSetup) func.Sweep.Secondary.Sweep).StepCount.Value;
      var ss=this.Function.Sweep.Secondary.Sweep;
      if ( ss.Enabled ) {
        info.Var2Name=ss.DatumName;
        double[] v=new double[info.Var2StepCount];
        v[0]=info.Var2Start;
        // Values step up from the start, e.g. start 0, width 0.5 and count 3 give 0, 0.5 and 1.0.
        for ( int i=1; i<v.Length; i++ )
          v[i]=v[i-1]+info.Var2StepWidth;
        info.Var2Values=v;
      } else
        info.Var2Values=null;
    }

    /// <summary>
    /// Shared filler for missing samples: NaN marked with an invalid validity qualifier.
    /// </summary>
    static readonly DM.IQualifiedDouble nan=new DM.FullScaleQualifiedDouble(
      double.NaN, new DM.InvalidValidityQualifier()  );
  } // class MultiChannelIvSweepTestSetup
} // namespace Agilent.B1500.Test.Methods.PrimitiveTest
