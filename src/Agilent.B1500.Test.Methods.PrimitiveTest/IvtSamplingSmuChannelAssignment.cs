//******************************************************************************
//
//  Description:
//    Software objects for the B1500A SMU sampling analyzer channel assignment.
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
  using SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;

  ///<summary>
  ///Describes sampling analyzer channel assignment of the Parameter Analyzer
  ///SMU. Algorithms for the SMU integration parameters, such as limits and feedback
  ///settings are included.
  ///</summary>
  public class IvtSamplingSmuChannelAssignment : IvtSamplingChannelAssignment
  {
    private SmuPortScript port;
    private SmuQuery querySmus;
    ///<summary>
    ///Initializes a new object to default values.
    ///</summary>
    ///<param name="port">contains SMU port object </param>
    public IvtSamplingSmuChannelAssignment(SmuPortScript port)
    : base(
        (port == null) ? null : port.SmuDscr,
        (port == null) ? (string)string.Empty : port.SmuDscrScript,
        (port == null) ? (string)string.Empty : port.SmuDscr.IName,
        (port == null) ? (string)string.Empty : port.SmuDscr.VName,
        // checking out <IvtSamplingSmuChannelAssignment>.Modes.Contains(OpMode.Common) gives unclear semantics
          // for qualifiers missing output mode infomation, which supports both I and V modes, so we check the count.
               ((port.SmuDscr.Qualifier.OutputModes.Contains(OpMode.Common) ||
               (port.SmuDscr.Qualifier.OutputModes.Count < 1)) ?
               OpMode.Common : port.SmuDscr.Qualifier.OutputModes[0]))
    {
      Throw.ForNull(port);
      this.port = port;
      querySmus = Fallback;
    }
    ///<summary>
    ///Copies the specified object.
    ///</summary>
    ///<param name="x">Object to copy</param>
    protected IvtSamplingSmuChannelAssignment(IvtSamplingSmuChannelAssignment x)
    : base(x)
    {
      // The port is cloned so the copy and the source never share port state. The unit query is
      // reset to Fallback, so a delegate passed to SetSmuQuery is not carried into copies and must
      // be set again.
      port = (SmuPortScript) x.port.Clone();
      querySmus = Fallback;

      // Unit and script are re-read from the cloned port, replacing what base(x) copied, so a copy
      // reflects the port as of the last SyncPortScript or Unpack.
      unit = port.SmuDscr;
      unitScript = port.SmuDscrScript;
    }

    /// <summary>
    /// Gets the hardware port setup configuration.
    /// </summary>
    public override ChannelUnitPortSetup Port
    {
      get { return port; }
    }


    /// <summary>
    /// Gets/sets the sampling unit.
    /// </summary>
    public SmuDescriptor SmuUnit
    {
      get { return (SmuDescriptor)unit; }
      set { unit = value; }
    }
    /// <summary>
    /// Gets the current set of sampling units.
    /// </summary>
    public override IResourceDescriptorSet Units
    {
      // Without SetSmuQuery, Fallback yields a set holding only the current unit.
      get { return this.querySmus(SmuUnit); }
    }
    /// <summary>
    /// Gets/sets the name of the current.
    /// </summary>
    public override string IName
    {
      get {
        // An empty name is filled from the unit on first read and cached; from then on the stored
        // name is returned even if the unit changes.
        if (iName.Length > 0)
          return iName;
        else
          return iName = SmuUnit.IName;
      }
      set { SetIName(value); }
    }
    /// <summary>
    /// Gets/sets the name of the voltage.
    /// </summary>
    public override string VName
    {
      get {
        if (vName.Length > 0)
          return vName;
        else
          return vName = SmuUnit.VName;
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
      return new IvtSamplingSmuChannelAssignment(this);
    }


    /// <summary>
    /// Verifies the measurement setup using exhaustive methods.
    /// </summary>
    public override void Verify()
    {
      // The current and voltage data names must differ; the comparison is ordinal and
      // case-sensitive, so "Id" and "ID" pass.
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
      VerifyForGndu();
      // The mode must be one the qualifier lists. The GNDU check runs first, so its exception is
      // the one raised for a GNDU.
      if (!this.SmuUnit.Qualifier.OutputModes.Contains(this.Mode))
        throw new OutputModeNotSupportedException(this.SmuUnit.Qualifier.Name, this.Mode.Name);
    }
    /// <summary>
    /// Symbolizes channel units.
    /// </summary>
    public override void SymbolizeUnit()
    {
      if (unitScript != null)
      {
        unit = SmuDescriptor.CreateVirtual(SmuUnit, unitScript);
      }

      // Must follow CreateVirtual so the user names land on the descriptor now held in unit.
      OverwriteUnitIvName();
    }
    /// <summary>
    /// Recalls saved channel units.
    /// </summary>
    public override void RecallUnit()
    {
      unit = port.SmuDscr;
      unitScript = port.SmuDscrScript;
    }
    /// <summary>
    /// Synchronize port setup template.
    /// </summary>
    public override void SyncPortScript()
    {
      port.SmuDscr = SmuUnit;
      port.SmuDscrScript = unitScript;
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
      package.AddParameter("Channel.Unit", index, (port.SmuDscrScript == null) ? port.SmuDscr.ToString() : port.SmuDscrScript);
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
        // Only the descriptor is written back to the port. When the name does not parse, SmuUnit
        // is still the previous unit and the text stays in unitScript until SyncPortScript.
        // Without a "Channel.Unit" entry the unit is left as is.
        port.SmuDscr = SmuUnit;
      }
      base.Unpack(package, index);
      return this;
    }

    /// <summary>
    /// Sets the query unit
    /// </summary>
    /// <param name="unitQuery">the delegate to query sampling units in connectivity algorithm.</param>
    public void SetSmuQuery(SmuQuery unitQuery)
    {
      Throw.ForNull(unitQuery);
      this.querySmus = unitQuery;
    }

    #region internal use only

    protected override ResourceDescriptor Verify(IResourceDescriptor value)
    {
      Throw.ForNull(value);

      // Membership is checked against the set built for the port's unit, not the current unit. The
      // set's own instance is returned rather than value, and a value outside the set throws
      // ArgumentException.
      SmuDescriptorSet set = querySmus(port.SmuDscr);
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
        this.SetUnit(SmuDescriptor.Parse(value));
      }
      catch (ArgumentException)
      {
        this.unitScript = value;
      }
    }
    /// <summary>
    /// Writes into the descriptor object itself. After RecallUnit that object is port.SmuDscr, so
    /// the port sees the names too. Empty names leave the descriptor's own names in place.
    /// </summary>
    protected override void OverwriteUnitIvName()
    {
      // for user defined IV name set to descriptor.
      if (this.iName.Length > 0)
        this.SmuUnit.IName = iName;
      if (this.vName.Length > 0)
        this.SmuUnit.VName = vName;
    }
    protected override void ParseAsUnit(string value)
    {
      try
      {
        // On success any script is dropped; on failure unit keeps its previous value and only the
        // text is stored.
        unit = SmuDescriptor.Parse(value);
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
        // A non-SMU descriptor, or a result that is not a descriptor at all, is reported as
        // NonSmuDescriptorScriptException carrying the script text.
        SmuDescriptor unit = context.EvaluateAsDescriptor(unitScript) as SmuDescriptor;
        if (unit == null)
          throw new NonSmuDescriptorScriptException(unitScript);
        return unit;
      }
      catch (NonDescriptorScriptException)
      {
        throw new NonSmuDescriptorScriptException(unitScript);
      }
    }

    private void SetIName(string value)
    {
      // Null or blank input reverts to the unit's current name. Other input is trimmed and must
      // pass the user-label check before it is stored; for example " Id " is stored as "Id".
      if (value == null || (value = value.Trim()).Length == 0)
        iName = SmuUnit.IName;
      else
      {
        IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
        iName = value;
      }
    }
    private void SetVName(string value)
    {
      if (value == null || (value = value.Trim()).Length == 0)
        vName = SmuUnit.VName;
      else
      {
        IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
        vName = value;
      }
    }
    private void VerifyForGndu()
    {
      // A GNDU accepts only Common mode.
      if ((this.SmuUnit.Qualifier is GnduQualifier) && (this.Mode.Equals(OpMode.Common) == false))
        throw new SmuGnduNotCommonModeException();
    }
    #endregion

    #region private static members

    private static SmuDescriptorSet Fallback(SmuDescriptor unit)
    {
      return new SmuDescriptorSet(unit);
    }

    #endregion

    #region class definitions of delegate and output mode



    public delegate SmuDescriptorSet SmuQuery(SmuDescriptor unit);

    public class OpMode
    {
      public readonly static IDescriptor I;
      public readonly static IDescriptor V;
      public readonly static IDescriptor Common;

      public readonly static IDescriptorSet Set;

      /// <summary>
      /// Fields are assigned while filling Set, so Set holds I, V, Common in that order and the
      /// same instances as the fields.
      /// </summary>
      static OpMode()
      {
        DescriptorSet set = new DescriptorSet();
        set.Add(I = SmuOutputModeDescriptor.I);
        set.Add(V = SmuOutputModeDescriptor.V);
        set.Add(Common = SmuOutputModeDescriptor.Common);
        Set = set;
      }

      /// <summary>
      /// Exact, case-sensitive match on ToString; an unknown mode string yields null.
      /// </summary>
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
