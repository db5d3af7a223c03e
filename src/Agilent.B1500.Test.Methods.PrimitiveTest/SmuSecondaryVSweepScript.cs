/*
 * Holds a secondary voltage sweep setup in which start, step width, step count, compliance and
 * power compliance can each be either a literal held by the base setup or a script string kept in
 * this class. Assigning a literal through an overridden setter discards that parameter's script.
 * Evaluate resolves each pending script through an IScriptContext and writes the number straight
 * into the base, so the script stays set. Pack and Unpack move the same five parameters to and
 * from an IParameterPack under Measurement.Secondary keys at index 0, carrying the script text
 * when present and the literal otherwise. Stop reports an invalid NaN while a script it depends on
 * is set.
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
  ///   Voltage SMU secondary sweep primitive script.
  /// </summary>
  [XmlRoot("SmuSecondaryVSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class SmuSecondaryVSweepScript : 
    SmuSecondaryVSweepSetup, ISmuSecondaryVSweepScript,
    IScript, IPackable
  {
    /// <summary>
    /// Script text for each parameter; null means the base literal is in effect, and a non-null
    /// script takes precedence in Pack. Only these strings are exposed as plain properties, while
    /// the numeric overrides are marked XmlIgnore.
    /// </summary>
    private string startScript;
    private string stepWidthScript;
    private string stepCountScript;
    private string complianceScript;
    private string powerComplianceScript;

    #region constructor

    /// <summary>
    ///   Initializes a new instance of the
    ///   <see cref = "SmuSecondaryVSweepScript" /> class.
    /// </summary>
    public SmuSecondaryVSweepScript()
    {
      startScript       = null;
      stepWidthScript   = null;
      stepCountScript   = null;
      complianceScript  = null;
      powerComplianceScript = null;
    }

    /// <summary>
    ///   Copy constructor.
    /// </summary>
    /// <param name="x">
    ///   Object to be cloned.
    /// </param>
    protected SmuSecondaryVSweepScript(SmuSecondaryVSweepScript x)
      : base(x)
    {
      // Strings are immutable, so sharing the references leaves the clone's scripts independent of
      // this instance.
      startScript = x.startScript;
      stepWidthScript = x.stepWidthScript;
      stepCountScript = x.stepCountScript;
      complianceScript = x.complianceScript;
      powerComplianceScript =
        x.powerComplianceScript;

    }

    #endregion

    #region ISmuSweepScript Members

    /// <summary>
    ///   Start value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble Start
    {
      get { return base.Start; }
      
      set
      {
        base.Start = value;
        // Clearing the script makes the new literal the one in effect. Without this, Pack would
        // keep writing the old script and Evaluate would overwrite this value.
        StartScript = null;
      }
    }

    /// <summary>Extension. Start value script.</summary>
    public string StartScript
    {
      get { return this.startScript; }
      // Setting a script leaves base.Start unchanged, so the old literal remains until Evaluate
      // replaces it.
      set { this.startScript = value; }
    }

    /// <summary>
    ///   Stop value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble Stop
    {
      get
      {
        // While a start, step width or step count script is set, the base values need not match
        // it; for example, UnpackStep stores width 0 next to a width script. Evaluate never clears
        // scripts, so NaN is still returned after evaluation as long as any of the three is set.
        if (
          (this.startScript != null) ||
          (this.stepWidthScript != null) ||
          (this.stepCountScript != null)
          )
        {
          return new FullScaleQualifiedDouble(
            Double.NaN, new InvalidValidityQualifier());
        }

        return base.Stop;
      }
    }

    /// <summary>
    ///   Step value.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble StepWidth
    {
      get { return base.StepWidth; }
      
      set
      {
        base.StepWidth = value;
        // Same rule as Start: a literal step width drops the step width script.
        StepWidthScript = null;
      }
    }

    /// <summary>Extension. Step script.</summary>
    public string StepWidthScript
    {
      get { return this.stepWidthScript; }
      set { this.stepWidthScript = value; }
    }

    /// <summary>
    ///   Step count.
    /// </summary>
    [XmlIgnore]
    public override IQualifiedDouble StepCount
    {
      get { return base.StepCount; }
      
      set
      {
        base.StepCount = value;
        // A literal count drops the count script; UnpackStepCount relies on this.
        StepCountScript = null;
      }
    }

    /// <summary>Extension. Step count script.</summary>
    public string StepCountScript
    {
      get { return this.stepCountScript; }
      set { this.stepCountScript = value; }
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
        ComplianceScript = null;
      }
    }

    /// <summary>Extension. Compliance script.</summary>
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
        // Unpack assigns literal power compliance through this setter, so an unpacked number also
        // removes any earlier script.
        PowerComplianceScript = null;
      }
    }

    /// <summary>Extension. 
    /// Power compliance script.</summary>
    public string PowerComplianceScript
    {
      get { return this.powerComplianceScript; }
      set
      {
        // Text that ParseAsPowerCompliance accepts is not stored, and the field keeps its previous
        // content. Only text rejected with ArgumentException is kept as a script. Any other
        // exception from the parse propagates to the caller.
        try { this.ParseAsPowerCompliance(value); }
        catch (ArgumentException)
        { this.powerComplianceScript = value; }
      }
    }

    #endregion

    #region ICloneable Members

    /// <summary>
    ///   Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    ///   A new object that is a copy of this instance.
    /// </returns>
    public override object Clone()
    {
      return new SmuSecondaryVSweepScript(this);
    }

    #endregion

    #region IScript Members

    /// <summary>Object script evaluation method.</summary>
    /// <param name="context">Script evaluation context.</param>
    public void Evaluate(IScriptContext context)
    {
      // Parameters are resolved in this order. If one step throws, the earlier ones are already
      // updated and the later scripts stay unevaluated.
      Throw.ForNull(context);

      this.EvaluateStartScript(context);
      this.EvaluateStepScripts(context);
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

      // Each parameter is written once under its key, as script text when a script is set and
      // otherwise as the numeric Value of the base literal. Unpack reads the string form first to
      // tell the two apart.
      if (this.StartScript != null)
      {
        package.AddParameter(
          "Measurement.Secondary.Start", 0, this.StartScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Secondary.Start", 0, 
          base.Start.Value);
      }

      // The StepCount getter returns base.StepCount, so this is the same value the other branches
      // read from base.
      if (this.StepCountScript != null)
      {
        package.AddParameter(
          "Measurement.Secondary.Count", 0, this.StepCountScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Secondary.Count", 0, this.StepCount.Value);
      }

      if (this.StepWidthScript != null)
      {
        package.AddParameter(
          "Measurement.Secondary.Step", 0, this.StepWidthScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Secondary.Step", 0, 
          base.StepWidth.Value);
      }

      if (this.ComplianceScript != null)
      {
        package.AddParameter(
          "Measurement.Secondary.Compliance", 0, 
          this.ComplianceScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Secondary.Compliance", 0, 
          base.Compliance.Value);
      }

      if (this.PowerComplianceScript != null)
      {
        package.AddParameter(
          "Measurement.Secondary.PowerCompliance", 0,
          this.PowerComplianceScript);
      }
      else
      {
        package.AddParameter(
          "Measurement.Secondary.PowerCompliance", 0,
          base.PowerCompliance.Value);
      }
    }

    /// <summary>Object unpacking method.</summary>
    /// <param name="package">Parent parameter pack.</param>
    public void Unpack(IParameterPack package)
    {
      Throw.ForNull(package);

      // A missing key leaves the parameter as it was. The string read comes first; when it yields
      // null, the entry is read as a double that starts from the current value.
      Parameter p = package.Parameters[
        "Measurement.Secondary.Start"];
      if (p != null)
      {
        string expr = null;
        p.GetValue(ref expr);
        if (expr != null)
          this.StartScript = expr;
        else
        {
          double val = base.Start.Value;
          p.GetValue(ref val);
          // Assigning through base leaves any existing StartScript in place, unlike the Start
          // setter.
          base.Start =
            new FullScaleQualifiedDouble(val);
        }
      }

      Parameter stepRange =
        package.Parameters["Measurement.Secondary.Step"];
      Parameter countRange =
        package.Parameters["Measurement.Secondary.Count"];

      // When both step keys are present, UnpackStep resolves them together so that SetStep
      // receives width and count in one call. Otherwise only the key that is present is handled.
      if ((stepRange != null) && (countRange != null))
        this.UnpackStep(stepRange, countRange);
      else if (stepRange != null)
        this.UnpackStepWidth(
          package.Parameters["Measurement.Secondary.Step"]);
      else if (countRange != null)
        this.UnpackStepCount(
          package.Parameters["Measurement.Secondary.Count"]);

      p = package.Parameters[
        "Measurement.Secondary.Compliance"];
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
        "Measurement.Secondary.PowerCompliance"];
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
            // Going through the override clears any power compliance script.
            this.PowerCompliance = new FullScaleQualifiedDouble(
              val);   
          }
          catch (SmuPwrCmpOutOfRangeException e)
          {
            // A value the setter rejects with SmuPwrCmpOutOfRangeException is replaced by
            // RightMaxPower when its magnitude is at most WrongMaxPower, and anything larger is
            // rethrown. Because Math.Abs is compared, a negative value within that bound also
            // becomes RightMaxPower.
            if (Math.Abs(val) <= IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower)
              this.PowerCompliance = 
                new FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
            else
              throw e;              
          }
        }
      }
    }

    /// <summary>
    /// Each entry is read both as a string and as a double seeded with the current value. The four
    /// script/literal combinations below then decide what reaches SetStep.
    /// </summary>
    private void UnpackStep(Parameter width, Parameter count)
    {
      string widthScript = null;
      double widthVal = base.StepWidth.Value;
      width.GetValue(ref widthScript);
      width.GetValue(ref widthVal);
      string countScript = null;
      double countVal = this.StepCount.Value;
      count.GetValue(ref countScript);
      count.GetValue(ref countVal);

      // Both are literals, so they go to SetStep as a pair.
      if ((widthScript == null) && (countScript == null))
        this.SetStep(
          new FullScaleQualifiedDouble(widthVal),
          new FullScaleQualifiedDouble(countVal)
          );
      else if ((widthScript != null) && (countScript == null))
      {
        // Width is scripted and count is literal. For example, width script "w" with count 11
        // gives SetStep(0, 11), then StepWidthScript = "w". The 0 remains until Evaluate runs.
        this.SetStep(
          new FullScaleQualifiedDouble(0),
          new FullScaleQualifiedDouble(countVal)
          );
        this.StepWidthScript = widthScript;
      }
      else if ((widthScript == null) && (countScript != null))
      {
        // Count is scripted and width is literal, so SetStep gets the literal width with count 1,
        // and the count script is stored next.
        this.SetStep(
          new FullScaleQualifiedDouble(widthVal),
          new FullScaleQualifiedDouble(1)
          );
        this.StepCountScript = countScript;
      }
      else
      {
        // Both are scripted: base step values are left untouched and only the two scripts are
        // stored.
        this.StepWidthScript = widthScript;
        this.StepCountScript = countScript;
      }
    }

    /// <summary>
    /// Used when only the step key is present. A literal goes straight into base.StepWidth without
    /// SetStep, leaving StepCount and any width script unchanged.
    /// </summary>
    private void UnpackStepWidth(
      Parameter item)
    {
      string expr = null;
      item.GetValue(ref expr);
      if (expr != null)
        this.StepWidthScript = expr;
      else
      {
        double val =
          base.StepWidth.Value;
        item.GetValue(ref val);
        base.StepWidth =
          new FullScaleQualifiedDouble(val);
      }
    }

    /// <summary>
    /// Used when only the count key is present. Here a literal goes through the StepCount override,
    /// which also clears StepCountScript, unlike the width path.
    /// </summary>
    private void UnpackStepCount(
      Parameter item)
    {
      string expr = null;
      item.GetValue(ref expr);
      if (expr != null)
        this.StepCountScript = expr;
      else
      {
        double val =
          this.StepCount.Value;
        item.GetValue(ref val);
        this.StepCount =
          new FullScaleQualifiedDouble(val);
      }
    }

    #endregion

    /// <summary>
    /// A null script keeps the base literal. Otherwise the evaluated number replaces base.Start,
    /// and the script stays set for later Pack or Evaluate calls.
    /// </summary>
    private void EvaluateStartScript(
      IScriptContext context)
    {
      if (this.startScript == null)
        return;

      // A NonNumericScriptException reaches Evaluate's caller unchanged, and base.Start is not
      // assigned.
      try { base.Start = context.EvaluateAsNumeric(
              this.startScript); }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluateStepScripts(
      IScriptContext context)
    {
      // With both step scripts set, the two results go to SetStep together. Otherwise each script
      // that is present is evaluated alone, count before width.
      if ((this.stepCountScript != null) &&
          (this.stepWidthScript != null))
      {
        this.SetStep(
          context.EvaluateAsNumeric(this.stepWidthScript),
          context.EvaluateAsNumeric(this.stepCountScript)
          );
      }
      else
      {
        this.EvaluateStepCountScript(context);
        this.EvaluateStepWidthScript(context);
      }
    }

    private void EvaluateStepCountScript(
      IScriptContext context)
    {
      if (this.stepCountScript == null)
        return;

      // Writing through base bypasses the override, so StepCountScript is not cleared.
      try { base.StepCount = context.EvaluateAsNumeric(
              this.stepCountScript); }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluateStepWidthScript(
      IScriptContext context)
    {
      if (this.stepWidthScript == null)
        return;

      try { base.StepWidth = context.EvaluateAsNumeric(
              this.stepWidthScript); }
      catch (NonNumericScriptException)
      { throw; }
    }

    private void EvaluateComplianceScript(
      IScriptContext context)
    {
      if (this.complianceScript == null)
        return;

      try { base.Compliance = context.EvaluateAsNumeric(
              this.complianceScript); }
      catch (NonNumericScriptException)
      { throw; }
    }

    /// <summary>
    ///   Power compliance evaluation routine.
    /// </summary>
    /// <param name="context">
    ///   Script evaluation context.
    /// </param>
    private void EvaluatePowerComplianceScript(
      IScriptContext context)
    {
      if (this.powerComplianceScript == null)
        return;

      // Unlike Unpack, no SmuPwrCmpOutOfRangeException fallback applies here, so anything
      // base.PowerCompliance throws propagates.
      try { base.PowerCompliance = context.EvaluateAsNumeric(
              this.powerComplianceScript); }
      catch (NonNumericScriptException)
      { throw; }
    }
  }
}
