/*
 * Keeps an ordered set of command setups whose new elements are CommandScript objects, because
 * CreateSetup is overridden to build a CommandScript on the sequence's Context. Add and both
 * interface members cast the base class's CommandSetup elements back to CommandScript or
 * ICommandScript, so those casts succeed only for elements of that type.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class CommandScriptSequence : CommandSetupSequence, ICommandScriptSequence
    {
        public CommandScriptSequence() { }
        public CommandScriptSequence(CommandSetup[] setups) : base(setups) { }
        protected CommandScriptSequence(CommandScriptSequence x) : base(x) { }

        ICommandScript ICommandScriptSequence.this[int index]
        {
            // The cast goes through object so the compiler accepts it, and it throws
            // InvalidCastException if the stored element is not an ICommandScript.
            get { return (ICommandScript)(object)this[index]; }
        }
        ICommandScript ICommandScriptSequence.Add()
        {
            return Add();
        }

        public new CommandScript Add()
        {
            return (CommandScript)(object)base.Add();
        }

        public override object Clone()
        {
            // Copies through the protected copy constructor, which passes this sequence to the
            // base copy constructor.
            return new CommandScriptSequence(this);
        }

        protected override CommandSetup CreateSetup()
        {
            return new CommandScript(Context);
        }
    }

}
