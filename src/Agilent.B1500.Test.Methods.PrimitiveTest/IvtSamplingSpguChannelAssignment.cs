//******************************************************************************
//
//  Description:
//    Software objects for the B1500A SPGU sampling analyzer channel assignment.
//
//  Requirement ID(s):
//    N/A
//
//  Restrictions/Limitations:
//    N/A
//
//******************************************************************************

using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  using SpguDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SpguDescriptor;

  ///<summary>
  ///Describes sampling analyzer channel assignment of the pulse generator unit.
  ///Algorithms for the integration parameters, such as pin connections and input waveform
  ///settings are included in the implementation.
  ///</summary>
  public class IvtSamplingSpguChannelAssignment : IvtSamplingChannelAssignment
  {
    private SpguPortScript port;
    private SpguQuery querySpgus;
    ///<summary>
    ///Initializes a new object to default values.
    ///</summary>
    ///<param name="port">contains SPGU port object </param>
    public IvtSamplingSpguChannelAssignment(SpguPortScript port)
      : base(
        (port == null) ? null : port.SpguDscr,
        (port == null) ? (string)string.Empty : port.SpguDscrScript,
        (string)string.Empty,
        (port == null) ? (string)string.Empty : port.SpguDscr.VName,
         OpMode.VPulse)
    {
      Throw.ForNull(port);
      this.port = port;
      this.querySpgus = Fallback;
    }
    ///<summary>
    ///Copies the specified object.
    ///</summary>
    ///<param name="x">Object to copy</param>
    protected IvtSamplingSpguChannelAssignment(IvtSamplingSpguChannelAssignment x)
    : base(x)
    {
      // The port is cloned so the copy and the source never share port state. The unit query is
      // reset to Fallback, so a delegate passed to SetSpguQuery is not carried into copies and
      // must be set again.
      port = (SpguPortScript) x.port.Clone();
      querySpgus = Fallback;

      // Unit and script are re-read from the cloned port, replacing what base(x) copied, so a copy
      // reflects the port as of the last SyncPortScript or Unpack.
      unit = port.SpguDscr;
      unitScript = port.SpguDscrScript;
    }

    /// <summary>
    /// Gets the hardware port setup configuration.
    /// </summary>
    public override ChannelUnitPortSetup Port
    {
      get { return port; }
    }


    /// <summary>
    /// Gets/sets the pulse generator unit.
    /// </summary>
    public SpguDescriptor SpguUnit
    {
      get { return (SpguDescriptor)unit; }
      set { unit = value; }
    }
    /// <summary>
    /// Gets the current set of sampling units.
    /// </summary>
    public override IResourceDescriptorSet Units
    {
      // Without SetSpguQuery, Fallback yields a set holding only the current unit.
      get { return this.querySpgus(SpguUnit); }
    }
    /// <summary>
    /// Gets/sets the name of the current.
    /// </summary>
    public override string IName
    {
      get {
        // The current name is always empty and assignments are ignored; the constructor also
        // passes an empty current name.
        return string.Empty;
      }
      set { }
    }
    /// <summary>
    /// Gets/sets the name of the voltage.
    /// </summary>
    public override string VName
    {
      get {
        // An empty name is filled from the unit on first read and cached; from then on the stored
        // name is returned.
        if (vName.Length > 0)
          return vName;
        else
          return vName = SpguUnit.VName;
      }
      set { SetVName(value); }
    }

    /// <summary>
    /// Gets the available output modes.
    /// </summary>
    public override IDescriptorSet Modes
    {
      get { return OpMode.Set; }
    }
    /// <summary>
    /// Creates a copy of this object.
    /// </summary>
    /// <remarks>
    ///Deep copy creation.
    ///</remarks>
    public override object Clone()
    {
      return new IvtSamplingSpguChannelAssignment(this);
    }


    /// <summary>
    /// Verifies the measurement setup using exhaustive methods.
    /// </summary>
    public override void Verify()
    {
      // IName is always empty here, so this throws only when VName is empty too, which happens
      // only if the unit's voltage name is empty.
      if (this.IName == this.VName)
      {
        throw new DuplicateChannelDataNameException(this.IName);
      }
    }
    /// <summary>
    /// Verifies the consistency of the values in the object.
    /// </summary>
    public override void VerifyConsistency()
    {
    }
    /// <summary>
    /// Symbolizes channel units.
    /// </summary>
    public override void SymbolizeUnit()
    {
      if (unitScript != null)
      {
        unit = SpguDescriptor.CreateVirtual(SpguUnit, unitScript);
      }

      // Must follow CreateVirtual so the user voltage name lands on the descriptor now held in
      // unit.
      OverwriteUnitIvName();
    }
    /// <summary>
    /// Recalls saved channel units.
    /// </summary>
    public override void RecallUnit()
    {
      unit = port.SpguDscr;
      unitScript = port.SpguDscrScript;
    }
    /// <summary>
    /// Synchronize port setup template.
    /// </summary>
    public override void SyncPortScript()
    {
      port.SpguDscr = SpguUnit;
      port.SpguDscrScript = unitScript;
    }
    /// <summary>
    /// Packs configuration arguments with the specified package.
    /// </summary>
    /// <param name="package">The package of channel configurations.</param>
    /// <param name="index">The relative position of the channel.</param>
    public override void Pack(IParameterPack package, int index)
    {
      // Pack reads the port, not unit or unitScript, so SyncPortScript must run first or later
      // edits are not saved. Script text is written in preference to the descriptor's string form.
      Throw.ForNull(package);
      package.AddParameter("Channel.Unit", index, (port.SpguDscrScript == null) ? port.SpguDscr.ToString() : port.SpguDscrScript);
      base.Pack(package, index);
    }
    /// <summary>
    /// Unpacks configuration arguments with the specified package.
    /// </summary>
    /// <param name="package">The package of channel configurations.</param>
    /// <param name="index">The relative position of the channel.</param>
    public override IvtSamplingChannelAssignment Unpack(IParameterPack package, int index)
    {
      Throw.ForNull(package);
      Parameter par = package.Parameters["Channel.Unit", index];
      if (par != null)
      {
        string name = null;
        par.GetValue(ref name);
        this.ParseAsUnit(name);
        // Only the descriptor is written back to the port. When the name does not parse, SpguUnit
        // is still the previous unit and the text stays in unitScript until SyncPortScript.
        // Without a "Channel.Unit" entry the unit is left as is.
        port.SpguDscr = SpguUnit;
      }
      base.Unpack(package, index);
      return this;
    }

    /// <summary>
    /// Sets the query unit
    /// </summary>
    /// <param name="unitQuery">the delegate to query sampling units in connectivity algorithm.</param>
    public void SetSpguQuery(SpguQuery unitQuery)
    {
      Throw.ForNull(unitQuery);
      this.querySpgus = unitQuery;
    }

    #region internal use only

    protected override ResourceDescriptor Verify(IResourceDescriptor value)
    {
      Throw.ForNull(value);

      // Membership is checked against the set built for the port's unit, not the current unit. The
      // set's own instance is returned rather than value, and a value outside the set throws
      // ArgumentException.
      SpguDescriptorSet set = querySpgus(port.SpguDscr);
      int index = set.IndexOf(value);
      if (index < 0)
        throw new ArgumentException();
      else
        return set[index];
    }
    protected override void SetUnitScript(string value)
    {
      try
      {
        // Text that parses becomes a concrete unit through SetUnit; other text is kept as script
        // and unit is left unchanged.
        this.SetUnit(SpguDescriptor.Parse(value));
      }
      catch (ArgumentException)
      {
        this.unitScript = value;
      }
    }
    /// <summary>
    /// Only the voltage name is written, into the descriptor object itself; after RecallUnit that
    /// object is port.SpguDscr.
    /// </summary>
    protected override void OverwriteUnitIvName()
    {
      // for user defined IV name set to descriptor.
      if (this.vName.Length > 0)
        this.SpguUnit.VName = vName;
    }
    protected override void ParseAsUnit(string value)
    {
      try
      {
        // On success any script is dropped; on failure unit keeps its previous value and only the
        // text is stored.
        unit = SpguDescriptor.Parse(value);
        unitScript = null;
      }
      catch (ArgumentException)
      {
        unitScript = value;
      }
    }
    protected override IDescriptor ConvertModeStringToDescriptor(string mode)
    {
      return OpMode.FindInSet(mode);
    }
    protected override ResourceDescriptor EvaluateUnitScript(IScriptContext context)
    {
      try
      {
        // A non-SPGU descriptor, or a result that is not a descriptor, is reported as
        // NonSpguDescriptorScriptException carrying the script text.
        SpguDescriptor unit = context.EvaluateAsDescriptor(unitScript) as SpguDescriptor;
        if (unit == null)
          throw new NonSpguDescriptorScriptException(unitScript);
        return unit;
      }
      catch (NonDescriptorScriptException)
      {
        throw new NonSpguDescriptorScriptException(unitScript);
      }
    }

    private void SetVName(string value)
    {
      // Null or blank input reverts to the unit's voltage name; other input is trimmed and must
      // pass the user-label check.
      if (value == null || (value = value.Trim()).Length == 0)
        vName = SpguUnit.VName;
      else
      {
        IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
        vName = value;
      }
    }
    #endregion

    #region private static members

    private static SpguDescriptorSet Fallback(SpguDescriptor unit)
    {
      return new SpguDescriptorSet(unit);
    }

    #endregion

    #region class definitions of delegate and output mode

    public delegate SpguDescriptorSet SpguQuery(SpguDescriptor unit);

    public class OpMode
    {
      public readonly static IDescriptor VPulse;
      public readonly static IDescriptor VAlwg;
      public readonly static IDescriptorSet Set;

      static OpMode()
      {
        // Set holds VPulse then VAlwg; FindInSet matches their strings "VPULSE" and "ALWG" exactly
        // and case-sensitively, returning null otherwise.
        DescriptorSet set = new DescriptorSet();
        set.Add(VPulse = new Descriptor("VPULSE"));
        set.Add(VAlwg = new Descriptor("ALWG"));
      Set = set;
      }

      public static IDescriptor FindInSet(string value)
      {
        for (int i = 0; i < Set.Count; i++)
          if (Set[i].ToString() == value)
            return Set[i];
        return null;
      }
    }
    #endregion
  
  }
}
