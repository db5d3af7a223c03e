/*
 * Assembles an IV sweep measurement function from ten script parts (port, sweep source, bias,
 * pulse, monitor, timing, ADC, wait, SPGU and selector relay) and forwards evaluation, packing and
 * unpacking to each part in a fixed order. Typed properties cast the parts held by the base back
 * to their script classes. ChunkIO exposes the parts together as one serializable Chunk, so XML
 * can replace them selectively. CreateMinimum builds a default function from the SMUs the
 * configuration offers and wires up to four of them into port, bias and primary sweep.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Attrib=Agilent.B1500.Library.FunctionModuleAttribute;
using PpData=Agilent.B1500.Library.ServiceInterface.PrivateProfile;
using Agilent.B1500.Transport;
using Th=Agilent.B1500.Library.Throw;
using SmuModes=Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuOutputModeDescriptor;
using Global=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
  {
  [System.Xml.Serialization.XmlRoot("IvSweepScriptFunction", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
  [Guid("781132C0-AA7C-437b-9825-455DA43D4DA3")]
  [Attrib(typeof(CodeModule), typeof(DataModule), typeof(PpData), ModificationControl= false)]
  public class IvSweepScriptFunction: IvSweepSetupFunctionBase, IIvSweepScriptFunction
    {
    public static IvSweepScriptFunction CreateMinimum(ISetupContext context)
      {
      Th.ForNull(context);
      return FabricateMinimum(context);
      }
    public IvSweepScriptFunction(): this(Global.GlobalContext) {}
    /// <summary>
    /// The typed properties below cast each part back to the class created here, so giving a part
    /// another class would make its getter throw InvalidCastException.
    /// </summary>
    public IvSweepScriptFunction(ISetupContext context):base(context,
      new MultiChannelPortScript(),
      new IvSweepSourceScript(),
      new MultiChannelBiasScript(),
      new SmuIvPulseScript(),
      new IvSweepMonitorScript(),
      new IvSweepTimingScript(),
      new AdcScript(),
      new WaitTimeScript(),
      new MultiChannelSpguScript(),
      new SelectorSemiconductorRelayScript())
      {}
    protected IvSweepScriptFunction(IvSweepScriptFunction x): base(x) {}

    /// <summary>
    /// Getting builds a Chunk that refers to the current parts; setting replaces only the parts the
    /// chunk supplies.
    /// </summary>
    public Chunk ChunkIO {get {return GetChunk();} set {SetChunk(value);}}

    [XmlIgnore()]
    IMultiChannelPortScript IIvSweepScriptFunction.Port {get {return Port;}}
    [XmlIgnore()]
    public new MultiChannelPortScript Port {get {return (MultiChannelPortScript)base.Port;}}

    [XmlIgnore()]
    IIvSweepSourceScript IIvSweepScriptFunction.Sweep {get {return Sweep;}}
    [XmlIgnore()]
    public new IvSweepSourceScript Sweep {get {return (IvSweepSourceScript)base.Sweep;}}

    [XmlIgnore()]
    IMultiChannelBiasScript IIvSweepScriptFunction.Bias {get {return Bias;}}
    [XmlIgnore()]
    public new MultiChannelBiasScript Bias {get {return (MultiChannelBiasScript)base.Bias;}}

    [XmlIgnore()]
    ISmuIvPulseScript IIvSweepScriptFunction.Pulse {get {return Pulse;}}
    [XmlIgnore()]
    public new SmuIvPulseScript Pulse {get {return (SmuIvPulseScript)base.Pulse;}}

    [XmlIgnore()]
    IIvSweepMonitorScript IIvSweepScriptFunction.Monitor {get {return Monitor;}}
    [XmlIgnore()]
    public new IvSweepMonitorScript Monitor {get {return (IvSweepMonitorScript)base.Monitor;}}

    [XmlIgnore()]
    IIvSweepTimingScript IIvSweepScriptFunction.Timing {get {return Timing;}}
    [XmlIgnore()]
    public new IvSweepTimingScript Timing {get {return (IvSweepTimingScript)base.Timing;}}

    [XmlIgnore()]
    IAdcScript IIvSweepScriptFunction.Adc {get {return Adc;}}
    [XmlIgnore()]
    public new AdcScript Adc {get {return (AdcScript)base.Adc;}}

    [XmlIgnore()]
    IWaitTimeScript IIvSweepScriptFunction.Wait {get {return Wait;}}
    [XmlIgnore()]
    public new WaitTimeScript Wait {get {return (WaitTimeScript)base.Wait;}}

    [XmlIgnore()]
    ISelectorSemiconductorRelayScript IIvSweepScriptFunction.SelectorRelay {get {return SelectorRelay;}}
    [XmlIgnore()]
    public new SelectorSemiconductorRelayScript SelectorRelay {get {return (SelectorSemiconductorRelayScript)base.SelectorRelay;}}

    [XmlIgnore()]
    IMultiChannelSpguScript IIvSweepScriptFunction.Spgu {get {return Spgu;}}
    [XmlIgnore()]
    public new MultiChannelSpguScript Spgu {get {return (MultiChannelSpguScript)base.Spgu;}}

    public override object Clone() {return new IvSweepScriptFunction(this);}
    public void Inspect()
      {
      }
    /// <summary>
    /// Adc is evaluated before Timing here, while Pack and Unpack handle Timing before Adc and Spgu
    /// before SelectorRelay.
    /// </summary>
    public void Evaluate(IScriptContext context)
      {
      Th.ForNull(context);
      Port.Evaluate(context);
      Sweep.Evaluate(context);
      Bias.Evaluate(context);
      Pulse.Evaluate(context);
      Monitor.Evaluate(context);
      Adc.Evaluate(context);
      Timing.Evaluate(context);
      Wait.Evaluate(context);
      SelectorRelay.Evaluate(context);
      Spgu.Evaluate(context);
      }
    public void Pack(IParameterPack package)
      {
      Port.Pack(package);
      Sweep.Pack(package);
      Bias.Pack(package);
      Pulse.Pack(package);
      Monitor.Pack(package);
      Timing.Pack(package);
      Adc.Pack(package);
      Wait.Pack(package);
      Spgu.Pack(package);
      SelectorRelay.Pack(package);
      }
    public void Unpack(IParameterPack package) {Unpack(package, new TranslationSet());}
    /// <summary>
    /// Follows Pack's order; only Port and Monitor receive the translations, and the other parts
    /// unpack without them.
    /// </summary>
    public void Unpack(IParameterPack package, TranslationSet translations)
      {
      Port.Unpack(package, translations);
      Sweep.Unpack(package);
      Bias.Unpack(package);
      Pulse.Unpack(package);
      Monitor.Unpack(package, translations);
      Timing.Unpack(package);
      Adc.Unpack(package);
      Wait.Unpack(package);
      Spgu.Unpack(package);
      SelectorRelay.Unpack(package);
      }
    private Chunk GetChunk()
      {
      var chunk= new Chunk();
      // Casts the base's part fields to their script classes; the chunk refers to the same part
      // objects and does not copy them.
      chunk.Port= (MultiChannelPortScript)port;
      chunk.Sweep= (IvSweepSourceScript)sweep;
      chunk.Bias= (MultiChannelBiasScript)bias;
      chunk.Pulse= (SmuIvPulseScript)pulse;
      chunk.Monitor= (IvSweepMonitorScript)monitor;
      chunk.Timing= (IvSweepTimingScript)timing;
      chunk.Adc= (AdcScript)adc;
      chunk.Wait= (WaitTimeScript)wait;
      chunk.Spgu= (MultiChannelSpguScript)spgu;
      chunk.SelectorRelay= (SelectorSemiconductorRelayScript)selectorRelay;
      return chunk;
      }
    private void SetChunk(Chunk chunk)
      {
      Th.ForNull(chunk);
      // A null member leaves the current part in place, so a chunk can replace any subset of
      // parts.
      if(chunk.Port!=null) port= chunk.Port;
      if(chunk.Sweep!=null) sweep= chunk.Sweep;
      if(chunk.Bias!=null) bias= chunk.Bias;
      if(chunk.Pulse!=null) pulse= chunk.Pulse;
      if(chunk.Monitor!=null) monitor= chunk.Monitor;
      if(chunk.Timing!=null) timing= chunk.Timing;
      if(chunk.Adc!=null) adc= chunk.Adc;
      if(chunk.Wait!=null) wait= chunk.Wait;
      if(chunk.Spgu!=null)
        {
        spgu= chunk.Spgu;
        // Bias is assigned above before SPGU is updated and aligned against it, so a chunk
        // carrying both uses its own bias.
        spgu.UpdateUnit(bias);
        spgu.Align(bias);
        }
      if(chunk.SelectorRelay!=null)
        {
        selectorRelay= chunk.SelectorRelay;
        }
      // Runs even when the chunk has no SPGU, associating the trigger with whichever SPGU is now
      // current.
      spguTrigger.Associate(spgu);
      }
    private static IvSweepScriptFunction FabricateMinimum(ISetupContext context)
      {
      // Only SMUs that pass the filter for IvSweepSmuChannelAssignment.OpMode.Set are considered,
      // and at most the first four are used.
      var smu= SmuOutputModeFilter.Filter(context.Configuration.Map.GetSmuDescriptors(), IvSweepSmuChannelAssignment.OpMode.Set);
      var set= new IvSweepScriptFunction(context);
      // Each SMU is inserted at the front of the port sequence, from the fourth down to the first,
      // so the port ends up in SMU order. Example with four SMUs: port becomes [s1, s2, s3, s4],
      // bias entries are added for s4 (Common mode), then for s3 and s2 (V mode), and s1 drives
      // the primary sweep.
      if(smu.Count>3)
        {
        var smu4= smu[3];
        set.Port.Sequence.Insert(0, smu4);
        var bias4r= set.Bias.Sequence.Add(smu4) as SmuIvBiasSetup;
        // The cast yields null when the bias sequence returns something other than SmuIvBiasSetup,
        // and fabrication is then skipped.
        if(bias4r!=null) SmuIvBiasSetupFabricator.Fabricate(bias4r, SmuModes.Common, smu4.Qualifier.OutputModes);
        }
      // Counting down inserts the third SMU before the second, which keeps ascending order at the
      // front.
      for(var i= 2; i>=1; --i)
        {
        if(i<smu.Count)
          {
          var smu2or3= smu[i];
          set.Port.Sequence.Insert(0, smu2or3);
          var bias2or3r= set.Bias.Sequence.Add(smu2or3) as SmuIvBiasSetup;
          if(bias2or3r!=null) SmuIvBiasSetupFabricator.Fabricate(bias2or3r, SmuModes.V, smu2or3.Qualifier.OutputModes);
          }
        }
      if(smu.Count>0)
        {
        var smu1= smu[0];
        set.Port.Sequence.Insert(0, smu1);
        var sweep1= set.Sweep.Primary;
        // Asks for a voltage sweep and falls back to the first mode the SMU lists.
        Fabricate(sweep1, SmuModes.V, smu1.Qualifier.OutputModes);
        sweep1.Sweep.SmuDscr= smu1;
        }
      // With no usable SMU, a virtual descriptor gets a plain voltage sweep, so the function still
      // has a primary sweep channel.
      if(smu.Count==0)
        {
        var lowerLeft= SmuDescriptor.CreateVirtual(1);
        set.Port.Sequence.Insert(0, lowerLeft);
        var sweep1= set.Sweep.Primary;
        sweep1.Sweep= sweep1.VSweep;
        sweep1.Sweep.SmuDscr= lowerLeft;
        }
      return set;
      }
    /// <summary>
    /// Keeps the requested mode when the SMU offers it or lists no modes, and otherwise takes the
    /// first listed mode. Example: requesting V with modes [I, IPulse] picks I, which selects the
    /// current sweep.
    /// </summary>
    private static void Fabricate(PrimaryIvSweepSetup setup, Agilent.B1500.DataModels.IDescriptor mode, Agilent.B1500.DataModels.IDescriptorSet modes) {Fabricate(setup, modes.Contains(mode) || modes.Count<1? mode: modes[0]);}
    private static void Fabricate(PrimaryIvSweepSetup setup, Agilent.B1500.DataModels.IDescriptor mode)
      {
      if(mode==SmuModes.I) setup.Sweep= setup.ISweep;
      else if(mode==SmuModes.IPulse)
        {
        setup.Sweep= setup.ISweep;
        setup.Sweep.PrimaryPulsed= true;
        }
      else if(mode==SmuModes.VPulse)
        {
        setup.Sweep= setup.VSweep;
        setup.Sweep.PrimaryPulsed= true;
        }
      else setup.Sweep= setup.VSweep;
      }
    /// <summary>
    /// Binding for this function; Bound casts the base's bound target back to
    /// IvSweepScriptFunction.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Binding", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.IvSweepScriptFunction")]
    public new class Binding: IvSweepSetupFunctionBase.Binding
      {
      public Binding() {}
      public Binding(IvSweepScriptFunction target): base(target) {}
      protected Binding(Binding x): base(x) {}
      public new IvSweepScriptFunction Bound {get {return (IvSweepScriptFunction)base.Bound;}}
      public override MeasurementFunction.Binding Clone() {return new Binding(this);}
      }
    /// <summary>
    /// Serializable holder of the ten parts used by ChunkIO; a field left null keeps the function's
    /// existing part when the chunk is set.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Chunk", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.IvSweepScriptFunction")]
    public class Chunk
      {
      public MultiChannelPortScript Port;
      public IvSweepSourceScript Sweep;
      public MultiChannelBiasScript Bias;
      public SmuIvPulseScript Pulse;
      public IvSweepMonitorScript Monitor;
      public IvSweepTimingScript Timing;
      public AdcScript Adc;
      public WaitTimeScript Wait;
      public MultiChannelSpguScript Spgu;
      public SelectorSemiconductorRelayScript SelectorRelay;
      }
    }
  }
