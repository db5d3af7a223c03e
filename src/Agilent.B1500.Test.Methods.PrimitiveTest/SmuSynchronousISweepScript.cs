/*
 * Holds a synchronous current sweep setup whose offset, ratio, compliance and power compliance can
 * each be a literal in the base setup or a script string kept here. Literal setters drop the
 * matching script. Evaluate turns each set script into a number through an IScriptContext and
 * stores it through the base without clearing the script. Pack and Unpack exchange the four
 * parameters with an IParameterPack under Measurement.Synchronous keys at index 0, carrying script
 * text when a script is set and the literal otherwise. PowerCompliant reports false while a power
 * compliance script is set.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  using System;
  using System.Xml.Serialization;

  using Agilent.B1500.DataModels;
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
  using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
  using Agilent.B1500.Test.Methods.ServiceInterface;
  using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
  using Agilent.B1500.Transport;  

  /// <summary>
  ///   Current SMU synchronous sweep primitive script.
  /// </summary>
  [XmlRoot("SmuSynchronousISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class
    SmuSynchronousISweepScript:
    SmuSynchronousISweepSetup, ISmuSynchronousISweepScript,
    IScript, IPackable
  {
    /// <summary>
    /// A null field means the matching base literal is in effect; a non-null one is what Pack
    /// writes for that key.
    /// </summary>
    private string offsetScript; // Offset script.
    private string ratioScript; // Ratio script.
    private string complianceScript; // Compliance script.
    private string powerComplianceScript; // Power compliance script.

    #region constructor

    /// <summary>
    ///   Initializes a new instance of the
    ///   <see cref = "SmuSynchronousISweepScript" /> class.
    /// </summary>
    public SmuSynchronousISweepScript()
    {
      this.offsetScript = null;
      this.ratioScript = null;
      this.complianceScript = null;
      this.powerComplianceScript = null;
    }

    /// <summary>
    ///   Copy constructor.
    /// </summary>
    /// <param name="x">
    ///   Object to be cloned.
    /// </param>
    protected
      SmuSynchronousISweepScript(SmuSynchronousISweepScript x)
      : base(x)
    {
      // Strings are immutable, so sharing the references leaves the clone's scripts independent of
      // this instance.
      this.offsetScript = x.offsetScript;
      this.ratioScript = x.ratioScript;
      this.complianceScript = x.complianceScript;
      this.powerComplianceScript =
        x.powerComplianceScript;
    }

    #endregion

    #region ISmuSynchronousSweepScript members

    /// <summary>
    ///   Offset value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble Offset
    {
      get { return base.Offset; }
      set
      {
        base.Offset = value;
        // Dropping the script makes the new literal the one Pack writes and stops Evaluate from
        // overwriting it.
        this.offsetScript = null;
      }
    }

    /// <summary>Extension. 
    ///   Offset script.</summary>
    public string OffsetScript
    {
      get { return this.offsetScript; }
      // Setting a script leaves base.Offset unchanged until Evaluate replaces it.
      set { this.offsetScript = value; }
    }

    /// <summary>
    ///   Ratio value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble Ratio
    {
      get { return base.Ratio; }

      set
      {
        base.Ratio = value;
        // A literal ratio drops the ratio script, so the number takes over in Pack and Evaluate.
        this.ratioScript = null;
      }
    }

    /// <summary>Extension. 
    ///   Ratio script.</summary>
    public string RatioScript
    {
      get { return this.ratioScript; }
      set { this.ratioScript = value; }
    }

    /// <summary>
    ///   Specifies compliance value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble Compliance
    {
      get { return base.Compliance; }

      set
      {
        base.Compliance = value;
        // A literal compliance drops the compliance script.
        this.complianceScript = null;
      }
    }

    /// <summary>Extension. Compliance script.
    /// </summary>
    public string ComplianceScript
    {
      get { return this.complianceScript; }
      set { this.complianceScript = value; }
    }

    /// <summary>
    ///   Power compliance.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble PowerCompliance
    {
      get { return base.PowerCompliance; }
      set
      {
        base.PowerCompliance = value;
        // Unpack's literal path comes through here, so an unpacked number also removes any earlier
        // script.
        this.powerComplianceScript = null;
      }
    }

    /// <summary>Extension. Power compliance script.
    /// </summary>
    public string PowerComplianceScript
    {
      get { return this.powerComplianceScript; }
      set
      {
        // Text that ParseAsPowerCompliance accepts is not stored, and the field keeps its previous
        // content. Only text rejected with ArgumentException becomes the script. Other exceptions
        // from the parse propagate.
        try { this.ParseAsPowerCompliance(value); }
        catch (ArgumentException)
        { this.powerComplianceScript = value; }
      }
    }

    /// <summary>
    ///   Indicates power compliance by flag.
    /// </summary>
    [XmlIgnore]
    public override bool PowerCompliant
    {
      get
      {
        // While a script is set, the flag is false whatever the base reports. Evaluate does not
        // clear the script, so the flag stays false after evaluation too, until a literal is
        // assigned.
        return (this.powerComplianceScript == null) && 
          base.PowerCompliant;
      }
    }

    #endregion

    #region ICloneable members

    /// <summary>
    ///   Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    ///   A new object that is a copy of this instance.
    /// </returns>
    public override object Clone()
    {
      return new
        SmuSynchronousISweepScript(this);
    }
    #endregion

    #region IScript Members

    /// <summary>Object script evaluation method.</summary>
    /// <param name="context">Script evaluation context.</param>
    public void Evaluate(IScriptContext context)
    {
      // Parameters are resolved in this order. An exception stops the sequence, with earlier
      // results already stored and later scripts unevaluated.
      Throw.ForNull(context);

      this.EvaluateOffsetScript(context);
      this.EvaluateRatioScript(context);
      this.EvaluateComplianceScript(context);
      this.EvaluatePowerComplianceScript(context);
    }

    #endregion

    #region IPackable Members

    /// <summary>Object packing method.</summary>
    /// <param name="package">Parent parameter package.</param>
    public void Pack(IParameterPack package)
    {
      Throw.ForNull(package);

      // For each key, the script text is written when it is set and the base literal's Value
      // otherwise. Unpack tells them apart by reading the string form first.
      if (this.OffsetScript != null)
      {
        package.AddParameter(
          "Measurement.Synchronous.Offset", 0, this.OffsetScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Synchronous.Offset", 0,
          base.Offset.Value);
      }

      if (this.RatioScript != null)
      {
        package.AddParameter(
          "Measurement.Synchronous.Ratio", 0, this.RatioScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Synchronous.Ratio", 0,
          base.Ratio.Value);
      }

      if (this.ComplianceScript != null)
      {
        package.AddParameter(
          "Measurement.Synchronous.Compliance", 0,
          this.ComplianceScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Synchronous.Compliance", 0,
          base.Compliance.Value);
      }

      if (this.PowerComplianceScript != null)
      {
        package.AddParameter(
          "Measurement.Synchronous.PowerCompliance", 0,
          this.PowerComplianceScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Synchronous.PowerCompliance", 0,
          base.PowerCompliance.Value);
      }
    }

    /// <summary>Object unpacking method.</summary>
    /// <param name="package">Parent parameter pack.</param>
    public void Unpack(IParameterPack package)
    {
      Throw.ForNull(package);

      // A missing key leaves that parameter unchanged. The string read comes first; when it yields
      // null, the entry is read as a double that starts from the current value.
      Parameter p = package.Parameters[
        "Measurement.Synchronous.Offset"];
      if (p != null)
      {
        string expr = null;
        p.GetValue(ref expr);
        if (expr != null)
          this.OffsetScript = expr;
        else
        {
          double val = base.Offset.Value;
          p.GetValue(ref val);
          // Assigning through base leaves any existing OffsetScript in place, unlike the Offset
          // setter.
          base.Offset =
            new FullScaleQualifiedDouble(val);
        }
      }

      p = package.Parameters["Measurement.Synchronous.Ratio"];
      if (p != null)
      {
        string expr = null;
        p.GetValue(ref expr);
        if (expr != null)
          this.RatioScript = expr;
        else
        {
          double val = base.Ratio.Value;
          p.GetValue(ref val);
          // Assigning through base leaves any existing RatioScript in place.
          base.Ratio =
            new FullScaleQualifiedDouble(val);
        }
      }

      p = package.Parameters[
        "Measurement.Synchronous.Compliance"];
      if (p != null)
      {
        string expr = null;
        p.GetValue(ref expr);
        if (expr != null)
          this.ComplianceScript = expr;
        else
        {
          double val = base.Compliance.Value;
          p.GetValue(ref val);
          base.Compliance =
            new FullScaleQualifiedDouble(val);
        }
      }

      p = package.Parameters[
        "Measurement.Synchronous.PowerCompliance"];
      if (p != null)
      {
        string expr = null;
        p.GetValue(ref expr);
        if (expr != null)
          this.PowerComplianceScript = expr;
        else
        {
          double val = base.PowerCompliance.Value;
          p.GetValue(ref val);
          try
          {
            // The override also clears any power compliance script.
            this.PowerCompliance = new FullScaleQualifiedDouble(val);
          }
          catch (SmuPwrCmpOutOfRangeException e)
          {
            // When the setter rejects the value with SmuPwrCmpOutOfRangeException and its
            // magnitude is at most WrongMaxPower, RightMaxPower is assigned instead; anything
            // larger is rethrown. A negative value within the bound is handled the same way, since
            // Math.Abs is compared.
            if (Math.Abs(val) <= IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower)
              this.PowerCompliance =
                new FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
            else
              throw e;
          }
        }
      }
    }
    #endregion

    private void EvaluateOffsetScript(
      IScriptContext context)
    {
      // A null script keeps the base literal; otherwise the evaluated number replaces it.
      if (this.offsetScript == null)
        return;

      try
      {
        // Writing through base bypasses the override, so OffsetScript stays set for later Pack or
        // Evaluate calls.
        base.Offset = context.EvaluateAsNumeric(
          this.offsetScript);
      }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluateRatioScript(
      IScriptContext context)
    {
      if (this.ratioScript == null)
        return;

      try
      {
        // Writing through base keeps RatioScript set. A NonNumericScriptException propagates and
        // leaves the ratio unassigned.
        base.Ratio = context.EvaluateAsNumeric(
          this.ratioScript);
      }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluateComplianceScript
      (IScriptContext context)
    {
      if (this.complianceScript == null)
        return;

      try
      {
        // Writing through base keeps ComplianceScript set.
        base.Compliance =
          context.EvaluateAsNumeric(
            this.complianceScript);
      }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluatePowerComplianceScript(
      IScriptContext context)
    {
      if (this.powerComplianceScript == null)
        return;

      try
      {
        // No SmuPwrCmpOutOfRangeException fallback applies here, unlike Unpack, so anything
        // base.PowerCompliance throws reaches Evaluate's caller.
        base.PowerCompliance =
          context.EvaluateAsNumeric(
            this.powerComplianceScript);
      }
      catch (NonNumericScriptException)
      {
        throw;
      }
    }
  }
}
