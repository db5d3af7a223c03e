/*
 * Builds a capacitance-voltage sweep setup from ten script parts handed to the base constructor,
 * and exposes each part both through its interface and as its concrete type by casting the base
 * property. FabricateMinimum reads the instrument configuration map and wires one CMU as the
 * primary sweep source plus up to four SMUs as voltage biases into the port and bias sequences.
 * Evaluate, Pack and Unpack forward to every part in a fixed order, with the two ADC parts handled
 * jointly by AdcScriptPacker. ChunkIO moves the part fields in and out of a serializable Chunk.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Transport;
using Agilent.B1500.Scripting;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;

using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  /// <summary>
  /// Measures capacitance-voltage relationship given a set voltage or current bias.
  /// </summary>
  [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile),
    ModificationControl = false)]
  [Guid("F913A40D-15DE-4751-9CBF-8F4775524FED")]
  [XmlRoot("CvSweepScriptFunction",
    Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class CvSweepScriptFunction :
    CvSweepSetupFunctionBase, ICvSweepScriptFunction
  {
    #region Factory methods

    /// <summary>
    /// Creates a minimum setup script based on the given set-up context.
    /// </summary>
    /// <param name="context">The global set-up context.</param>
    public static CvSweepScriptFunction CreateMinimum(
      ISetupContext context)
    {
      // A null context throws here, before FabricateMinimum dereferences context.Configuration
      // without a check of its own.
      Throw.ForNull(context);

      return FabricateMinimum(context);
    }

    /// <summary>
    /// Builds a setup with the first CMU as sweep source and up to four SMUs as
    /// voltage biases. Virtual units are used where none are installed.
    /// </summary>
    private static CvSweepScriptFunction FabricateMinimum(
      ISetupContext context)
    {
      CmuDescriptorSet cmus = context.Configuration.Map.GetCmuDescriptors();
      // Only descriptors from GetScuuIndependentSmuDescriptors that pass the output-mode filter
      // for OpMode.Set count, and this filtered list alone decides how many bias channels are
      // added.
      SmuDescriptorSet smus = SmuOutputModeFilter.Filter(
        context.Configuration.Map.GetScuuIndependentSmuDescriptors(),
        CvSweepSmuChannelAssignment.OpMode.Set);
      CvSweepScriptFunction function = new CvSweepScriptFunction(context);

      // Exactly one of this branch and the next runs, since Count is either positive or zero. Both
      // put the CMU at position 0 of the port sequence and select CmuSweep as the active primary
      // sweep. Only the first CMU is used.
      if (cmus.Count > 0)
      {
        function.Port.Sequence.Insert(0, cmus[0]);
        PrimaryCvSweepSetup primary = function.Sweep.Primary;
        // Assigning CmuSweep to Sweep picks the active sweep variant, and the descriptor is then
        // set on that same object.
        primary.Sweep = primary.CmuSweep;
        primary.CmuSweep.CmuDscr = cmus[0];
      }
      if (cmus.Count == 0)
      {
        // Gives the setup a sweep source even when the map holds no CMU, so the primary sweep is
        // never left without a descriptor.
        CmuDescriptor virtualCmu = CmuDescriptor.CreateVirtual(0);
        function.Port.Sequence.Insert(0, virtualCmu);
        PrimaryCvSweepSetup primary = function.Sweep.Primary;
        primary.Sweep = primary.CmuSweep;
        primary.CmuSweep.CmuDscr = virtualCmu;
      }

      // Counting down from 3 while inserting at position 0 leaves the SMUs in ascending order
      // ahead of the CMU. With two SMUs, indexes 3 and 2 are skipped, smu1 is inserted, then smu0
      // goes before it, giving smu0, smu1, cmu0. SMUs past the fourth are never added.
      for (int index = 3; index >= 0; index--)
      {
        if (index < smus.Count)
        {
          SmuDescriptor smu = smus[index];
          function.Port.Sequence.Insert(0, smu);
          // The as-cast yields null when Add returns another setup type; the fabricator is then
          // skipped, but the port entry inserted above stays.
          SmuIvBiasSetup smuBias = function.Bias.Sequence.Add(smu) as SmuIvBiasSetup;
          if (null != smuBias)
          {
            // The fabricator gets the V output mode together with the unit's own supported output
            // modes from its qualifier.
            SmuIvBiasSetupFabricator.Fabricate(smuBias,
              SmuOutputModeDescriptor.V, smu.Qualifier.OutputModes);
          }
        }
      }
      // The virtual SMU lands at position 0, ahead of the CMU, just like a real one would.
      if (smus.Count == 0)
      {
        SmuDescriptor virtualSmu = SmuDescriptor.CreateVirtual(0);
        function.Port.Sequence.Insert(0, virtualSmu);
        SmuIvBiasSetup smuBias = function.Bias.Sequence.Add(virtualSmu) as SmuIvBiasSetup;
        if (null != smuBias)
        {
          // Selects VBias directly instead of going through SmuIvBiasSetupFabricator, so no
          // output-mode list is involved for the virtual unit.
          smuBias.Bias = smuBias.VBias;
        }
      }

      return function;
    }

    #endregion

    #region Construction and cloning

    /// <summary>
    /// Constructs the function in the global setup context.
    /// </summary>
    public CvSweepScriptFunction() : this(Setup.GlobalContext)
    {}

    /// <summary>
    /// Constructs the function in a user defined setup context.
    /// </summary>
    /// <param name="context">The user defined setup context.</param>
    public CvSweepScriptFunction(ISetupContext context) :
      base(context, new MultiChannelPortScript(), new CvSweepSourceScript(),
      new MultiChannelBiasScript(), new CmuImpedanceModeScript(),
      new CvSweepMonitorScript(), new CvSweepTimingScript(), new CmuAdcScript(),
      new AdcScript(), new WaitTimeScript(), new SelectorSemiconductorRelayScript())
    {
      // empty
    }

    /// <summary>
    /// Used by Clone. How the parts are copied is left entirely to the base copy constructor.
    /// </summary>
    protected CvSweepScriptFunction(CvSweepScriptFunction x) : base(x)
    {
      // empty
    }

    /// <summary>
    /// Gets/Sets the entire stimulus and response state of the setup function.
    /// </summary>
    public Chunk ChunkIO
    {
      // Each read builds a new Chunk whose fields reference the current part objects, not copies
      // of them.
      get { return GetChunk(); }
      set { SetChunk(value); }
    }

    #endregion

    #region IScriptSetup implementation

    /// <summary>
    /// Each explicit interface member forwards to the public new property of the same name. That
    /// property casts the base value to the concrete type given in the public constructor.
    /// XmlIgnore keeps these out of XML, so the parts are serialized through ChunkIO instead.
    /// </summary>
    [XmlIgnore]
    IMultiChannelPortScript ICvSweepScriptFunction.Port
    {
      get { return Port; }
    }

    [XmlIgnore]
    public new MultiChannelPortScript Port
    {
      get { return (MultiChannelPortScript) base.Port; }
    }

    [XmlIgnore]
    ICvSweepSourceScript ICvSweepScriptFunction.Sweep
    {
      get { return Sweep; }
    }

    [XmlIgnore]
    public new CvSweepSourceScript Sweep
    {
      get { return (CvSweepSourceScript) base.Sweep; }
    }

    [XmlIgnore]
    IMultiChannelBiasScript ICvSweepScriptFunction.Bias
    {
      get { return Bias; }
    }

    [XmlIgnore]
    public new MultiChannelBiasScript Bias
    {
      get { return (MultiChannelBiasScript) base.Bias; }
    }

    [XmlIgnore]
    ICmuImpedanceModeScript ICvSweepScriptFunction.ImpedanceMode
    {
      get { return ImpedanceMode; }
    }

    [XmlIgnore]
    public new CmuImpedanceModeScript ImpedanceMode
    {
      get { return (CmuImpedanceModeScript) base.ImpedanceMode; }
    }

    [XmlIgnore]
    ICvSweepMonitorScript ICvSweepScriptFunction.Monitor
    {
      get { return Monitor; }
    }

    [XmlIgnore]
    public new CvSweepMonitorScript Monitor
    {
      get { return (CvSweepMonitorScript) base.Monitor; }
    }

    [XmlIgnore]
    ICvSweepTimingScript ICvSweepScriptFunction.Timing
    {
      get { return Timing; }
    }

    [XmlIgnore]
    public new CvSweepTimingScript Timing
    {
      get { return (CvSweepTimingScript) base.Timing; }
    }

    [XmlIgnore]
    ICmuAdcScript ICvSweepScriptFunction.Adc
    {
      get { return Adc; }
    }

    [XmlIgnore]
    public new CmuAdcScript Adc
    {
      get { return (CmuAdcScript) base.Adc; }
    }

    [XmlIgnore]
    IAdcScript ICvSweepScriptFunction.SmuAdc
    {
      get { return SmuAdc; }
    }

    [XmlIgnore]
    public new AdcScript SmuAdc
    {
      get { return (AdcScript) base.SmuAdc; }
    }

    [XmlIgnore]
    IWaitTimeScript ICvSweepScriptFunction.Wait
    {
      get { return Wait; }
    }

    [XmlIgnore]
    public new WaitTimeScript Wait
    {
      get { return (WaitTimeScript) base.Wait; }
    }

    [XmlIgnore]
    ISelectorSemiconductorRelayScript ICvSweepScriptFunction.SelectorRelay
    {
      get { return SelectorRelay; }
    }

    [XmlIgnore]
    public new SelectorSemiconductorRelayScript SelectorRelay
    {
      get { return (SelectorSemiconductorRelayScript) base.SelectorRelay; }
    }

    /// <summary>
    /// The copy carries whatever state the base copy constructor transfers.
    /// </summary>
    override public object Clone()
    {
      return new CvSweepScriptFunction(this);
    }

    public void Inspect()
    { }

    public void Evaluate(IScriptContext context)
    {
      // The null check runs before any part is touched, so a null context leaves every part
      // unevaluated.
      Throw.ForNull(context);

      // Parts are evaluated in the same order as in Pack.
      Port.Evaluate(context);
      Sweep.Evaluate(context);
      Bias.Evaluate(context);
      ImpedanceMode.Evaluate(context);
      Monitor.Evaluate(context);
      Timing.Evaluate(context);
      Adc.Evaluate(context);
      SmuAdc.Evaluate(context);
      Wait.Evaluate(context);
      SelectorRelay.Evaluate(context);
    }

    #endregion

    #region IPackable implementation

    /// <summary>
    /// Part order here must match Unpack, since both walk the same package.
    /// </summary>
    public void Pack(IParameterPack package)
    {
      Port.Pack(package);
      Sweep.Pack(package);
      Bias.Pack(package);
      ImpedanceMode.Pack(package);
      Monitor.Pack(package);
      Timing.Pack(package);
      // The two ADC parts are packed by one helper rather than each packing itself, so their joint
      // layout in the package is owned by AdcScriptPacker.
      AdcScriptPacker.Pack(package, Adc, SmuAdc);
      Wait.Pack(package);
      SelectorRelay.Pack(package);
    }

    public void Unpack(IParameterPack package)
    {
      // An empty TranslationSet is passed; only Port and Monitor consume translations.
      Unpack(package, new TranslationSet());
    }

    public void Unpack(IParameterPack package, TranslationSet translations)
    {
      // Port and Monitor take the translation set; the other parts unpack from the package alone.
      Port.Unpack(package, translations);
      Sweep.Unpack(package);
      Bias.Unpack(package);
      ImpedanceMode.Unpack(package);
      Monitor.Unpack(package, translations);
      Timing.Unpack(package);
      // The ADC parts go back through the same helper and at the same position, between Timing and
      // Wait, as in Pack.
      AdcScriptPacker.Unpack(package, Adc, SmuAdc, Adc);
      Wait.Unpack(package);
      SelectorRelay.Unpack(package);
    }

    #endregion

    #region Chunk I/O

    /// <summary>
    /// To capture the setup function as a script fragment.
    /// </summary>
    private Chunk GetChunk()
    {
      // The chunk shares references with this function, so changing a part obtained through a
      // chunk changes this setup as well.
      Chunk chunk = new Chunk();

      chunk.Port = (MultiChannelPortScript) this.port;
      chunk.Sweep = (CvSweepSourceScript) this.sweep;
      chunk.Bias = (MultiChannelBiasScript) this.bias;
      chunk.ImpedanceMode = (CmuImpedanceModeScript) this.impedanceMode;
      chunk.Monitor = (CvSweepMonitorScript) this.monitor;
      chunk.Timing = (CvSweepTimingScript) this.timing;
      chunk.Adc = (CmuAdcScript) this.adc;
      chunk.SmuAdc = (AdcScript) this.smuAdc;
      chunk.Wait = (WaitTimeScript) this.wait;
      chunk.SelectorRelay = (SelectorSemiconductorRelayScript) this.selectorRelay;

      return chunk;
    }

    /// <summary>
    /// To reproduce the script fragment set up.
    /// </summary>
    /// <remarks>
    /// This method checks individual values of the chunk and set it only if it is not null.
    /// </remarks>
    private void SetChunk(Chunk chunk)
    {
      // A null chunk throws. A chunk deserialized from XML with a part element absent leaves that
      // part as it was.
      Throw.ForNull(chunk);

      if (null != chunk.Port)
      {
        // Fields are assigned directly, bypassing the base properties; the concrete field types of
        // Chunk keep the casts in the public properties valid.
        port = chunk.Port;
      }
      if (null != chunk.Sweep)
      {
        sweep = chunk.Sweep;
      }
      if (null != chunk.Bias)
      {
        bias = chunk.Bias;
      }
      if (null != chunk.ImpedanceMode)
      {
        impedanceMode = chunk.ImpedanceMode;
      }
      if (null != chunk.Monitor)
      {
        monitor = chunk.Monitor;
      }
      if (null != chunk.Timing)
      {
        timing = chunk.Timing;
      }
      if (null != chunk.Adc)
      {
        adc = chunk.Adc;
      }
      if (null != chunk.SmuAdc)
      {
        smuAdc = chunk.SmuAdc;
      }
      if (null != chunk.Wait)
      {
        wait = chunk.Wait;
      }
      if (null != chunk.SelectorRelay)
      {
        selectorRelay = chunk.SelectorRelay;
      }
    }

    #endregion

    #region Inner types

    /// <summary>
    /// Narrows the base binding so Bound returns this function type.
    /// </summary>
    [XmlRoot("Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepScriptFunction")]
    public class Binding : CvSweepSetupFunctionBase.Binding
    {
      /// <summary>
      /// Constructs an unbound binding.
      /// </summary>
      public Binding()
      {
        // empty
      }

      /// <summary>
      /// Constructs a binding to the given functon identity instance.
      /// </summary>
      /// <param name="target">An identity instance to be bound.</param>
      public Binding(CvSweepScriptFunction target) : base(target)
      {
      }

      /// <summary>
      /// Constructs an copy of the given binding.
      /// </summary>
      protected Binding(Binding x) : base(x)
      {
      }

      #region Properties

      /// <summary>
      /// Gets the bound object from the base.
      /// </summary>
      public new CvSweepScriptFunction Bound
      {
        // Null stays null; a bound object of another type makes the cast throw
        // InvalidCastException.
        get { return (CvSweepScriptFunction) base.Bound; }
      }

      #endregion

      #region IBinding implementation

      /// <summary>
      /// Going through the protected copy constructor makes the clone this nested Binding type
      /// rather than the base binding.
      /// </summary>
      public override MeasurementFunction.Binding Clone()
      {
        return new Binding(this);
      }

      #endregion
    }

    /// <summary>
    /// A representation of an entire function setup based on an XML schema.
    /// </summary>
    [XmlRoot("Chunk", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepScriptFunction")]
    public class Chunk
    {
      /// <summary>
      /// Public fields let XmlSerializer write each part as an element; any field left null is
      /// ignored by SetChunk.
      /// </summary>
      public MultiChannelPortScript Port;
      public CvSweepSourceScript Sweep;
      public MultiChannelBiasScript Bias;
      public CmuImpedanceModeScript ImpedanceMode;
      public CvSweepMonitorScript Monitor;
      public CvSweepTimingScript Timing;
      public CmuAdcScript Adc;
      public AdcScript SmuAdc;
      public WaitTimeScript Wait;
      public SelectorSemiconductorRelayScript SelectorRelay;
    }

    #endregion
  }
}
