/*
 * Holds the SPGU run control, choosing between continuous, burst and duration run modes, each
 * supplied to the base as a script-capable object. Effective names the active mode. Evaluate runs
 * only that mode, and only if it implements IScript. Pack records the selected type and delegates
 * to the burst and duration modes; Unpack reselects Effective from the stored type and then
 * unpacks those same two modes.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  public class SpguRunControlScript: SpguRunControlSetup,
                                     ISpguRunControlScript
  {
    public SpguRunControlScript()
        : this(new NullSetupContext())
    {
    }

    /// <summary>
    /// Passing the script variants here is what makes the casts in the Continuous, Burst and
    /// Duration properties succeed.
    /// </summary>
    public SpguRunControlScript(ISetupContext context)
        : base(context, new SpguContinuousRunModeScript(), new SpguBurstRunModeScript(), new SpguDurationRunModeScript())
    {
    }

    protected SpguRunControlScript(SpguRunControlScript x)
        : base(x)
    {
    }

    ISpguContinuousRunModeScript ISpguRunControlScript.Continuous
    {
      get
      {
        return (ISpguContinuousRunModeScript)base.Continuous;
      }
    }

    public SpguContinuousRunModeScript Continuous
    {
      get
      {
        return (SpguContinuousRunModeScript)base.Continuous;
      }
    }

    ISpguBurstRunModeScript ISpguRunControlScript.Burst
    {
      get
      {
        return (ISpguBurstRunModeScript)base.Burst;
      }
    }

    public SpguBurstRunModeScript Burst
    {
      get
      {
        return (SpguBurstRunModeScript)base.Burst;
      }
    }

    ISpguDurationRunModeScript ISpguRunControlScript.Duration
    {
      get
      {
        return (ISpguDurationRunModeScript)base.Duration;
      }
    }

    public SpguDurationRunModeScript Duration
    {
      get
      {
        return (SpguDurationRunModeScript)base.Duration;
      }
    }

    public override object Clone()
    {
      return new SpguRunControlScript(this);
    }

    public void Evaluate(IScriptContext context)
    {
      Throw.ForNull(context);

      // Inactive modes are never evaluated, so their scripts are not checked until they become
      // Effective.
      IScript effectiveScript = Effective as IScript;
      if (effectiveScript != null)
        effectiveScript.Evaluate(context);
    }

    public void Pack(IParameterPack package)
    {
      Throw.ForNull(package);

      package.AddParameter("Measurement.Spgu.RunControl.Type", 0, Type.ToString());

      Burst.Pack(package);
      Duration.Pack(package);
    }

    public void Unpack(IParameterPack package)
    {
      Throw.ForNull(package);

      Parameter param = package.Parameters["Measurement.Spgu.RunControl.Type"];
      if (param != null)
      {
        string value = null;
        param.GetValue(ref value);

        // An unknown or unrecognized type string leaves Effective as it was. For example, "Burst"
        // selects the Burst instance, whatever mode was active before.
        var type = RunType.FindInSet(value);
        if (type != null)
        {
          if (type.Equals(RunType.Continuous))
            Effective = Continuous;
          else if (type.Equals(RunType.Burst))
            Effective = Burst;
          else if (type.Equals(RunType.Duration))
            Effective = Duration;
        }
      }

      // Burst and Duration are unpacked whichever mode was selected, so both keep their stored
      // settings.
      Burst.Unpack(package);
      Duration.Unpack(package);
    }
  }
}
