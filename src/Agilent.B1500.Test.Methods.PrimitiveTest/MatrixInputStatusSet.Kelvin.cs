using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public partial class MatrixInputStatusSet
    {
        //------------------------------------------------
        //
        // Kelvin Pairs
        //
        // A Kelvin pair is a master (force) input and the slave (sense) input after it; the master is closed to an
        // odd output and the slave to the even output after it, and the pair is switched through its master.
        //
        //------------------------------------------------

        private SwmInputDescriptor AjustInput(SwmInputDescriptor dscr)
        {
            // A Kelvin slave is switched through its master, so a slave maps to the input before
            // it. For example, port 4 becomes port 3; any other input is returned unchanged.
            return this.IsKelvinSlave(dscr) ? new SwmInputDescriptor(dscr.PortNumber - 1) : dscr;
        }

        private SwmInputDescriptor GetKelvinSlave(SwmInputDescriptor dscr)
        {
            return this.IsKelvinMaster(dscr) ? new SwmInputDescriptor(dscr.PortNumber + 1) : null;
        }

        private void AssertValidKelvinPortPattern()
        {
            foreach (MatrixInputStatus port in this.ports)
            {
                SwmInputDescriptor slave = this.GetKelvinSlave(port.Dscr);
                if (slave == null) { continue; }

                // Walks odd outputs only, stopping when the even partner does not exist. For
                // example, it checks 1/2, then 3/4.
                for (int output = 1; this.IsValidOutput(output + 1); output += 2)
                {
                    bool force = this.IsClosed(port.Dscr, output);
                    bool sense = this.IsClosed(slave, output + 1);
                    // Force and sense must both be closed or both open, and neither may be closed
                    // to the other's output.
                    if (force != sense || this.IsClosed(port.Dscr, output + 1) || this.IsClosed(slave, output))
                    {
                        throw new FailToReadSwitchSetupException();
                    }
                }
            }
        }
    }
}
