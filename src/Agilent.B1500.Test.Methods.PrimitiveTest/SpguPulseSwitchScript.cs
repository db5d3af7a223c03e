/*
 * Represents an SPGU open-drain pulse switch whose mode, delay, width and normal state can each be
 * either a concrete value or a script string. Each script field overrides its concrete value while
 * it is non-null. Assigning the matching concrete property clears the script. Evaluate resolves
 * the scripts in the order mode, delay, width, normal. It writes the results back without clearing
 * the scripts. Pack writes script text when present and the concrete value otherwise. Unpack
 * reverses this: a recognized value becomes the concrete setting, and anything else is stored as a
 * script.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  public class SpguPulseSwitchScript: SpguPulseSwitchSetup,
                                      ISpguPulseSwitchScript
  {
    /// <summary>
    /// Each of these four fields is null when the corresponding concrete property is authoritative.
    /// </summary>
    private string modeScript;
    private string delayScript;
    private string widthScript;
    private string normalScript;

    public SpguPulseSwitchScript()
        : this(new NullSetupContext(), SpguDescriptor.CreateVirtual())
    {
    }

    public SpguPulseSwitchScript(ISetupContext context, SpguDescriptor spguDscr)
        : base(context, spguDscr)
    {
      this.modeScript   = null;
      this.delayScript  = null;
      this.widthScript  = null;
      this.normalScript = null;
    }

    public SpguPulseSwitchScript(SpguPulseSwitchScript x)
        : base(x)
    {
      this.modeScript   = x.modeScript;
      this.delayScript  = x.delayScript;
      this.widthScript  = x.widthScript;
      this.normalScript = x.normalScript;
    }

    public override bool Enabled
    {
      get
      {
        // A pending mode script counts as enabled even when the base mode alone would not.
        return (modeScript != null) || base.Enabled;
      }
    }

    public override IDescriptor Mode
    {
      get
      {
        return base.Mode;
      }
      set
      {
        base.Mode = value;
        modeScript = null;
      }
    }

    public string ModeScript
    {
      get
      {
        return modeScript;
      }
      // Unlike the other script setters, this one rejects null and leaves Mode unchanged. Clearing
      // a mode script therefore goes through the Mode setter.
      set
      {
        Verify.NotNull(value);
        modeScript = value;
      }
    }

    public override IQualifiedDouble Delay
    {
      get
      {
        return base.Delay;
      }
      set
      {
        base.Delay = value;
        delayScript = null;
      }
    }

    public string DelayScript
    {
      get
      {
        return delayScript;
      }
      // Null is accepted here and simply drops the script, leaving the current Delay in effect.
      set
      {
        delayScript = value;
      }
    }

    public override IQualifiedDouble Width
    {
      get
      {
        return base.Width;
      }
      set
      {
        base.Width = value;
        widthScript = null;
      }
    }

    public string WidthScript
    {
      get
      {
        return widthScript;
      }
      set
      {
        widthScript = value;
      }
    }

    public override IDescriptor Normal
    {
      get
      {
        return base.Normal;
      }
      set
      {
        base.Normal = value;
        normalScript = null;
      }
    }

    public string NormalScript
    {
      get
      {
        return normalScript;
      }
      set
      {
        normalScript = value;
      }
    }

    public override object Clone()
    {
      return new SpguPulseSwitchScript(this);
    }

    public void Evaluate(IScriptContext context)
    {
      Throw.ForNull(context);

      EvaluateModeScript(context);
      EvaluateDelayScript(context);
      EvaluateWidthScript(context);
      EvaluateNormalScript(context);
    }

    public void Pack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      if (modeScript != null)
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Mode", index, ModeScript);
      }
      else
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Mode", index, Mode.ToString());
      }

      // Delay and Width are packed as numbers, while Mode and Normal are packed as their
      // descriptor strings.
      if (DelayScript != null)
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Delay", index, DelayScript);
      }
      else
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Delay", index, Delay.Value);
      }

      if (WidthScript != null)
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Width", index, WidthScript);
      }
      else
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Width", index, Width.Value);
      }

      if (NormalScript != null)
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Normal", index, NormalScript);
      }
      else
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Normal", index, Normal.ToString());
      }
    }

    public void Unpack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      Parameter param = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Mode", index];
      if (param != null)
      {
        string value = null;
        param.GetValue(ref value);

        // A value found in PulseSwitchMode.Set goes through the Mode setter, which also clears
        // modeScript. Otherwise the raw string is kept as the script.
        var scriptOnly = PulseSwitchMode.FindInSet(value);
        if (scriptOnly != null)
          Mode = scriptOnly;
        else
          modeScript = value;
      }

      param = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Delay", index];
      if (param != null)
      {
        // The parameter is read first as a string; a non-null string is taken as script text.
        string value = null;
        param.GetValue(ref value);

        if (value != null)
        {
          delayScript = value;
        }
        else
        {
          // Seeded with the current delay, so valueDouble keeps that value unless GetValue
          // overwrites it.
          double valueDouble = Delay.Value;
          param.GetValue(ref valueDouble);
          try
          {
            // If SetDelay rejects the number with a SetupException, the number is kept as script
            // text via ToString. For example, a delay of 2.5 would become "2.5" in the current
            // culture's format, so the value survives until Evaluate.
            SetDelay(new FullScaleQualifiedDouble(valueDouble));
          }
          catch (SetupException)
          {
            DelayScript = valueDouble.ToString();
          }
        }
      }

      param = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Width", index];
      if (param != null)
      {
        string value = null;
        param.GetValue(ref value);

        if (value != null)
        {
          widthScript = value;
        }
        else
        {
          double valueDouble = Width.Value;
          param.GetValue(ref valueDouble);
          try
          {
            // Same fallback as for the delay: a width the setup rejects is stored as script text
            // instead of being lost.
            SetWidth(new FullScaleQualifiedDouble(valueDouble));
          }
          catch (SetupException)
          {
            WidthScript = valueDouble.ToString();
          }
        }
      }

      param = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.OpenDrainSwitch.Normal", index];
      if (param != null)
      {
        string value = null;
        param.GetValue(ref value);

        var scriptOnly = PulseSwitchNormalState.FindInSet(value);
        if (scriptOnly != null)
          Normal = scriptOnly;
        else
          normalScript = value;
      }
    }

    private void EvaluateModeScript(IScriptContext context)
    {
      if (modeScript == null)
        return;

      try
      {
        // Writes base.Mode directly so modeScript survives evaluation. A string outside
        // PulseSwitchMode.Set becomes a mode-specific out-of-options exception naming
        // SpguDscr.VName.
        base.Mode = DescriptorResolver.Resolve(context.EvaluateAsString(modeScript), PulseSwitchMode.Set);
      }
      catch (NonStringScriptException)
      {
        throw;
      }
      catch (UnresolvedDescriptorException e)
      {
        throw new SpguPulseSwitchModeOutOfOptionsException(e.Value, PulseSwitchMode.Set, SpguDscr.VName);
      }
    }

    private void EvaluateDelayScript(IScriptContext context)
    {
      if (delayScript == null)
        return;

      try
      {
        // SetDelay is used instead of the Delay setter, which would null delayScript. Exceptions
        // raised by SetDelay itself are not caught here.
        SetDelay(context.EvaluateAsNumeric(delayScript));
      }
      catch (NonNumericScriptException)
      {
        throw;
      }
    }

    private void EvaluateWidthScript(IScriptContext context)
    {
      if (widthScript == null)
        return;

      try
      {
        SetWidth(context.EvaluateAsNumeric(widthScript));
      }
      catch (NonNumericScriptException)
      {
        throw;
      }
    }

    private void EvaluateNormalScript(IScriptContext context)
    {
      if (normalScript == null)
        return;

      try
      {
        // As with the mode, base.Normal is assigned directly so the script is kept, and an
        // unresolved string is reported against PulseSwitchNormalState.Set.
        base.Normal = DescriptorResolver.Resolve(context.EvaluateAsString(normalScript), PulseSwitchNormalState.Set);
      }
      catch (NonStringScriptException)
      {
        throw;
      }
      catch (UnresolvedDescriptorException e)
      {
        throw new SpguPulseSwitchNormalOutOfOptionsException(e.Value, PulseSwitchNormalState.Set, SpguDscr.VName);
      }
    }
  }
}
