/*
 * A matrix script step whose behaviour comes from a MatrixInstructionDefinition built by
 * MatrixInstructionDefinitionProvider. Setup, Evaluate and save data are all passed through to
 * that definition. When the provider rejects a descriptor or saved data with ArgumentException,
 * the constructors fall back to an open-all definition, so an instance always holds a definition.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.DataModels.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class MatrixInstruction : MatrixSetupScript, IMatrixInstruction
    {
        //------------------------------------------------
        //
        // Public Constructors
        //
        //------------------------------------------------

        public MatrixInstruction(IMatrixSetupContext context)
            : this(context, MatrixInstructionDescriptor.DefaultInstruction)
        {
        }

        public MatrixInstruction(IMatrixSetupContext context, IMatrixInstructionDescriptor dscr)
            : base(context)
        {
            try
            {
                this.definition = MatrixInstructionDefinitionProvider.Create(context, dscr);
            }
            catch (ArgumentException)
            {
                // An unknown descriptor produces an open-all instruction instead of failing
                // construction.
                this.definition = MatrixInstructionDefinitionProvider.Create(context, MatrixInstructionDescriptor.OpenAll);
            }
        }

        public MatrixInstruction(IMatrixSetupContext context, MatrixInstructionData data)
            : base(context)
        {
            try
            {
                this.definition = MatrixInstructionDefinitionProvider.Create(context, data);
            }
            catch (ArgumentException)
            {
                // Saved data that cannot be turned into a definition also falls back to open-all.
                MatrixInstructionDescriptor dscr = MatrixInstructionDescriptor.OpenAll;
                this.definition = MatrixInstructionDefinitionProvider.Create(context, dscr);
            }
        }

        //------------------------------------------------
        //
        // Public Properties
        //
        //------------------------------------------------

        IMatrixInstructionDescriptor IMatrixInstruction.Instruction
        {
            get { return this.definition.Instruction; }
            // Null or rejected descriptors leave the current definition in place. A successful
            // change replaces the definition, and the old definition's settings are dropped.
            set { if (value == null) { return; } try { this.definition = MatrixInstructionDefinitionProvider.Create(this.context, value); } catch (ArgumentException) { } }
        }

        IMatrixInstructionDescriptorSet IMatrixInstruction.InstructionCandidates
        {
            // The candidates are one static set shared by all instances and do not depend on this
            // object's context.
            get { return MatrixInstructionDescriptor.InstructionSet; }
        }

        IMatrixInstructionDefinition IMatrixInstruction.Definition
        {
            get { return this.definition; }
        }
        
        /// <summary>
        /// For XML Serializer
        /// </summary>
        public MatrixInstructionDefinition Definition
        {
            get { return this.definition; }
        }

        //------------------------------------------------
        //
        // Public Methods
        //
        //------------------------------------------------

        public MatrixInstructionData CreateDataForSave()
        {
            return this.definition.CreateDataForSave();
        }

        public override MatrixSetup Setup()
        {
            return definition.Setup();
        }

        public override void Evaluate(IScriptContext context)
        {
            this.definition.Evaluate(context);
        }

        public override void Preset(IMatrixSetupContext context)
        {
            // The base class and the definition both receive the new context, so the definition
            // dispatches against the same matrix as the script.
            base.Preset(context);
            this.definition.Preset(context);
        }

        //------------------------------------------------
        //
        // Private Members
        //
        //------------------------------------------------

        private MatrixInstructionDefinition definition;
    }
}
