/*
 * Keeps an ordered list of SPGU channel assignments for a control script function and keeps the
 * function's port, bias, load, pulse and ALWG sequences in step with that list. The list is built
 * from the port sequence's SPGU port scripts, and modes are read back from matching bias setups.
 * Add, Remove and Move edit the list, and Pack and Unpack write it to or rebuild it from a
 * parameter pack. AssignChannels, reached from SetUp or Evaluate, then checks the list, resolves
 * each unit and propagates descriptor changes. Last, Deploy reorders the port and bias sequences
 * to the assignment order and sets each bias to the channel's mode.
 */
using System;
using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using ISpguControlChannelAssignment = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.ISpguControlChannelAssignment;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class SpguControlChannelDefinition : Setup, ISpguControlChannelDefinition, IScript, IPackable
    {
        /// <summary>
        /// Shared with clones, not copied: its Port, Bias and Spgu sequences are edited in place by
        /// the methods below.
        /// </summary>
        private SpguControlScriptFunction function;
        /// <summary>
        /// Holds only SpguControlChannelAssignment items, and the methods below cast each one
        /// without a check. Their order is the order that SecureSetupSequences imposes on the port
        /// and bias sequences.
        /// </summary>
        private ArrayList assignments;

        public SpguControlChannelDefinition(ISetupContext context, SpguControlScriptFunction function)
        : base(context)
        {
            Throw.ForNull(function);

            this.function = function;
            this.assignments = new ArrayList();
            // Fills the list from the function's existing port scripts, so a new definition
            // mirrors what the function already holds.
            this.ResetAssignments();
        }

        /// <summary>
        /// Deep-copies the assignments but keeps the same function reference.
        /// </summary>
        protected SpguControlChannelDefinition(SpguControlChannelDefinition x)
        : base(x)
        {
            this.function = x.function;
            this.assignments = new ArrayList();
            for (int i = 0; i < x.assignments.Count; i++)
            {
                SpguControlChannelAssignment t = (x.assignments[i] as SpguControlChannelAssignment).Clone() as SpguControlChannelAssignment;
                // Rebinds each clone's unit query to this instance, so its candidate list comes
                // from this object's context and not from the source object.
                t.SetSpguQuery(GetConcreteSpgus);

                this.assignments.Add(t);
            }

        }

        public int MaxCount
        {
            // The number of SPGUs in the configuration map. Add enforces it as the upper limit on
            // Count.
            get { return this.Context.Configuration.Map.SpguDescriptors.Count; }
        }

        public int Count
        {
            get { return this.assignments.Count; }
        }

        /// <summary>
        /// Explicit interface indexer that forwards to the typed indexer below.
        /// </summary>
        ISpguControlChannelAssignment ISpguControlChannelDefinition.this[int index]
        {
            get { return this[index]; }
        }

        public SpguControlChannelAssignment this[int index]
        {
            get { return (SpguControlChannelAssignment)this.assignments[index]; }
        }

        public override object Clone()
        {
            return new SpguControlChannelDefinition(this);
        }

        /// <summary>
        /// Rebuilds the assignments only when a different function is given. Passing the current
        /// function keeps any unsaved list edits. Returns this so calls can be chained.
        /// </summary>
        public SpguControlChannelDefinition Define(SpguControlScriptFunction function)
        {
            Throw.ForNull(function);

            if (function != this.function)
            {
                this.function = function;
                this.ResetAssignments();
            }

            return this;
        }

        /// <summary>
        /// Calls SyncPortScript on each assignment in list order, without the verification that
        /// AssignUnits does first.
        /// </summary>
        public void SyncPortScripts()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].SyncPortScript();
            }
        }

        public void Evaluate(IScriptContext context)
        {
            this.AssignChannels(context);
        }

        public override void SetUp()
        {
            this.AssignChannels();
        }

        /// <summary>
        /// Picks the first idle SPGU and appends a port script for it to the function's port
        /// sequence and an assignment to the list. The new channel takes the mode of the existing
        /// ones, so VerifyModeConsistency still passes.
        /// </summary>
        public ISpguControlChannelAssignment Add()
        {
            // With a null argument every assigned unit is removed from the configured set, as long
            // as no unit equals null. What is left are SPGUs no assignment uses.
            SpguDescriptorSet idles = this.GetIdleSpgus(null);

            // Throws when no configured SPGU is free or the list already holds MaxCount entries.
            if ((idles.Count == 0) || (this.Count >= this.Context.Configuration.Map.SpguDescriptors.Count))
            {
                throw new InvalidOperationException();
            }

            // AdjustIvName may clear the descriptor's VName before the port script is created from
            // it.
            SpguControlChannelAssignment a = new SpguControlChannelAssignment(this.function.Port.Sequence.Add(this.AdjustIvName(idles[0])) as SpguPortScript);
            a.SetSpguQuery(GetConcreteSpgus);
            this.assignments.Add(a);
            this.InferMode(a);

            return a;
        }

        /// <summary>
        /// Ignores an assignment that is not in the list. Otherwise it drops the list entry and
        /// that assignment's port script from the port sequence.
        /// </summary>
        public void Remove(ISpguControlChannelAssignment assignment)
        {
            int index = this.assignments.IndexOf(assignment);
            if (index < 0) return;

            SpguControlChannelAssignment a = (SpguControlChannelAssignment)this.assignments[index];

            this.assignments.RemoveAt(index);
            this.function.Port.Sequence.Remove(a.Port);
        }

        /// <summary>
        /// Moves an assignment by step positions and wraps around at both ends. It returns the new
        /// index and throws ArgumentException for an unknown assignment. Only the list changes
        /// here. The port and bias sequences follow at the next Deploy.
        /// </summary>
        public int Move(ISpguControlChannelAssignment assignment, int step)
        {
            int index = this.assignments.IndexOf(assignment);
            if (index < 0) throw new ArgumentException();

            // CirculateIndex uses the count before removal, which is also the count after
            // reinsertion. With 3 items, index 0 and step -1 give -1 % 3 = -1, then 3 + (-1) = 2.
            // Index 2 and step 1 give 0.
            int newindex = this.CirculateIndex(index + step);

            this.assignments.RemoveAt(index);
            this.assignments.Insert(newindex, assignment);

            return newindex;
        }

        /// <summary>
        /// The order matters: the list must be non-empty and all modes equal before units are
        /// resolved, and units must be resolved and descriptor changes propagated before Deploy
        /// reorders sequences by unit.
        /// </summary>
        public void AssignChannels()
        {
            this.ThrowForNoSpguAssignment();
            this.VerifyModeConsistency();
            this.AssignUnits();
            this.Deploy();
        }

        /// <summary>
        /// Same pipeline as above, but each unit is tested and evaluated against the script context
        /// instead of symbolized.
        /// </summary>
        public void AssignChannels(IScriptContext context)
        {
            this.ThrowForNoSpguAssignment();
            this.VerifyModeConsistency();
            this.AssignUnits(context);
            this.Deploy();
        }

        /// <summary>
        /// Each assignment writes its own parameters under its list index, so a later Unpack
        /// rebuilds them in the same order.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            for (int i = 0; i < this.assignments.Count; i++)
            {
                (this.assignments[i] as SpguControlChannelAssignment).Pack(package, i);
            }
        }

        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            // The number of "Channel.Unit" entries sets how many assignments are rebuilt.
            int[] indices = package.Parameters.IndicesOf("Channel.Unit");
            PortScriptSequence seq = this.function.Port.Sequence;
            // Clears both the port sequence and the list before rebuilding, so no entries from the
            // previous state are left.
            seq.Clear();
            this.assignments.Clear();

            for (int i = 0; i < indices.Length; i++)
            {
                // Each rebuilt channel starts on a placeholder virtual descriptor numbered from 1
                // (index 0 gives virtual 1). The unpacked assignment data is applied to it
                // afterwards.
                SpguPortScript script = (SpguPortScript)seq.Add(CreateSpguDescriptor(i));
                SpguControlChannelAssignment a = new SpguControlChannelAssignment(script).Unpack(package, i);
                a.SetSpguQuery(GetConcreteSpgus);
                this.assignments.Add(a);
            }
        }

        /// <summary>
        /// Copies the mode of the last other assignment in the list onto the target. If the target
        /// is alone, it keeps its own mode.
        /// </summary>
        private void InferMode(SpguControlChannelAssignment target)
        {
            IDescriptor mode = target.Mode;
            for (int i = 0; i < this.assignments.Count; i++)
            {
                SpguControlChannelAssignment a = this.assignments[i] as SpguControlChannelAssignment;
                if ((a != null) && (a != target))
                {
                    mode = a.Mode;
                }
            }

            target.Mode = mode;
        }

        /// <summary>
        /// Clears the candidate's VName when another assignment on a different unit already uses
        /// the same VName, so two channels do not share it.
        /// </summary>
        private SpguDescriptor AdjustIvName(SpguDescriptor unit)
        {
            for (int i = 0; i < this.assignments.Count; i++)
            {
                SpguControlChannelAssignment a = this.assignments[i] as SpguControlChannelAssignment;
                if ((a != null) && !a.Unit.Equals(unit) && (unit.VName == a.VName))
                {
                    unit.VName = null;
                }
            }

            return unit;
        }

        /// <summary>
        /// Calls RecallUnit on each assignment. AssignUnits(context) uses it to roll back evaluated
        /// units after a failed uniqueness check.
        /// </summary>
        private void RecallUnits()
        {
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                a.RecallUnit();
            }
        }

        /// <summary>
        /// Builds the list first because AssignBiasChannels looks up assignments by unit in it.
        /// </summary>
        private void ResetAssignments()
        {
            this.BuildAssignments();
            this.AssignBiasChannels();
        }

        /// <summary>
        /// Non-SPGU entries in the port sequence are skipped, so the list may be shorter than the
        /// port sequence.
        /// </summary>
        private void BuildAssignments()
        {
            this.assignments.Clear();
            PortSetupSequence portSetups = this.function.Port.Sequence;
            for (int i = 0; i < portSetups.Count; i++)
            {
                SpguPortScript script = portSetups[i] as SpguPortScript;
                if (script != null)
                {
                    SpguControlChannelAssignment a = new SpguControlChannelAssignment(script);
                    a.SetSpguQuery(GetConcreteSpgus);

                    this.assignments.Add(a);
                }
            }
        }

        /// <summary>
        /// Sets each assignment's mode from its bias setup: VPulse when the active Bias is the
        /// PulseBias, VAlwg when it is the AlwgBias. Any other active bias throws. Bias setups with
        /// no matching assignment are ignored.
        /// </summary>
        private void AssignBiasChannels()
        {
            BiasSetupSequence biasSetups = this.function.Bias.Sequence;

            for (int i = 0; i < biasSetups.Count; i++)
            {
                SpguVBiasSetup setup = biasSetups[i] as SpguVBiasSetup;
                if (setup != null)
                {
                    SpguControlChannelAssignment chassign = this.FindAssignmentFor(setup.Bias.SpguDscr);
                    if (chassign != null)
                    {
                        if (setup.Bias == setup.PulseBias) chassign.Mode = SpguControlChannelAssignment.OpMode.VPulse;
                        else if (setup.Bias == setup.AlwgBias) chassign.Mode = SpguControlChannelAssignment.OpMode.VAlwg;
                        else throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// AssignChannels needs at least one assignment.
        /// </summary>
        private void ThrowForNoSpguAssignment()
        {
            if (this.assignments.Count == 0)
            {
                throw new SpguControlNoSpguAssignedException();
            }
        }

        private void VerifyModeConsistency()
        {
            this.VerifySpguChannelsModeConsistency();
        }

        /// <summary>
        /// The first assignment's mode becomes the reference, and any later mismatch throws
        /// SpguModeInconsistencyException. An empty list passes.
        /// </summary>
        private void VerifySpguChannelsModeConsistency()
        {
            IDescriptor mode = null;

            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                if (mode == null) mode = a.Mode;
                else if (!a.Mode.Equals(mode)) throw new SpguModeInconsistencyException();
            }
        }

        /// <summary>
        /// Verifies and symbolizes each unit, then checks pairwise uniqueness. Next it syncs each
        /// port script and records old and new resource descriptors for every port whose descriptor
        /// changed. That map is applied to the other setup sequences.
        /// </summary>
        private void AssignUnits()
        {
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                a.Verify();
                a.SymbolizeUnit();
            }

            this.AssertChannelUniqueness();

            ResourceDescriptor dscr;

            Hashtable updates = new Hashtable();
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                dscr = a.Port.ResDscr;
                a.SyncPortScript();
                // Only changed descriptors are recorded, so unchanged ones are never remapped.
                if (!a.Port.ResDscr.Equals(dscr))
                {
                    updates[dscr] = a.Port.ResDscr;
                }
            }

            this.UpdateUnitAssignments(updates);
        }

        /// <summary>
        /// Every unit is first tested against the context and must be among the resources in
        /// context. Only then are units evaluated, so a bad descriptor throws before any
        /// assignment's unit is changed.
        /// </summary>
        private void AssignUnits(IScriptContext context)
        {
            ResourceDescriptor dscr;

            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                a.Verify();
                dscr = a.TestUnit(context);
                if (this.ResDscrsInCtxt.IndexOf(dscr) < 0)
                {
                    throw new InvalidResourceDescriptorException(dscr);
                }
            }

            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                a.EvaluateUnit(context);
            }

            // An NlsException from the uniqueness check rolls back the evaluated units through
            // RecallUnits and is rethrown.
            try
            {
                this.AssertChannelUniqueness();
            }
            catch (Agilent.B1500.Nls.NlsException)
            {
                this.RecallUnits();
                throw;
            }

            Hashtable updates = new Hashtable();
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                dscr = a.Port.ResDscr;
                a.SyncPortScript();
                if (!a.Port.ResDscr.Equals(dscr))
                {
                    updates[dscr] = a.Port.ResDscr;
                }
            }

            this.UpdateUnitAssignments(updates);
        }

        /// <summary>
        /// Compares every pair once, so the cost grows with the square of Count. A shared unit
        /// throws with the first one's name, and each pair is also checked for datum name
        /// conflicts.
        /// </summary>
        private void AssertChannelUniqueness()
        {
            for (int i = 0; i < this.assignments.Count; i++)
            {
                SpguControlChannelAssignment a0 = (SpguControlChannelAssignment)this.assignments[i];
                for (int j = i + 1; j < this.assignments.Count; j++)
                {
                    SpguControlChannelAssignment a1 = (SpguControlChannelAssignment)this.assignments[j];
                    if (a1.Unit.Equals(a0.Unit)) throw new DuplicateChannelUnitException(a0.Unit.Name);
                    a0.AssertNoDatumNameConfliction(a1);
                }
            }
        }

        /// <summary>
        /// The updates map goes from each old resource descriptor to its new one. It is applied to
        /// the bias setups, then to the SPGU load, pulse and ALWG data.
        /// </summary>
        private void UpdateUnitAssignments(Hashtable updates)
        {
            this.UpdateBiasUnitAssignments(updates);
            this.UpdateSpguUnitAssignments(updates);
        }

        /// <summary>
        /// Remaps each bias setup whose descriptor is a key in the map. The second pass then
        /// removes later setups that now have the same descriptor as an earlier one, because two
        /// old descriptors may map to one new one.
        /// </summary>
        private void UpdateBiasUnitAssignments(Hashtable updates)
        {
            BiasSetupSequence setups = this.function.Bias.Sequence;

            for (int i = 0; i < setups.Count; i++)
            {
                ChannelUnitBiasSetup setup = setups[i];
                if ((setup != null) && updates.ContainsKey(setup.ResDscr))
                {
                    setup.ResDscr = updates[setup.ResDscr] as ResourceDescriptor;
                }
            }

            // NOTE: Seek redundancy even though it may be improbable
            for (int i = 0; i < setups.Count; i++)
            {
                ChannelUnitBiasSetup isetup = setups[i];
                if (isetup != null)
                {
                    for (int j = i + 1; j < setups.Count; j++)
                    {
                        ChannelUnitBiasSetup jsetup = setups[j];
                        if ((jsetup != null) && jsetup.ResDscr.Equals(isetup.ResDscr))
                        {
                            setups.Remove(jsetup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same remap-then-dedupe steps to the load and pulse sequences by their SPGU
        /// descriptor.
        /// </summary>
        private void UpdateSpguUnitAssignments(Hashtable updates)
        {
            // Spgu Load
            SpguLoadSetupSequence loads = this.function.Spgu.Load.Sequence;
            for (int i = 0; i < loads.Count; i++)
            {
                SpguLoadSetup setup = loads[i];
                if ((setup != null) && updates.ContainsKey(setup.SpguDscr))
                {
                    setup.SpguDscr = updates[setup.SpguDscr] as SpguDescriptor;
                }
            }

            for (int i = 0; i < loads.Count; i++)
            {
                SpguLoadSetup isetup = loads[i];
                if (isetup != null)
                {
                    for (int j = i + 1; j < loads.Count; j++)
                    {
                        SpguLoadSetup jsetup = loads[j];
                        if ((jsetup != null) && jsetup.SpguDscr.Equals(isetup.SpguDscr))
                        {
                            loads.Remove(jsetup);
                        }
                    }
                }
            }

            // Spgu Pulse
            SpguPulseSetupSequence pulses = this.function.Spgu.Pulse.Sequence;
            for (int i = 0; i < pulses.Count; i++)
            {
                SpguPulseSetup setup = pulses[i];
                if ((setup != null) && updates.ContainsKey(setup.SpguDscr))
                {
                    setup.SpguDscr = updates[setup.SpguDscr] as SpguDescriptor;
                }
            }

            for (int i = 0; i < pulses.Count; i++)
            {
                SpguPulseSetup isetup = pulses[i];
                if (isetup != null)
                {
                    for (int j = i + 1; j < pulses.Count; j++)
                    {
                        SpguPulseSetup jsetup = pulses[j];
                        if ((jsetup != null) && jsetup.SpguDscr.Equals(isetup.SpguDscr))
                        {
                            pulses.Remove(jsetup);
                        }
                    }
                }
            }

            // Spgu Alwg
            IAlwgPatternSequenceList alwgs = this.function.Spgu.Alwg.Waveform.PatternSequenceList;
            // Walks the ALWG pattern list from the end. Before renaming a channel to its new
            // descriptor, an existing pattern for that descriptor is removed unless that
            // descriptor is itself being remapped, so the rename does not leave two patterns for
            // one channel.
            for (int i = alwgs.Count - 1; i >= 0; i--)
            {
                IResourceDescriptor dscr = alwgs[i].Channel;
                if (updates.ContainsKey(dscr))
                {
                    SpguDescriptor value = updates[dscr] as SpguDescriptor;
                    int index = alwgs.IndexOf(value);
                    if (index >= 0 && !updates.ContainsKey(value))
                    {
                        alwgs.RemoveAt(index);
                    }

                    alwgs.Rename(dscr, value);
                }
            }
        }

        /// <summary>
        /// Sequences are aligned first so that DeployBiasChannels finds one bias setup per
        /// assignment.
        /// </summary>
        private void Deploy()
        {
            this.SecureSetupSequences();
            this.DeployBiasChannels();
        }

        /// <summary>
        /// Makes position i of the port and bias sequences hold assignment i's unit. Missing
        /// entries are inserted, misplaced ones moved, and anything beyond Count is trimmed.
        /// Example: assignments [B, A] with ports [A, B, C] give [B, A, C] after step 0 and [B, A]
        /// after the trim.
        /// </summary>
        private void SecureSetupSequences()
        {
            PortSetupSequence portSetups = this.function.Port.Sequence;
            BiasSetupSequence biasSetups = this.function.Bias.Sequence;

            for (int i = 0; i < this.assignments.Count; i++)
            {
                SpguControlChannelAssignment a = (SpguControlChannelAssignment)this.assignments[i];

                SpguDescriptor unit = a.Unit;
                int index = portSetups.IndexOf(unit);
                if (index < 0)
                {
                    portSetups.Insert(i, unit);
                }
                else if (index != i)
                {
                    portSetups.Move(index, i);
                }
                (portSetups[i] as SpguPortScript).SpguDscrScript = a.UnitScript;

                index = biasSetups.IndexOf(unit);
                if (index < 0)
                {
                    biasSetups.Insert(i, unit);
                }
                else if (index != i)
                {
                    biasSetups.Move(index, i);
                }
            }

            if (portSetups.Count > this.assignments.Count)
            {
                // Remove port setups ended with unnecessary channels
                portSetups.RemoveRange(this.assignments.Count, portSetups.Count - this.assignments.Count);
            }

            if (biasSetups.Count > this.assignments.Count)
            {
                // Remove bias setups ended with unnecessary channels
                biasSetups.RemoveRange(this.assignments.Count, biasSetups.Count - this.assignments.Count);
            }
        }

        /// <summary>
        /// Sets each assignment's unit on its bias setup and switches the setup to the pulse or
        /// ALWG bias by mode. Any other mode throws. Finally the SPGU settings are aligned to the
        /// updated bias sequence.
        /// </summary>
        private void DeployBiasChannels()
        {
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                SpguVBiasSetup setup = this.FindBiasFor(a.Unit);
                if (setup != null)
                {
                    setup.SpguDscr = a.Unit;

                    if (a.Mode.Equals(SpguControlChannelAssignment.OpMode.VPulse))
                    {
                        this.DeployVPulseModeChannel(setup);
                    }
                    else if (a.Mode.Equals(SpguControlChannelAssignment.OpMode.VAlwg))
                    {
                        this.DeployVAlwgModeChannel(setup);
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            this.function.Spgu.Align(this.function.Bias);
        }

        /// <summary>
        /// Marks the setup as not dependent, makes PulseBias the active bias and turns sampling
        /// off.
        /// </summary>
        private void DeployVPulseModeChannel(SpguVBiasSetup setup)
        {
            setup.Dependent = false;
            ((SpguVBiasSetup)setup).Bias = ((SpguVBiasSetup)setup).PulseBias;
            ((SpguVBiasSetup)setup).Bias.Sampling = false;
        }

        /// <summary>
        /// Same as the pulse case, but makes AlwgBias the active bias.
        /// </summary>
        private void DeployVAlwgModeChannel(SpguVBiasSetup setup)
        {
            setup.Dependent = false;
            ((SpguVBiasSetup)setup).Bias = ((SpguVBiasSetup)setup).AlwgBias;
            ((SpguVBiasSetup)setup).Bias.Sampling = false;
        }

        /// <summary>
        /// Starts from the configured SPGU set and removes every assigned unit except the one
        /// given, so that unit stays selectable for its own assignment.
        /// </summary>
        private SpguDescriptorSet GetIdleSpgus(SpguDescriptor unit)
        {
            SpguDescriptorSet spgus = this.Context.Configuration.Map.GetSpguDescriptors();

            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                if (!a.Unit.Equals(unit))
                {
                    spgus.Remove(a.Unit);
                }
            }

            return spgus;
        }

        /// <summary>
        /// Given to assignments as their unit query. Returns the configured SPGUs, plus the given
        /// unit when it is non-null, not already listed and not virtual, so a non-virtual unit
        /// missing from the configuration still appears.
        /// </summary>
        private SpguDescriptorSet GetConcreteSpgus(SpguDescriptor unit)
        {
            SpguDescriptorSet spgus = this.Context.Configuration.Map.GetSpguDescriptors();
            if ((unit != null) && (spgus.IndexOf(unit) < 0) && !(unit.Qualifier is IVirtualSpguQualifier))
            {
                spgus.Add(unit);
            }
            return spgus;
        }

        /// <summary>
        /// The remainder operator in C# can return a negative number, so a negative result is
        /// shifted up by Count. An empty list would fail here with division by zero, but Move has
        /// already found the assignment, so the list is not empty.
        /// </summary>
        private int CirculateIndex(int index)
        {
            index %= this.assignments.Count;
            return (index >= 0) ? index : this.assignments.Count + index;
        }

        /// <summary>
        /// Returns null when no bias setup exists for the unit or the setup at that index is not an
        /// SpguVBiasScript.
        /// </summary>
        private SpguVBiasScript FindBiasFor(SpguDescriptor spgu)
        {
            BiasSetupSequence seq = this.function.Bias.Sequence;
            int index = seq.IndexOf(spgu);
            if (index >= 0) return seq[index] as SpguVBiasScript;

            return null;
        }

        /// <summary>
        /// Returns the first assignment whose unit equals the descriptor, or null.
        /// </summary>
        private SpguControlChannelAssignment FindAssignmentFor(IResourceDescriptor unit)
        {
            foreach (SpguControlChannelAssignment a in this.assignments)
            {
                if (a.Unit.Equals(unit)) return a;
            }

            return null;
        }

        /// <summary>
        /// Virtual descriptors are numbered from 1, so index 0 maps to virtual SPGU 1.
        /// </summary>
        private static SpguDescriptor CreateSpguDescriptor(int index)
        {
            return SpguDescriptor.CreateVirtual(index + 1);
        }
    }
}
