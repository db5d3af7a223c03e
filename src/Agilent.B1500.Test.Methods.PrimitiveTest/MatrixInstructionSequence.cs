/*
 * Keeps an ordered list of matrix instructions that can be built from saved data, edited by
 * adding, removing and moving entries, turned back into saved data, and run as one script.
 * MatrixInstructionSequence wraps each MatrixInstructionData in a MatrixInstruction that shares
 * the sequence's setup context. Its Setup, Evaluate and Preset calls visit the instructions in
 * list order. MatrixInstructionSequenceData is the saved form and is XML-serialized through its
 * Instructions list. Its Pack and Unpack move the list to and from a parameter package, where each
 * instruction is tagged by its position and rebuilt from its stored name.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using System.Collections;
    using System.Xml.Serialization;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;

    using Desc = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;


    public class MatrixInstructionSequence : MatrixSetupScript, IMatrixInstructionSequence
    {
        /// <summary>
        /// Value that MaxCount returns; the list itself is not trimmed to it here.
        /// </summary>
        private const int maxCount = 20;

        /// <summary>
        /// Holds MatrixInstruction objects in execution order, and the indexer, Setup, Evaluate,
        /// Preset and CreateDataForSave all depend on that order.
        /// </summary>
        private ArrayList sequence;


        public MatrixInstructionSequence(Desc.IMatrixSetupContext context)
            : this(context, new MatrixInstructionSequenceData())
        { }

        public MatrixInstructionSequence(Desc.IMatrixSetupContext context, MatrixInstructionSequenceData data)
            : base(context)
        {
            // Null data is rejected here, before BuildSequence would iterate it.
            Throw.ForNull(data);

            this.sequence = MatrixInstructionSequence.BuildSequence(context, data);
        }


        #region IMatrixInstructionSequence members

        public int MaxCount
        {
            get
            {
                return maxCount;
            }
        }

        public int Count
        {
            get
            {
                return this.sequence.Count;
            }
        }

        /// <summary>
        /// Explicit interface indexer that returns the same object as the typed indexer; an index
        /// out of range throws from the ArrayList.
        /// </summary>
        IMatrixInstruction IMatrixInstructionSequence.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        public MatrixInstruction this[int index]
        {
            get
            {
                return (MatrixInstruction)this.sequence[index];

            }
        }

        public IMatrixInstruction Add()
        {
            // A new instruction shares this sequence's context and always goes to the end of the
            // list.
            var item = new MatrixInstruction(this.context);
            this.sequence.Add(item);

            return item;
        }

        public void Remove(IMatrixInstruction item)
        {
            // An item that is not in the list is ignored silently, whereas Move throws for it.
            var index = this.sequence.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            this.sequence.RemoveAt(index);
        }

        /// <summary>
        /// Moves the item by step places with wraparound and returns its new index. With five
        /// items, the item at 0 and a step of -1 give CirculateIndex(-1) = 4, so the item is
        /// removed and reinserted at 4, the end of the list. The item at 4 with a step of 1 gives
        /// 0, so the last item moves to the front.
        /// </summary>
        public int Move(IMatrixInstruction item, int step)
        {
            var index = this.sequence.IndexOf(item);
            if (index < 0)
            {
                throw new ArgumentException();
            }

            // The destination is computed from the count before the removal below.
            var destIndex = this.CirculateIndex(index + step);

            this.sequence.RemoveAt(index);
            this.sequence.Insert(destIndex, item);

            return destIndex;
        }

        public MatrixInstructionSequenceData CreateDataForSave()
        {
            var data = new MatrixInstructionSequenceData();
            // Each instruction writes its own data, so the saved order matches the execution
            // order.
            foreach (MatrixInstruction instruction in this.sequence)
            {
                data.Add(instruction.CreateDataForSave());
            }

            return data;
        }

        #endregion IMatrixInstructionSequence members


        #region overrides

        public override Desc.MatrixSetup Setup()
        {
            // Instructions whose Setup returns null are left out, so the collection can be shorter
            // than the sequence.
            var list = new Desc.MatrixSetupCollection(this.context);

            foreach (MatrixInstruction instruction in this.sequence)
            {
                var setup = instruction.Setup();
                if (setup != null)
                {
                    list.Add(setup);
                }
            }

            return list;
        }

        public override void Evaluate(IScriptContext context)
        {
            foreach (MatrixInstruction instruction in this.sequence)
            {
                instruction.Evaluate(context);
            }
        }

        public override void Preset(Desc.IMatrixSetupContext context)
        {
            base.Preset(context);

            foreach (MatrixInstruction instruction in this.sequence)
            {
                instruction.Preset(context);
            }
        }

        #endregion overrides


        /// <summary>
        /// Wraps any index, positive or negative, into the range 0 to Count-1. C# % keeps the sign
        /// of the dividend, so with Count 5, -7 % 5 is -2, and adding Count gives 3. Move only
        /// calls this after it has found the item, so Count is at least one.
        /// </summary>
        private int CirculateIndex(int index)
        {
            index %= this.sequence.Count;
            return (index >= 0) ? index : (this.sequence.Count + index);
        }


        #region static

        /// <summary>
        /// Build the collection of instructions.
        /// </summary>
        /// <param name="sequenceData"><see cref="MatrixInstructionSequenceData"/></param>
        private static ArrayList BuildSequence(Desc.IMatrixSetupContext context, MatrixInstructionSequenceData sequenceData)
        {
            // Builds one MatrixInstruction per stored entry, in stored order.
            var list = new ArrayList();
            foreach (MatrixInstructionData instructionData in sequenceData.Instructions)
            {
                list.Add(new MatrixInstruction(context, instructionData));
            }

            return list;
        }

        #endregion static
    }


    #region MatrixInstructionsData

    [Serializable]
    public class MatrixInstructionSequenceData : IPackable, ICloneable
    {
        /// <summary>
        /// Holds MatrixInstructionData subclasses, one per instruction, in the same order as the
        /// live sequence.
        /// </summary>
        private ArrayList instructions;


        public MatrixInstructionSequenceData()
        {
            this.instructions = new ArrayList();
        }

        /// <summary>
        /// The copy constructor clones each entry, so the copy can be edited without changing the
        /// source.
        /// </summary>
        protected MatrixInstructionSequenceData(MatrixInstructionSequenceData x)
        {
            this.instructions = new ArrayList();
            foreach (MatrixInstructionData data in x.Instructions)
            {
                this.instructions.Add(data.Clone());
            }
        }


        /// <summary>
        /// Each XmlElement attribute lets one concrete data type appear in the list when
        /// XmlSerializer reads or writes it.
        /// </summary>
        [XmlElement(typeof(MatrixOpenOutputData))]
        [XmlElement(typeof(MatrixOpenAllData))]
        [XmlElement(typeof(MatrixOpenInputData))]
        [XmlElement(typeof(MatrixSwitchSetupData))]
        [XmlElement(typeof(MatrixCloseRangeData))]
        [XmlElement(typeof(MatrixOpenRangeData))]
        public ArrayList Instructions
        {
            get
            {
                return this.instructions;
            }

            set
            {
                // A null assignment becomes an empty list, which keeps the field non-null for Add,
                // Pack, Unpack and foreach.
                this.instructions = value == null ? new ArrayList() : value;
            }
        }


        public void Add(MatrixInstructionData data)
        {
            instructions.Add(data);
        }


        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            // The list position i becomes the parameter index, and Unpack later passes that index
            // back to each instruction.
            for (int i = 0; i < this.instructions.Count; i++)
            {
                (this.instructions[i] as MatrixInstructionData).Pack(package, i);
            }
        }

        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            // The number of stored instructions is taken from how many "Instruction.Name" entries
            // the package holds.
            int[] indices = package.Parameters.IndicesOf("Instruction.Name");

            // Existing entries are dropped first, so Unpack replaces the list rather than merging
            // into it.
            this.instructions.Clear();
            for (int i = 0; i < indices.Length; i++)
            {
                var param = package.Parameters["Instruction.Name", i];
                if (param == null)
                {
                    continue;
                }

                string name = null;
                param.GetValue(ref name);
                
                // The stored name selects the concrete data type; an unknown name leaves
                // instruction null, and that entry is skipped.
                MatrixInstructionData instruction = null;
                if (name == MatrixInstructionDescriptor.SwitchSetup.Name)
                {
                    instruction = new MatrixSwitchSetupData();
                }
                else if (name == MatrixInstructionDescriptor.CloseRange.Name)
                {
                    instruction = new MatrixCloseRangeData();
                }
                else if (name == MatrixInstructionDescriptor.OpenAll.Name)
                {
                    instruction = new MatrixOpenAllData();
                }
                else if (name == MatrixInstructionDescriptor.OpenInput.Name)
                {
                    instruction = new MatrixOpenInputData();
                }
                else if (name == MatrixInstructionDescriptor.OpenOutput.Name)
                {
                    instruction = new MatrixOpenOutputData();
                }
                else if (name == MatrixInstructionDescriptor.OpenRange.Name)
                {
                    instruction = new MatrixOpenRangeData();
                }

                if (instruction != null)
                {
                    // The new instruction reads its own fields at the same index i that holds its
                    // name.
                    instruction.Unpack(package, i);
                    this.instructions.Add(instruction);
                }
            }
        }

        public object Clone()
        {
            return new MatrixInstructionSequenceData(this);
        }
    }

    #endregion
}
