/*
 * Binds one SMU port script to an IV sweep channel. It holds the selected unit or an unparsed unit
 * script, the current and voltage data names, an output mode and a sweep function. The units
 * offered for selection come from a replaceable query delegate, which by default offers only the
 * current unit. RecallUnit copies the unit from the port and SyncPortScript writes it back. Pack
 * and Unpack move the unit and function through a parameter package under "Channel.Unit" and
 * "Channel.Func". Verify and VerifyConsistency reject invalid mode, function and unit
 * combinations.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  using Agilent.B1500.DataModels;
  using Agilent.B1500.InterOpModels;
  using Agilent.B1500.Transport;
  using Agilent.B1500.ObjectModels;
  using Agilent.B1500.Scripting;
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
  using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
  using Agilent.B1500.Test.Methods.ServiceInterface;
  using System;

  public class IvSweepSmuChannelAssignment
    : IvSweepChannelAssignment, IIvSweepSmuChannelAssignment
  {
    /// <summary>
    /// SMU output modes. PulseSet decides the port's Pulsed flag in SyncPortScript, and Set is the
    /// list of modes this channel offers.
    /// </summary>
    public class OpMode
    {
      public static readonly IDescriptor I;
      public static readonly IDescriptor V;
      public static readonly IDescriptor IPulse;
      public static readonly IDescriptor VPulse;
      public static readonly IDescriptor Common;

      public static readonly IDescriptorSet Set;
      public static readonly IDescriptorSet ISet;
      public static readonly IDescriptorSet VSet;
      public static readonly IDescriptorSet PulseSet;

      static OpMode()
      {
        var set = new DescriptorSet() {
          (I = SmuOutputModeDescriptor.I),
          (V = SmuOutputModeDescriptor.V),
          (IPulse = SmuOutputModeDescriptor.IPulse),
          (VPulse = SmuOutputModeDescriptor.VPulse),
          (Common = SmuOutputModeDescriptor.Common)
        };
        Set = set;

        ISet = new DescriptorSet() {
          I,
          IPulse
        };
        VSet = new DescriptorSet() {
          V,
          VPulse
        };
        PulseSet = new DescriptorSet() {
          IPulse,
          VPulse
        };
      }

      /// <summary>
      /// Linear search comparing each descriptor's string form to value; returns null when nothing
      /// matches, so callers must handle an unknown mode string.
      /// </summary>
      public static IDescriptor FindInSet(string value)
      {
        for (int i = 0; i < Set.Count; i++) {
          if (Set[i].ToString() == value) { return Set[i]; }
        }
        return null;
      }
    }

    /// <summary>
    /// Sweep roles a channel can take; the string given to each descriptor is the text packed under
    /// "Channel.Func" and matched again by FindInSet on unpack.
    /// </summary>
    public class OutputFunction
    {
      public static readonly IDescriptor PrimarySweep;
      public static readonly IDescriptor SecondarySweep;
      public static readonly IDescriptor SynchronousSweep;
      public static readonly IDescriptor Constant;

      public static readonly IDescriptorSet Set;

      static OutputFunction()
      {
        var set = new DescriptorSet() {
          (PrimarySweep = new Descriptor("VAR1")),
          (SecondarySweep = new Descriptor("VAR2")),
          (SynchronousSweep = new Descriptor("VAR1'")),
          (Constant = new Descriptor("CONST"))
        };
        Set = set;
      }

      public static IDescriptor FindInSet(string value)
      {
        for (int i = 0; i < Set.Count; i++) {
          if (Set[i].ToString() == value) { return Set[i]; }
        }
        return null;
      }
    }

    public delegate SmuDescriptorSet SmuQuery(SmuDescriptor unit);

    private SmuPortScript port;
    private IDescriptor function;
    private SmuQuery querySmus;

    /// <summary>
    /// The initial mode is Common when the unit's qualifier lists Common or lists no modes at all;
    /// otherwise it is the first listed mode. For example, a qualifier listing {V, I} starts in V.
    /// The function always starts as Constant.
    /// </summary>
    public IvSweepSmuChannelAssignment(SmuPortScript port)
      : base(port == null ? null : port.SmuDscr
           , port == null ? string.Empty : port.SmuDscrScript
           , port == null ? string.Empty : ((SpaSmuDescriptor)port.SmuDscr).IName
           , port == null ? string.Empty : ((SpaSmuDescriptor)port.SmuDscr).VName
           , port.SmuDscr.Qualifier.OutputModes.Contains(OpMode.Common) || port.SmuDscr.Qualifier.OutputModes.Count < 1 
              ? OpMode.Common : port.SmuDscr.Qualifier.OutputModes[0])
    {
      Throw.ForNull(port);
      this.port = port;
      this.function = OutputFunction.Constant;

      // Until SetSmuQuery is called, Units holds only the current unit.
      this.querySmus = new SmuQuery(Fallback);
    }

    /// <summary>
    /// The copy reads unit and unitScript from its cloned port rather than from x. Its query resets
    /// to Fallback, so a query set through SetSmuQuery is not carried over.
    /// </summary>
    protected IvSweepSmuChannelAssignment(IvSweepSmuChannelAssignment x)
      : base(x)
    {
      this.port = (SmuPortScript)x.port.Clone();
      this.function = x.function;

      this.querySmus = new SmuQuery(Fallback);

      this.unit = port.SmuDscr;
      this.unitScript = port.SmuDscrScript;
    }

    public override ChannelUnitPortSetup Port { get { return port; } }

    public SmuDescriptor SmuUnit
    {
      get { return (SmuDescriptor)unit; }
      set { unit = value; }
    }

    public override IResourceDescriptorSet Units { get { return querySmus(SmuUnit); } }

    public override string IName
    {
      // An empty name is filled from the unit's default IName and cached, so later reads keep that
      // value even if the unit changes.
      get { return (iName.Length <= 0) ? (iName = ((SpaSmuDescriptor)SmuUnit).IName) : iName; }
      set { SetIName(value); }
    }

    public override string VName
    {
      get { return (vName.Length <= 0) ? (vName = ((SpaSmuDescriptor)SmuUnit).VName) : vName; }
      set { SetVName(value); }
    }

    public override IDescriptorSet Modes { get { return OpMode.Set; } }

    public override IDescriptor Function
    {
      get { return function; }
      set { SetFunction(value); }
    }

    public override IDescriptorSet Functions { get { return OutputFunction.Set; } }

    public override object Clone() { return new IvSweepSmuChannelAssignment(this); }

    /// <summary>
    /// Common mode is only allowed for a constant output; the two data names must differ so the
    /// channel's current and voltage data stay apart.
    /// </summary>
    public override void Verify()
    {
      if (this.Mode.Equals(OpMode.Common) 
        && !this.function.Equals(OutputFunction.Constant)) {
        throw new NotConstantCommonModeException(unit); 
      }
      if (this.IName == this.VName) { throw new DuplicateChannelDataNameException(this.IName); }
    }

    /// <summary>
    /// The null-SMU and GNDU checks run first, then the unit's qualifier must list the current
    /// mode. The local named function actually holds the SMU unit.
    /// </summary>
    public override void VerifyConsistency()
    {
      VerifyForNullSmu();
      VerifyForGndu();

      var function = this.SmuUnit;
      if (!function.Qualifier.OutputModes.Contains(Mode)) {
        throw new OutputModeNotSupportedException(
          function.Qualifier.Name, Mode.Name); 
      }
    }

    /// <summary>
    /// When a script is pending, the unit becomes a virtual descriptor built from the current unit
    /// and that script; custom data names are then pushed onto the result.
    /// </summary>
    public override void SymbolizeUnit()
    {
      if (unitScript != null) {
        unit = SmuDescriptor.CreateVirtual(SmuUnit, unitScript); 
      }
      OverwriteUnitIvName();
    }
    
    public override void RecallUnit()
    {
      unit = this.port.SmuDscr;
      unitScript = this.port.SmuDscrScript;
    }

    public override void SyncPortScript()
    {
      port.SmuDscr        = this.SmuUnit;
      port.SmuDscrScript  = this.unitScript;
      // Pulsed is true only for IPulse and VPulse.
      port.Pulsed         = OpMode.PulseSet.Contains(Mode);
    }

    /// <summary>
    /// The unit is written as its script text when one is set, otherwise as the descriptor's string
    /// form. Base values are packed between the unit and the function.
    /// </summary>
    public override void Pack(IParameterPack package, int index)
    {
      Throw.ForNull(package);
      package.AddParameter("Channel.Unit", index, port.SmuDscrScript == null
        ? port.SmuDscr.ToString() : port.SmuDscrScript);
      base.Pack(package, index);
      package.AddParameter("Channel.Func", index, this.function.ToString());
    }

    /// <summary>
    /// A missing parameter leaves the current value unchanged. An unknown function string is
    /// ignored rather than rejected. The port receives SmuUnit even when parsing fails and the text
    /// is kept only as unitScript.
    /// </summary>
    public override IvSweepChannelAssignment Unpack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      Parameter parameter = package.Parameters["Channel.Unit", index];
      if (parameter != null) {
        string value = null;
        parameter.GetValue(ref value);

        ParseAsUnit(value);
        port.SmuDscr = this.SmuUnit;
      }
      base.Unpack(package, index);

      parameter = package.Parameters["Channel.Func", index];
      if (parameter != null) {
        string value = null;
        parameter.GetValue(ref value);

        IDescriptor descriptor = OutputFunction.FindInSet(value);
        if (descriptor != null) { SetFunction(descriptor); }
      }
      return this;
    }
    
    public void SetSmuQuery(SmuQuery unitQuery)
    {
      Throw.ForNull(unitQuery);
      querySmus = unitQuery;
    }

    /// <summary>
    /// Returns the query's own instance matching value, so the stored unit is always a member of
    /// the offered set. With the default query, only the port's current unit passes, and anything
    /// else throws ArgumentException.
    /// </summary>
    protected override ResourceDescriptor Verify(IResourceDescriptor value)
    {
      Throw.ForNull(value);

      var units = querySmus(port.SmuDscr);
      int index = units.IndexOf(value);

      if (index < 0) { throw new ArgumentException(); }
      return units[index];
    }

    /// <summary>
    /// Text that parses as a descriptor goes through SetUnit; text that fails with
    /// ArgumentException is kept as a script to be evaluated later.
    /// </summary>
    protected override void SetUnitScript(string value)
    {
      try { SetUnit(SmuDescriptor.Parse(value)); }
      catch (ArgumentException) { unitScript = value; }
    }

    /// <summary>
    /// Only names that are not empty are written onto the unit descriptor, leaving its defaults for
    /// the rest.
    /// </summary>
    protected override void OverwriteUnitIvName()
    {
      if (iName.Length > 0) { ((SpaSmuDescriptor)SmuUnit).IName = iName; }
      if (vName.Length > 0) { ((SpaSmuDescriptor)SmuUnit).VName = vName; }
    }

    /// <summary>
    /// Unlike SetUnitScript, this assigns unit directly without SetUnit, and clears unitScript when
    /// parsing succeeds.
    /// </summary>
    protected override void ParseAsUnit(string value)
    {
      try {
        unit = SmuDescriptor.Parse(value);
        unitScript = null;
      } 
      catch (ArgumentException) { unitScript = value; }
    }

    protected override IDescriptor ConvertModeStringToDescriptor(string mode)
    {
      return OpMode.FindInSet(mode);
    }

    /// <summary>
    /// Both a result that is not an SMU descriptor and a script that yields no descriptor at all
    /// surface as NonSmuDescriptorScriptException.
    /// </summary>
    protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context)
    {
      try {
        var smu = context.EvaluateAsDescriptor(unitScript) as SmuDescriptor;
        if (smu == null) {
          throw new NonSmuDescriptorScriptException(unitScript); 
        }
        return smu;
      } 
      catch(NonDescriptorScriptException) {
        throw new NonSmuDescriptorScriptException(unitScript);
      }
    }

    /// <summary>
    /// Null or blank input resets the name to the unit's default. Otherwise the trimmed text must
    /// pass the label check, so "  Id " is stored as "Id".
    /// </summary>
    private void SetIName(string value)
    {
      if (value == null || (value = value.Trim()).Length == 0) {
        iName = ((SpaSmuDescriptor)this.SmuUnit).IName;
        return;
      }
      IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
      iName = value;
    }

    private void SetVName(string value)
    {
      if (value == null || (value = value.Trim()).Length == 0) {
        vName = ((SpaSmuDescriptor)this.SmuUnit).VName;
        return;
      }
      IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
      vName = value;
    }

    private void SetFunction(IDescriptor value)
    {
      Throw.ForNull(value);

      int index = OutputFunction.Set.IndexOf(value);
      if (index < 0) { throw new ArgumentException(); }
      // The stored function is the set's own instance, not the caller's object.
      function = OutputFunction.Set[index];
    }

    private void VerifyForGndu()
    {
      // A GNDU may only be used in Common mode.
      if (SmuUnit.Qualifier is GnduQualifier && 
        !Mode.Equals(OpMode.Common)) { 
        throw new SmuGnduNotCommonModeException(); 
      }
    }

    private void VerifyForNullSmu()
    {
      IResourceDescriptor rd = SmuUnit;
      // A null SMU cannot take the primary sweep or its synchronous sweep.
      if (rd.Qualifier is NullSmuQualifier)
      {
        if (Function.Equals(OutputFunction.PrimarySweep)
          || Function.Equals(OutputFunction.SynchronousSweep))
        {
          throw new PrimarySweepNotSupportedException();
        }
      }
    }

    /// <summary>
    /// Default query: a set holding just the given unit.
    /// </summary>
    private static SmuDescriptorSet Fallback(SmuDescriptor unit)
    {
      return new SmuDescriptorSet(new SmuDescriptor[] { unit });
    }
  }
}
