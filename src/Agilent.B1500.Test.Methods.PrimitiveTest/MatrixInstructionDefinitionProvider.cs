/*
 * Creates instruction definitions from six prototypes built once in the static constructor against
 * a throwaway context. Create finds the prototype whose Instruction equals the requested
 * descriptor, clones it and presets the clone with the caller's context. The overload that takes
 * data parses the instruction name first and then loads the saved settings into the clone.
 */
using System;

using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class MatrixInstructionDefinitionProvider
    {
        /// <summary>
        /// These prototypes are used only for matching and cloning and are never returned
        /// themselves.
        /// </summary>
        private static readonly MatrixInstructionDefinition[] Set;

        static MatrixInstructionDefinitionProvider()
        {
            // This context exists only so the prototypes can be constructed; each clone is given
            // the real context through Preset.
            MatrixSetupContext dummy = new MatrixSetupContext(new MatrixConfiguration());
            Set = new MatrixInstructionDefinition[]
            {
                new MatrixSwitchSetupDefinition(dummy),
                new MatrixCloseRangeDefinition(dummy),
                new MatrixOpenAllDefinition(dummy),
                new MatrixOpenInputDefinition(dummy),
                new MatrixOpenOutputDefinition(dummy),
                new MatrixOpenRangeDefinition(dummy)
            };
        }

        public static MatrixInstructionDefinition Create(IMatrixSetupContext context, 
            IMatrixInstructionDescriptor dscr)
        {
            foreach (MatrixInstructionDefinition candidate in Set)
	        {
                if (candidate.Instruction.Equals(dscr))
                {
                    // Instruction definition is stateful so that having to clone before use.

                    MatrixInstructionDefinition definition = (MatrixInstructionDefinition)candidate.Clone();
                    definition.Preset(context);
                    return definition;
                }
            }
            // A descriptor that matches no prototype throws ArgumentException, which
            // MatrixInstruction catches in order to fall back to open-all.
            throw new ArgumentException();
        }

        public static MatrixInstructionDefinition Create(IMatrixSetupContext context, 
            MatrixInstructionData data)
        {
            MatrixInstructionDescriptor dscr = MatrixInstructionDescriptor.Parse(data.Instruction);

            MatrixInstructionDefinition definition = 
                Create(context, (IMatrixInstructionDescriptor)dscr);

            // The saved settings are applied after the definition has been cloned and preset, so
            // they override the prototype's defaults.
            definition.SetData(data);

            return definition;
        }
    }
}
