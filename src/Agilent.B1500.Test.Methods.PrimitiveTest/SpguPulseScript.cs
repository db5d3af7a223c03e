/*
 * Holds an SPGU pulse setup where the pulse type may be either a fixed descriptor or a script
 * string that is resolved later. The primary source, secondary source and pulse switch are
 * script-capable objects handed to the base class. Evaluate resolves the pulse type script first
 * and then delegates to those three children in a fixed order. Pack and Unpack do the same for
 * parameter packages: the own pulse type is handled first, then each child under the same index.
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
  public class SpguPulseScript: SpguPulseSetup,
                                ISpguPulseScript
  {
    /// <summary>
    /// Script text for the pulse type; null means the plain PulseType descriptor is authoritative.
    /// </summary>
    private string pulseTypeScript;

    /// <summary>
    /// Uses a null setup context and a virtual SPGU descriptor, so an instance can exist without
    /// real hardware.
    /// </summary>
    public SpguPulseScript()
        : this(new NullSetupContext(), SpguDescriptor.CreateVirtual())
    {
    }

    public SpguPulseScript(ISetupContext context, SpguDescriptor spguDscr)
        : this(context, spguDscr, new SpguPrimaryPulseSourceScript(), new SpguSecondaryPulseSourceScript(),
               new SpguPulseSwitchScript())
    {
    }

    /// <summary>
    /// Supplies script-typed children to the base, which is what lets the Primary, Secondary and
    /// PulseSwitch casts below succeed.
    /// </summary>
    protected SpguPulseScript(ISetupContext context,
                              SpguDescriptor spguDscr,
                              SpguPrimaryPulseSourceScript primary,
                              SpguSecondaryPulseSourceScript secondary,
                              SpguPulseSwitchScript pulseSwitch)
        : base(context, spguDscr, primary, secondary, pulseSwitch)
    {
      this.pulseTypeScript = null;
    }

    protected SpguPulseScript(SpguPulseScript x)
        : base(x)
    {
      pulseTypeScript = x.pulseTypeScript;
    }

    public override IDescriptor PulseType
    {
      get
      {
        return base.PulseType;
      }
      // Assigning a concrete type discards any pending script, so a later Pack writes the
      // descriptor instead of stale script text.
      set
      {
        base.PulseType = value;
        pulseTypeScript = null;
      }
    }

    public string PulseTypeScript
    {
      get
      {
        return pulseTypeScript;
      }
      // Order matters: the PulseType setter nulls pulseTypeScript, so it must run before the
      // script is stored or the new script would be wiped. ThreeLevel is a placeholder until
      // Evaluate resolves the script.
      set
      {
        PulseType = SpguPulseType.ThreeLevel;
        pulseTypeScript = value;
      }
    }

    ISpguPulseSourceScript ISpguPulseScript.Primary
    {
      get
      {
        return (ISpguPulseSourceScript)base.Primary;
      }
    }

    public SpguPrimaryPulseSourceScript Primary
    {
      get
      {
        return (SpguPrimaryPulseSourceScript)base.Primary;
      }
    }

    ISpguPulseSourceScript ISpguPulseScript.Secondary
    {
      get
      {
        return (ISpguPulseSourceScript)base.Secondary;
      }
    }

    public SpguSecondaryPulseSourceScript Secondary
    {
      get
      {
        return (SpguSecondaryPulseSourceScript)base.Secondary;
      }
    }

    ISpguPulseSwitchScript ISpguPulseScript.PulseSwitch
    {
      get
      {
        return (ISpguPulseSwitchScript)base.PulseSwitch;
      }
    }

    public SpguPulseSwitchScript PulseSwitch
    {
      get
      {
        return (SpguPulseSwitchScript)base.PulseSwitch;
      }
    }

    public override object Clone()
    {
      return new SpguPulseScript(this);
    }

    /// <summary>
    /// The pulse type is resolved before the children are evaluated.
    /// </summary>
    public void Evaluate(IScriptContext context)
    {
      Throw.ForNull(context);

      EvaluatePulseTypeScript(context);

      Primary.Evaluate(context);
      Secondary.Evaluate(context);
      PulseSwitch.Evaluate(context);
    }

    public void Pack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      // A pending script wins over the descriptor, so round-tripping keeps the unevaluated text.
      if (pulseTypeScript != null)
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.PulseType", index, PulseTypeScript);
      }
      else
      {
        package.AddParameter("Measurement.Spgu.Pulse.PulseUnit.PulseType", index, PulseType.ToString());
      }

      Primary.Pack(package, index);
      Secondary.Pack(package, index);
      PulseSwitch.Pack(package, index);
    }

    public void Unpack(IParameterPack package, int index)
    {
      Throw.ForNull(package);

      Parameter param = package.Parameters["Measurement.Spgu.Pulse.PulseUnit.PulseType", index];
      if (param != null)
      {
        string value = null;
        param.GetValue(ref value);

        // A value naming a known pulse type restores it directly; anything else is kept as script
        // text with ThreeLevel as the placeholder. For example, "ThreeLevel" becomes a descriptor,
        // while an expression string becomes pulseTypeScript.
        var type = SpguPulseType.FindInSet(value);
        if (type != null)
        {
          PulseType = type;
        }
        else
        {
          // Same order as in the PulseTypeScript setter: set the type first, then the script,
          // because the override clears the field.
          PulseType       = SpguPulseType.ThreeLevel;
          pulseTypeScript = value;
        }
      }

      Primary.Unpack(package, index);
      Secondary.Unpack(package, index);
      PulseSwitch.Unpack(package, index);
    }

    private void EvaluatePulseTypeScript(IScriptContext context)
    {
      if (pulseTypeScript == null)
        return;

      try
      {
        // Writes base.PulseType directly rather than the override, which would null
        // pulseTypeScript and lose the script after one evaluation.
        base.PulseType = DescriptorResolver.Resolve(context.EvaluateAsString(pulseTypeScript), SpguPulseType.Set);
      }
      catch (NonStringScriptException)
      {
        throw;
      }
      catch (UnresolvedDescriptorException e)
      {
        throw new SpguPulseTypeOutOfOptionsException(e.Value, SpguPulseType.Set, VName);
      }
    }
  }
}
