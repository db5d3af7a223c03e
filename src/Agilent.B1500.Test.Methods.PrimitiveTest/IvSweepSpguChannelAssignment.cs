/*
 * Binds one SPGU port script to an IV sweep channel, with a voltage data name and no current name
 * or sweep function. Its modes are VPULSE and ALWG, and it starts in VPULSE. As with SMU channels,
 * a replaceable query supplies the selectable units, RecallUnit and SyncPortScript copy the unit
 * between assignment and port, and Pack and Unpack carry it under "Channel.Unit".
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  using Agilent.B1500.InterOpModels;
  using Agilent.B1500.Transport;
  using Agilent.B1500.ObjectModels;
  using Agilent.B1500.Scripting;
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
  using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
  using Agilent.B1500.Test.Methods.ServiceInterface;
  using Agilent.B1500.DataModels;
  using System;

  public class IvSweepSpguChannelAssignment
    : IvSweepChannelAssignment, IIvSweepSpguChannelAssignment
  {
    public class OpMode
    {
      public static readonly IDescriptor VPulse;
      public static readonly IDescriptor VAlwg;

      public static readonly IDescriptorSet Set;

      static OpMode()
      {
        var set = new DescriptorSet() {
          (VPulse = new Descriptor("VPULSE")),
          (VAlwg  = new Descriptor("ALWG"))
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

    public delegate SpguDescriptorSet SpguQuery(SpguDescriptor unit);

    private SpguPortScript        port;
    private SpguQuery  querySpgus;

    /// <summary>
    /// The base receives an empty current name and VPulse as the starting mode.
    /// </summary>
    public IvSweepSpguChannelAssignment(SpguPortScript port)
      : base(port == null ? null : port.SpguDscr
           , port == null ? string.Empty : port.SpguDscrScript
           , string.Empty
           , port == null ? string.Empty : port.SpguDscr.VName
           , OpMode.VPulse)
    {
      Throw.ForNull(port);
      this.port = port;

      this.querySpgus = new SpguQuery(Fallback);
    }

    /// <summary>
    /// The unit is reread from the cloned port, and the query resets to Fallback, so a custom query
    /// does not survive Clone.
    /// </summary>
    protected IvSweepSpguChannelAssignment(IvSweepSpguChannelAssignment x)
      : base(x)
    {
      this.port = (SpguPortScript)x.port.Clone();

      this.querySpgus = new SpguQuery(Fallback);

      this.unit = port.SpguDscr;
      this.unitScript = port.SpguDscrScript;
    }

    public override ChannelUnitPortSetup Port { get { return port; } }

    public SpguDescriptor SpguUnit
    {
      get { return (SpguDescriptor)unit; }
      set { unit = value; }
    }

    public override IResourceDescriptorSet Units { get { return querySpgus(SpguUnit); } }

    public override string IName
    {
      // SPGU channels have no current data; writes are ignored and the getter always returns an
      // empty string.
      get { return string.Empty; }
      set { }
    }

    public override string VName
    {
      get { return (vName.Length <= 0) ? (vName = SpguUnit.VName) : vName; }
      set { SetVName(value); }
    }

    public override IDescriptorSet Modes { get { return OpMode.Set; } }

    public override IDescriptor Function
    {
      // Each read returns a new empty descriptor and writes are ignored, since SPGU channels take
      // no sweep function.
      get { return new Descriptor(); }
      set { }
    }

    public override IDescriptorSet Functions { get { return new DescriptorSet(); } }

    public override object Clone() { return new IvSweepSpguChannelAssignment(this); }

    public override void Verify()
    {
      // IName is always empty, so this throws only when VName is still empty after falling back to
      // the unit's default.
      if (this.IName == this.VName) { throw new DuplicateChannelDataNameException(this.IName); }
    }

    public override void VerifyConsistency() { }
    
    public override void SymbolizeUnit()
    {
      if (unitScript != null) {
        unit = SpguDescriptor.CreateVirtual(SpguUnit, unitScript); 
      }
      OverwriteUnitIvName();
    }
    
    public override void RecallUnit()
    {
      unit = this.port.SpguDscr;
      unitScript = this.port.SpguDscrScript;
    }

    public override void SyncPortScript()
    {
      port.SpguDscr       = this.SpguUnit;
      port.SpguDscrScript = this.unitScript;
    }

    /// <summary>
    /// Only the unit and base values are packed; no "Channel.Func" entry is written.
    /// </summary>
    public override void Pack(IParameterPack package, int index)
    {
      Throw.ForNull(package);
      package.AddParameter("Channel.Unit", index, port.SpguDscrScript == null
        ? port.SpguDscr.ToString() : port.SpguDscrScript);
      base.Pack(package, index);
    }

    /// <summary>
    /// The port takes SpguUnit even when parsing fails and the text is kept only as unitScript.
    /// </summary>
    public override IvSweepChannelAssignment Unpack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      Parameter parameter = package.Parameters["Channel.Unit", index];
      if (parameter != null) {
        string value = null;
        parameter.GetValue(ref value);

        ParseAsUnit(value);
        port.SpguDscr = this.SpguUnit;
      }
      base.Unpack(package, index);
      return this;
    }
    
    public void SetSpguQuery(SpguQuery unitQuery)
    {
      Throw.ForNull(unitQuery);
      querySpgus = unitQuery;
    }

    /// <summary>
    /// The unit must appear in the set queried for the port's unit; the set's own instance is
    /// returned, or ArgumentException is thrown.
    /// </summary>
    protected override ResourceDescriptor Verify(IResourceDescriptor value)
    {
      Throw.ForNull(value);

      var units = querySpgus(port.SpguDscr);
      int index = units.IndexOf(value);

      if (index < 0) { throw new ArgumentException(); }
      return units[index];
    }

    /// <summary>
    /// Parseable text goes through SetUnit; text rejected with ArgumentException is kept for later
    /// script evaluation.
    /// </summary>
    protected override void SetUnitScript(string value)
    {
      try { SetUnit(SpguDescriptor.Parse(value)); }
      catch (ArgumentException) { unitScript = value; }
    }

    protected override void OverwriteUnitIvName()
    {
      if (vName.Length > 0) { SpguUnit.VName = vName; }
    }

    /// <summary>
    /// Sets unit directly, bypassing SetUnit, and clears any pending script when parsing succeeds.
    /// </summary>
    protected override void ParseAsUnit(string value)
    {
      try {
        unit = SpguDescriptor.Parse(value);
        unitScript = null;
      } 
      catch (ArgumentException) { unitScript = value; }
    }

    protected override IDescriptor ConvertModeStringToDescriptor(string mode)
    {
      return OpMode.FindInSet(mode);
    }

    /// <summary>
    /// A result that is not an SPGU descriptor and a script with no descriptor result both surface
    /// as NonSpguDescriptorScriptException.
    /// </summary>
    protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context)
    {
      try {
        var smu = context.EvaluateAsDescriptor(unitScript) as SpguDescriptor;
        if (smu == null) {
          throw new NonSpguDescriptorScriptException(unitScript);
        }
        return smu;
      } 
      catch(NonDescriptorScriptException) {
        throw new NonSpguDescriptorScriptException(unitScript);
      }
    }

    private void SetVName(string value)
    {
      // Null or blank input resets to the unit's default voltage name; other text is trimmed and
      // must pass the label check.
      if (value == null || (value = value.Trim()).Length == 0) {
        vName = this.SpguUnit.VName;
        return;
      }
      IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
      vName = value;
    }

    /// <summary>
    /// Default query offering only the given unit.
    /// </summary>
    private static SpguDescriptorSet Fallback(SpguDescriptor unit)
    {
      return new SpguDescriptorSet(new SpguDescriptor[] { unit });
    }
  }
}
