/*
 * Keeps an ordered sequence of SPGU pulse setups whose elements are script-capable. The Create
 * override is the factory hook through which the base sequence builds new elements. The explicit
 * interface indexer exposes those elements as ISpguPulseScript.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  public class SpguPulseScriptSequence :  SpguPulseSetupSequence,
                                          ISpguPulseScriptSequence
  {
    public SpguPulseScriptSequence()
    {
    }

    public SpguPulseScriptSequence(SpguPulseSetup[] setups)
        : base(setups)
    {
    }

    public SpguPulseScriptSequence(SpguPulseScriptSequence x)
        : base(x)
    {
    }

    ISpguPulseScript ISpguPulseScriptSequence.this[int index]
    {
      get
      {
        // The cast holds for elements made by Create; any element supplied through the array
        // constructor must already be an ISpguPulseScript.
        return (ISpguPulseScript)this[index];
      }
    }

    public override object Clone()
    {
      return new SpguPulseScriptSequence(this);
    }

    /// <summary>
    /// Makes each newly created element a SpguPulseScript rather than a plain setup.
    /// </summary>
    protected override SpguPulseSetup Create(ISetupContext context, SpguDescriptor spguDscr)
    {
      return new SpguPulseScript(context, spguDscr);
    }
  }
}
