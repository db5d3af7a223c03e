/*
 * Keeps the ordered list of SMU and CMU channel assignments for a C-V sweep script function, and
 * keeps that function's port, bias, sweep and monitor setup sequences in line with the list.
 * Construction or Define rebuilds the list from the function's port sequence and reads each
 * channel's output function and mode back from the bias and primary sweep setups. SetUp and
 * Evaluate run the same pipeline: check that there is a CMU and exactly one primary sweep channel,
 * settle and check the units, then deploy. Deploying reorders the port and bias sequences to match
 * the list, adds or trims monitors, and points the sweep, bias and monitor setups at the assigned
 * units. Pack and Unpack store the list as indexed parameters under "Channel.UnitTyp", plus the
 * optional data symbols.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;


using ResourceDescriptor = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor;

using CvSweepChannelAssignment = Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelAssignment;
using CvSweepDataSymbolDefinition = Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepOptionalDataSymbolDefinition;
using CvSweepSmuChannelAssignment = Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepSmuChannelAssignment;
using CvSweepCmuChannelAssignment = Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepCmuChannelAssignment;

using ModelInterface = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

using ModelSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup;
using CmuVBiasSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuVBiasSetup;
using SmuIvBiasSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvBiasSetup;
using SmuVBiasSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuVBiasSetup;
using ModelSetupContext = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ISetupContext;
using SmuBiasSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuBiasSetup;
using PortSetupSequence = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.PortSetupSequence;
using BiasSetupSequence = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.BiasSetupSequence;
using SetupSequence = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SetupSequence;
using MultiChannelMonitorSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.MultiChannelMonitorSetup;
using MonitorSetupSequence = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.MonitorSetupSequence;
using SmuMonitorSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuMonitorSetup;
using ChannelUnitPrimaryCvSweepSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitPrimaryCvSweepSetup;
using ChannelUnitBiasSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitBiasSetup;
using ChannelUnitMonitorSetup = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.IChannelUnitMonitorSetup;
using ChannelUnitSetup = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.IChannelUnitPortSetup;
using SmuIvMonitorSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SmuIvMonitorSetup;
using CmuCMonitorSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuCMonitorSetup;
using PrimaryCvSweepSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.PrimaryCvSweepSetup;
using SecondaryCvSweepSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.SecondaryCvSweepSetup;
using CvSweepSourceSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepSourceSetup;
using CvSweepMonitorSetup = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CvSweepMonitorSetup;

using ScriptedSmuBiasSetup = Agilent.B1500.Test.Methods.PrimitiveTest.SmuIvBiasScript;
using ScriptedCmuBiasSetup = Agilent.B1500.Test.Methods.PrimitiveTest.CmuVBiasScript;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// A channel definition is a setup that also acts as a script and can be packed into
    /// parameters. Its assignments and the function's setup sequences are kept in step by the
    /// methods below, so a change to one should go through these methods rather than editing the
    /// sequences directly.
    /// </summary>
    public class CvSweepChannelDefinition : ModelSetup, ICvSweepChannelDefinition, IScript, IPackable
    {
        /// <summary>
        /// The script function whose Port, Bias, Sweep and Monitor setups this definition reads and
        /// rewrites. Cloning shares this reference instead of copying it.
        /// </summary>
        private CvSweepScriptFunction function;
        /// <summary>
        /// Holds CvSweepSmuChannelAssignment and CvSweepCmuChannelAssignment items in channel
        /// order. After Deploy, port sequence position i holds the unit of assignment i.
        /// </summary>
        private ArrayList assignments;

        /// <summary>
        /// Optional data symbols tied to the function's sweep and monitor. Their names are checked
        /// against the channel datum names in AssertChannelUniqueness.
        /// </summary>
        private CvSweepOptionalDataSymbolDefinition optDataSymDef;
        #region Constructor        
        /// <summary>
        /// A null function throws. The assignments are then built from the function's current
        /// setups.
        /// </summary>
        public CvSweepChannelDefinition(ModelSetupContext context, CvSweepScriptFunction function)
            : base(context)
        {
            Throw.ForNull(function);
            this.function = function;

            assignments = new ArrayList();
            // The symbol definition has to exist before ResetAssignments runs, because it is
            // created from the same function's Sweep and Monitor.
            optDataSymDef = new CvSweepOptionalDataSymbolDefinition(this.function.Sweep, this.function.Monitor);
            ResetAssignments();
        }

        /// <summary>
        /// Copy constructor used by Clone. Each assignment is cloned, but the script function is
        /// shared with the source.
        /// </summary>
        protected CvSweepChannelDefinition(CvSweepChannelDefinition x)
            : base(x)
        {
            function = x.function;

            assignments = new ArrayList();
            for (int i = 0; i < x.assignments.Count; i++)
            {
                CvSweepChannelAssignment a = ((CvSweepChannelAssignment)x.assignments[i]).Clone() as CvSweepChannelAssignment;
                if (a is CvSweepSmuChannelAssignment)
                {
                    CvSweepSmuChannelAssignment b = (CvSweepSmuChannelAssignment)(object)a;
                    // The cloned assignment's unit query is re-bound to this instance, so the list
                    // of selectable SMUs comes from this object's Context and assignments rather
                    // than from the source's.
                    b.SetSmuQuery(GetConcreteSmus);
                }
                else
                {
                    // Any assignment that is not an SMU assignment is treated as a CMU assignment
                    // and gets the CMU query.
                    CvSweepCmuChannelAssignment b = (CvSweepCmuChannelAssignment)(object)a;
                    b.SetCmuQuery(GetConcreteCmus);
                }
                assignments.Add(a);
            }                      

            // The cloned symbol definition is re-associated with the function's sweep and monitor,
            // the same step the OptDataSymDef setter performs.
            optDataSymDef = (CvSweepOptionalDataSymbolDefinition)x.optDataSymDef.Clone();
            optDataSymDef.Associate(function.Sweep, function.Monitor);
        }
        #endregion

        #region ICvSweepChannelDefinition Members
        /// <summary>
        /// Upper limit that Add enforces: every concrete SMU (including GNDU and null SMUs after
        /// output-mode filtering) plus every CMU in the configuration map. For example, 4 SMUs and
        /// 1 CMU give 5.
        /// </summary>
        public int MaxCount
        {
            get
            {
                return GetConcreteSmus().Count + Context.Configuration.Map.CmuDescriptors.Count;
            }
        }

        public int Count
        {
            get
            {
                return assignments.Count;
            }
        }

        public CvSweepOptionalDataSymbolDefinition OptDataSymDef
        {
            get
            {
                return optDataSymDef;
            }
            // A null value throws. A new definition is immediately associated with the current
            // function's sweep and monitor.
            set
            {
                Throw.ForNull(value);

                optDataSymDef = value;
                optDataSymDef.Associate(function.Sweep, function.Monitor);
            }
        }

        ICvSweepChannelAssignment ICvSweepChannelDefinition.this[int index]
        {
            get
            {
                return this[index];
            }
        }
        #endregion

        #region Functionality
        /// <summary>
        /// Index into the assignment list in channel order. Out-of-range indices fail in the
        /// ArrayList indexer.
        /// </summary>
        public CvSweepChannelAssignment this[int index]
        {
            get
            {
                return (CvSweepChannelAssignment)assignments[index];
            }
        }

        /// <summary>
        /// Returns a copy built by the protected copy constructor.
        /// </summary>
        public override object Clone()
        {
            return new CvSweepChannelDefinition( this );
        }

        /// <summary>
        /// Switches to another script function and rebuilds every assignment from it. Passing the
        /// function already held changes nothing, so existing assignment edits survive. Returns
        /// this so calls can be chained.
        /// </summary>
        public CvSweepChannelDefinition Define(CvSweepScriptFunction function)
        {
            Throw.ForNull(function);

            if (!ReferenceEquals(function, this.function))
            {
                this.function = function;
                optDataSymDef.Associate(function.Sweep, function.Monitor);
                ResetAssignments();
            }
            return this;
        }

        /// <summary>
        /// Writes each assignment's state back into its port script, in list order.
        /// </summary>
        public void SyncPortScripts()
        {
            for (int i = 0; i < Count; i++)
                this[i].SyncPortScript();
        }

        /// <summary>
        /// Script-time path: units are resolved through the given script context rather than
        /// symbolized.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            AssignChannels( context );
        }

        /// <summary>
        /// Setup-time path, equivalent to AssignChannels() without a script context.
        /// </summary>
        public override void SetUp()
        {
            AssignChannels();
        }

        /// <summary>
        /// Appends a new SMU channel on the first SMU that no assignment uses. Only SMU channels
        /// can be added this way. Throws InvalidOperationException when no SMU is idle or the count
        /// has already reached MaxCount.
        /// </summary>
        public ICvSweepChannelAssignment Add()
        {
            // Passing null exempts no unit, so every SMU already used by an assignment is left
            // out.
            ModelInterface.SmuDescriptorSet units = GetIdleSmus(null);
            if (units.Count == 0 || assignments.Count >= MaxCount)
                throw new InvalidOperationException();

            // A port is added to the function's port sequence first, and the new assignment wraps
            // that port. AdjustIvName clears current or voltage datum names that other channels
            // already use.
            CvSweepSmuChannelAssignment assignment = new CvSweepSmuChannelAssignment(function.Port.Sequence.Add(AdjustIvName(units[0])) as SmuPortScript);
            assignment.SetSmuQuery(GetConcreteSmus);
            assignments.Add(assignment);
            return assignment;
        }

        /// <summary>
        /// Removes an SMU channel and its port. CMU channels cannot be removed and throw
        /// InvalidOperationException. An assignment not in the list is ignored.
        /// </summary>
        public void Remove(ICvSweepChannelAssignment assignment)
        {
            if (assignment is CvSweepCmuChannelAssignment)
                throw new InvalidOperationException();

            int index = assignments.IndexOf(assignment);
            if (index < 0)
                return;

            CvSweepChannelAssignment x = (CvSweepChannelAssignment)assignments[index];
            assignments.RemoveAt(index);
            // The port is taken out of the port sequence too. Bias and monitor entries for the
            // unit are left until the next Deploy trims them.
            function.Port.Sequence.Remove(x.Port);
        }

        /// <summary>
        /// Moves an assignment by step positions, wrapping around both ends, and returns its new
        /// index. An unknown assignment throws ArgumentException, which also covers an empty list
        /// before CirculateIndex could divide by zero.
        /// </summary>
        public int Move(ICvSweepChannelAssignment assignment, int step)
        {
            int index = assignments.IndexOf(assignment);
            if (index < 0)
                throw new ArgumentException();

            // The target is computed on the full list. For example, Count 4, index 0, step -1
            // gives 3; after RemoveAt the insert at 3 appends, so the item ends last.
            int moveTo = CirculateIndex(index + step);
            assignments.RemoveAt(index);
            assignments.Insert(moveTo, assignment);
            return moveTo;
        }

        /// <summary>
        /// Order matters: output functions are checked first, then units are settled and
        /// propagated, and only then are the setup sequences rewritten by Deploy.
        /// </summary>
        public void AssignChannels()
        {
            VerifyOutputFunctionConsistency();
            AssignUnits();
            Deploy();
        }

        /// <summary>
        /// Same pipeline as AssignChannels(), but units are evaluated in the script context.
        /// </summary>
        public void AssignChannels(IScriptContext context)
        {
            VerifyOutputFunctionConsistency();
            AssignUnits( context );
            Deploy();
        }

        /// <summary>
        /// Writes one "Channel.UnitTyp" entry per assignment at its list index, then lets the
        /// assignment pack its own parameters at that index. Unpack relies on the same index.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            for (int i = 0; i < assignments.Count; i++)
            {
                if (assignments[i] is CvSweepSmuChannelAssignment)
                    package.AddParameter("Channel.UnitTyp", i, "SMU");
                else if (assignments[i] is CvSweepCmuChannelAssignment)
                    package.AddParameter("Channel.UnitTyp", i, "CMU");

                (assignments[i] as CvSweepChannelAssignment).Pack(package, i);
            }
            // Optional data symbols are packed after all channels.
            optDataSymDef.Pack(package);
        }

        /// <summary>
        /// Rebuilds the port sequence and all assignments from a package. Each channel gets a fresh
        /// virtual descriptor numbered by its position, and the assignment's Unpack fills in the
        /// details.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            // The positions of the "Channel.UnitTyp" entries decide the channel order. Position i
            // matches the index Pack used for that channel.
            int[] indices = package.Parameters.IndicesOf("Channel.UnitTyp");
            PortScriptSequence seq = function.Port.Sequence;
            // Both the port sequence and the list are cleared first, so existing channels are
            // discarded rather than merged.
            seq.Clear();
            assignments.Clear();
            for (int i = 0; i < indices.Length; i++)
            {
                // A unit type other than "SMU" or "CMU" adds neither a port nor an assignment.
                string unitTyp = string.Empty;
                package.Parameters[indices[i]].GetValue(ref unitTyp);
                if (unitTyp == "SMU")
                {
                    // Example: the first "SMU" entry (i = 0) gets virtual SMU descriptor 1 through
                    // CreateSmuDescriptor.
                    SmuPortScript ps = (SmuPortScript)seq.Add(CreateSmuDescriptor(i));
                    CvSweepSmuChannelAssignment a = new CvSweepSmuChannelAssignment(ps);
                    a.Unpack(package, i);
                    a.SetSmuQuery(GetConcreteSmus);
                    assignments.Add(a);
                }
                else if (unitTyp == "CMU")
                {
                    CmuPortScript ps = (CmuPortScript)seq.Add(CreateCmuDescriptor(i));
                    CvSweepCmuChannelAssignment a = new CvSweepCmuChannelAssignment(ps);
                    a.Unpack(package, i);
                    a.SetCmuQuery(GetConcreteCmus);
                    assignments.Add(a);
                }
            }

            optDataSymDef.Unpack(package);
        }
        #endregion

        #region Implementation        
        /// <summary>
        /// Clears the current name (IName) and voltage name (VName) of the candidate unit wherever
        /// another assignment already uses the same name. The unit is changed in place and
        /// returned.
        /// </summary>
        private ModelInterface.SmuDescriptor AdjustIvName(ModelInterface.SmuDescriptor unit)
        {
            for (int i = 0; i < assignments.Count; i++)
            {
                CvSweepChannelAssignment assign = assignments[i] as CvSweepChannelAssignment;
                // The assignment already on this unit is skipped, so a unit never conflicts with
                // its own names.
                if (assign != null && !assign.Unit.Equals(unit))
                {
                    if (unit.IName == assign.IName)
                        unit.IName = null;
                    if (unit.VName == assign.VName)
                        unit.VName = null;
                }
            }
            return unit;
        }

        /// <summary>
        /// Returns every assignment to the unit it had before EvaluateUnit, so a failed script-time
        /// check leaves no half-applied units.
        /// </summary>
        private void RecallUnits()
        {
            foreach (CvSweepChannelAssignment i in assignments)
                i.RecallUnit();
        }

        /// <summary>
        /// Rebuild order: create one assignment per port, then mark bias channels, then mark the
        /// primary sweep channel. The sweep step runs last, so it overrides a Constant function set
        /// on the same unit.
        /// </summary>
        private void ResetAssignments()
        {
            BuildAssignments();
            AssignBiasChannels();
            AssignCvSweepChannel();
        }

        /// <summary>
        /// Only SmuPortScript and CmuPortScript entries produce assignments. Other port entries are
        /// skipped, so the list can be shorter than the port sequence.
        /// </summary>
        private void BuildAssignments()
        {
            assignments.Clear();
            PortSetupSequence portSeq = function.Port.Sequence;

            for (int i = 0; i < portSeq.Count; i++)
            {
                if (portSeq[i] is SmuPortScript)
                {
                    SmuPortScript p = portSeq[i] as SmuPortScript;
                    CvSweepSmuChannelAssignment a = new CvSweepSmuChannelAssignment(p);
                    a.SetSmuQuery(GetConcreteSmus);
                    assignments.Add(a);
                }
                else if (portSeq[i] is CmuPortScript)
                {
                    CmuPortScript p = portSeq[i] as CmuPortScript;
                    CvSweepCmuChannelAssignment a = new CvSweepCmuChannelAssignment(p);
                    a.SetCmuQuery(GetConcreteCmus);
                    assignments.Add(a);
                }
            }
        }

        /// <summary>
        /// Every SMU I/V bias setup whose SMU has an assignment marks that channel as a Constant
        /// output and takes its mode from the bias setup.
        /// </summary>
        private void AssignBiasChannels()
        {
            BiasSetupSequence biasSeq = function.Bias.Sequence;
            for (int i = 0; i < biasSeq.Count; i++)
            {
                SmuIvBiasSetup setup = biasSeq[i] as SmuIvBiasSetup;
                if (setup != null)
                {
                    CvSweepChannelAssignment ca = FindAssignmentFor(setup.Bias.SmuDscr);
                    if (ca != null)
                    {
                        ca.Function = CvSweepChannelAssignment.OutputFunction.Constant;
                        // Common mode wins over the active bias. Otherwise the active bias must be
                        // the current or the voltage bias, or the setup is inconsistent and
                        // InvalidOperationException is thrown.
                        if (setup.InCommonMode)
                            ca.Mode = CvSweepSmuChannelAssignment.OpMode.Common;
                        else if (setup.Bias == setup.IBias)
                            ca.Mode = CvSweepSmuChannelAssignment.OpMode.I;
                        else if (setup.Bias == setup.VBias)
                            ca.Mode = CvSweepSmuChannelAssignment.OpMode.V;
                        else
                            throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// Whichever of the CMU or SMU sweep is the active primary sweep decides the sweep channel.
        /// A CMU sweeps with mode Null and an SMU sweeps in V mode. If no assignment matches that
        /// unit, nothing is marked.
        /// </summary>
        private void AssignCvSweepChannel()
        {
            PrimaryCvSweepSetup prmSweep = function.Sweep.Primary;
            if (prmSweep.Sweep == prmSweep.CmuSweep)
            {
                CvSweepChannelAssignment ca = FindAssignmentFor(prmSweep.CmuSweep.CmuDscr);
                if (ca == null)
                    return;

                ca.Function = CvSweepChannelAssignment.OutputFunction.PrimarySweep;
                ca.Mode = CvSweepCmuChannelAssignment.OpMode.Null;
            }
            else if (prmSweep.Sweep == prmSweep.SmuSweep)
            {
                CvSweepChannelAssignment ca = FindAssignmentFor(prmSweep.SmuSweep.SmuDscr);
                if (ca == null)
                    return;

                ca.Function = CvSweepChannelAssignment.OutputFunction.PrimarySweep;
                ca.Mode = CvSweepSmuChannelAssignment.OpMode.V;
            }
        }

        /// <summary>
        /// Each check throws its own exception, so the first rule that is broken is the one
        /// reported.
        /// </summary>
        private void VerifyOutputFunctionConsistency()
        {
            VerifyCmuChannelAssigned();
            VerifyPrimarySweepAssigned();
            VerifyOutputFunctionPrimaryUniqueness();
        }

        /// <summary>
        /// At least one CMU channel is required, otherwise NoCmuAssignedException is thrown.
        /// </summary>
        private void VerifyCmuChannelAssigned()
        {
            foreach (CvSweepChannelAssignment i in assignments)
            {
                if (i is CvSweepCmuChannelAssignment)
                    return;
            }

            throw new NoCmuAssignedException();
        }

        /// <summary>
        /// Some SMU or CMU channel must carry the PrimarySweep function, otherwise
        /// MandatoryOutputFunctionException is thrown.
        /// </summary>
        private void VerifyPrimarySweepAssigned()
        {
            foreach (CvSweepChannelAssignment i in assignments)
            {
                if (i is CvSweepSmuChannelAssignment && i.Function.Equals(CvSweepChannelAssignment.OutputFunction.PrimarySweep))
                    return;

                if (i is CvSweepCmuChannelAssignment && i.Function.Equals(CvSweepChannelAssignment.OutputFunction.PrimarySweep))
                    return;
            }

            throw new MandatoryOutputFunctionException(CvSweepChannelAssignment.OutputFunction.PrimarySweep);
        }

        /// <summary>
        /// Tracks the index of the first PrimarySweep channel. A second one throws
        /// SoleOutputFunctionException naming both units.
        /// </summary>
        private void VerifyOutputFunctionPrimaryUniqueness()
        {
            int index = -1;

            for (int i = 0; i < assignments.Count; i++)
            {
                CvSweepChannelAssignment assignment = assignments[i] as CvSweepChannelAssignment;
                if (assignment.Function.Equals(CvSweepChannelAssignment.OutputFunction.PrimarySweep))
                {
                    if (index < 0)
                        index = i;
                    else
                        throw new SoleOutputFunctionException(CvSweepChannelAssignment.OutputFunction.PrimarySweep,
                                                              ((CvSweepChannelAssignment)assignments[index]).Unit, 
                                                              ((CvSweepChannelAssignment)assignments[i]).Unit);
                }
            }
        }

        /// <summary>
        /// Setup-time unit resolution: verify and symbolize each unit, check for duplicates and
        /// consistency, then sync the ports and collect each descriptor change to pass on to the
        /// other setups.
        /// </summary>
        private void AssignUnits()
        {
            foreach (CvSweepChannelAssignment assign in assignments)
            {
                assign.Verify();
                assign.SymbolizeUnit();
            }

            AssertChannelUniqueness();
            AssertChannelConsistency();

            // Maps each old port descriptor to its new one. Only changed descriptors are added, so
            // an empty table leaves the sweep, bias and monitor setups untouched.
            Hashtable updates = new Hashtable();

            foreach (CvSweepChannelAssignment assign in assignments)
            {
                ResourceDescriptor orig = assign.Port.ResDscr;
                assign.SyncPortScript();
                if (!assign.Port.ResDscr.Equals(orig))
                    updates[orig] = assign.Port.ResDscr;
            }

            UpdateUnitAssignments(updates);
        }

        /// <summary>
        /// Script-time unit resolution. All units are tested before any is evaluated, so an unknown
        /// descriptor throws InvalidResourceDescriptorException while every assignment is still
        /// unchanged.
        /// </summary>
        private void AssignUnits(IScriptContext context)
        {
            foreach (CvSweepChannelAssignment assign in assignments)
            {
                assign.Verify();
                ResourceDescriptor unit = assign.TestUnit( context );
                // The unit the context yields must be one of the descriptors listed in
                // ResDscrsInCtxt.
                if (ResDscrsInCtxt.IndexOf( unit ) < 0)
                    throw new InvalidResourceDescriptorException(unit);
            }

            // Only after every test passes are the units actually evaluated into the assignments.
            foreach (CvSweepChannelAssignment assign in assignments)
                assign.EvaluateUnit( context );            

            try
            {
                AssertChannelUniqueness();
                AssertChannelConsistency();
            }
            catch (NlsException)
            {
                // Any NLS-reported failure in the checks undoes the evaluated units before the
                // exception is rethrown.
                RecallUnits();
                throw;
            }

            Hashtable updates = new Hashtable();

            foreach (CvSweepChannelAssignment assign in assignments)
            {
                ResourceDescriptor orig = assign.Port.ResDscr;
                assign.SyncPortScript();
                if (!assign.Port.ResDscr.Equals(orig))
                    updates[orig] = assign.Port.ResDscr;
            }

            UpdateUnitAssignments(updates);
        }

        /// <summary>
        /// Pairwise check over all assignments: no two may share a unit, no two may have
        /// conflicting datum names, and none may use a name returned by the optional symbol
        /// verification. The cost grows with the square of the channel count.
        /// </summary>
        private void AssertChannelUniqueness()
        {
            string[] symbols = optDataSymDef.Verify();
            for (int i = 0; i < assignments.Count; i++)
            {
                CvSweepChannelAssignment a = (CvSweepChannelAssignment)assignments[i];
                for (int j = i + 1; j < assignments.Count; j++)
                {
                    CvSweepChannelAssignment b = (CvSweepChannelAssignment)assignments[j];
                    // For example, two channels both on SMU1 throw DuplicateChannelUnitException
                    // with that unit's name.
                    if (b.Unit.Equals(a.Unit))
                        throw new DuplicateChannelUnitException(a.Unit.Name);

                    a.AssertNoDatumNameConfliction(b);
                }
                a.AssertNoDatumNameConfliction(symbols);
            }
        }

        /// <summary>
        /// Each assignment checks its own function, mode and unit against one another.
        /// </summary>
        private void AssertChannelConsistency()
        {
            foreach (CvSweepChannelAssignment i in assignments)
                i.VerifyConsistency();
        }

        /// <summary>
        /// Replaces old descriptors with new ones in the sweep, bias and monitor setups, so they
        /// still point at the units that were just assigned.
        /// </summary>
        private void UpdateUnitAssignments(Hashtable updates)
        {
            UpdateSweepUnitAssignments(updates);
            UpdateBiasUnitAssignments(updates);
            UpdateMonitorUnitAssignments(updates);
        }

        /// <summary>
        /// The primary CMU sweep and the primary SMU sweep are both updated, whichever is active,
        /// so switching the active sweep later finds the current unit.
        /// </summary>
        private void UpdateSweepUnitAssignments(Hashtable updates)
        {
            PrimaryCvSweepSetup prmSweep = function.Sweep.Primary;
            if (updates.ContainsKey(prmSweep.CmuSweep.CmuDscr))
                prmSweep.CmuSweep.CmuDscr = updates[prmSweep.CmuSweep.CmuDscr] as ModelInterface.CmuDescriptor;
            if (updates.ContainsKey(prmSweep.SmuSweep.SmuDscr))
                prmSweep.SmuSweep.SmuDscr = updates[prmSweep.SmuSweep.SmuDscr] as ModelInterface.SmuDescriptor;

            SecondaryCvSweepSetup secSweep = function.Sweep.Secondary;
            if (updates.ContainsKey(secSweep.Sweep.CmuDscr))
                secSweep.Sweep.CmuDscr = updates[secSweep.Sweep.CmuDscr] as ModelInterface.CmuDescriptor;
        }

        /// <summary>
        /// After renaming, two bias setups may end up on the same SMU. The second pass keeps the
        /// earliest one and removes later setups on that SMU.
        /// </summary>
        private void UpdateBiasUnitAssignments(Hashtable updates)
        {
            BiasSetupSequence biasSeq = function.Bias.Sequence;
            for (int i = 0; i < biasSeq.Count; i++)
            {
                SmuIvBiasSetup setup = biasSeq[i] as SmuIvBiasSetup;
                if (setup != null && updates.ContainsKey(setup.SmuDscr))
                    setup.SmuDscr = updates[setup.SmuDscr] as ModelInterface.SmuDescriptor;
            }

            for (int i = 0; i < biasSeq.Count; i++)
            {
                SmuIvBiasSetup x = biasSeq[i] as SmuIvBiasSetup;
                if (x != null)
                {
                    for (int j = i + 1; j < biasSeq.Count; j++)
                    {
                        SmuIvBiasSetup y = biasSeq[j] as SmuIvBiasSetup;
                        if (y != null && y.SmuDscr.Equals(x.SmuDscr))
                            biasSeq.Remove(y);
                    }
                }
            }
        }

        /// <summary>
        /// CMU capacitance monitors and SMU I/V monitors live in separate sequences and are updated
        /// separately.
        /// </summary>
        private void UpdateMonitorUnitAssignments(Hashtable updates)
        {
            UpdateCmuMonitorUnitAssignments(updates);
            UpdateSmuMonitorUnitAssignments(updates);
        }

        /// <summary>
        /// The monitor is cast to MultiChannelMonitorSetup to reach its CMU sequence, which
        /// requires the function's monitor to be of that type.
        /// </summary>
        private void UpdateCmuMonitorUnitAssignments(Hashtable updates)
        {
            MonitorSetupSequence monSeq = ((MultiChannelMonitorSetup)function.Monitor).Sequence;
            for (int i = 0; i < monSeq.Count; i++)
            {
                CmuCMonitorSetup setup = monSeq[i] as CmuCMonitorSetup;
                if (setup != null && updates.ContainsKey(setup.CmuDscr))
                    setup.CmuDscr = updates[setup.CmuDscr] as ModelInterface.CmuDescriptor;
            }
        }

        /// <summary>
        /// Same renaming and de-duplication as the bias update, applied to the SMU monitor
        /// sequence.
        /// </summary>
        private void UpdateSmuMonitorUnitAssignments(Hashtable updates)
        {
            MonitorSetupSequence monSeq = function.Monitor.SmuSequence;
            for (int i = 0; i < monSeq.Count; i++)
            {
                SmuIvMonitorSetup setup = monSeq[i] as SmuIvMonitorSetup;
                if (setup != null && updates.ContainsKey(setup.SmuDscr))
                    setup.SmuDscr = updates[setup.SmuDscr] as ModelInterface.SmuDescriptor;
            }

            for (int i = 0; i < monSeq.Count; i++)
            {
                SmuIvMonitorSetup x = monSeq[i] as SmuIvMonitorSetup;
                if (x != null)
                {
                    for (int j = i + 1; j < monSeq.Count; j++)
                    {
                        SmuIvMonitorSetup y = monSeq[j] as SmuIvMonitorSetup;
                        if (y != null && y.SmuDscr.Equals(x.SmuDscr))
                            monSeq.Remove(y);
                    }
                }
            }
        }

        /// <summary>
        /// SecureSetupSequences must run first, because the sweep and bias steps look up bias and
        /// monitor entries by unit in the realigned sequences.
        /// </summary>
        private void Deploy()
        {
            SecureSetupSequences();
            DeployCvSweepChannel();
            DeployBiasChannels();
        }

        /// <summary>
        /// Makes position i of the port and bias sequences hold assignment i's unit, adds monitors
        /// for units that have none, and removes entries left over from channels that no longer
        /// exist.
        /// </summary>
        private void SecureSetupSequences()
        {
            PortSetupSequence portSeq = function.Port.Sequence;
            BiasSetupSequence biasSeq = function.Bias.Sequence;
            MonitorSetupSequence cmuMonSeq = ((MultiChannelMonitorSetup)function.Monitor).Sequence;
            MonitorSetupSequence smuMonSeq = function.Monitor.SmuSequence;

            int skip = 0;
            for (int i = 0; i < assignments.Count; i++)
            {
                CvSweepChannelAssignment assignment = (CvSweepChannelAssignment)assignments[i];
                ResourceDescriptor unit = assignment.Unit;

                // A missing unit is inserted at i and a misplaced one is moved to i. Slots before
                // i are already settled, so the loop finishes with the first Count slots in list
                // order.
                int index = portSeq.IndexOf(unit);
                if (index < 0)
                    portSeq.Insert(i, unit);
                else if (index != i)
                    portSeq.Move(index, i);

                // The port's descriptor script is taken from the assignment, so scripted unit
                // references follow the channel.
                if (unit is ModelInterface.SmuDescriptor)
                    (portSeq[i] as SmuPortScript).SmuDscrScript = assignment.UnitScript;
                if (unit is ModelInterface.CmuDescriptor)
                    (portSeq[i] as CmuPortScript).CmuDscrScript = assignment.UnitScript;

                int biasIndex = biasSeq.IndexOf(unit);
                if (biasIndex < 0)
                    biasSeq.Insert(i - skip, unit);
                else if (biasIndex != i)
                    biasSeq.Move(biasIndex, i);

                // Monitors are only appended when missing and are never reordered. CMU units go
                // into the CMU monitor sequence and SMU units into the SMU sequence.
                if (assignment is CvSweepCmuChannelAssignment)
                {
                    int index2 = cmuMonSeq.IndexOf(unit);
                    if (index2 < 0)
                        cmuMonSeq.Add(unit);
                }
                if (assignment is CvSweepSmuChannelAssignment)
                {
                    int index2 = smuMonSeq.IndexOf(unit);
                    if (index2 < 0)
                        smuMonSeq.Add(unit);
                }
            }

            // Anything past the first Count slots belongs to no assignment and is cut off.
            if (portSeq.Count > assignments.Count)
                portSeq.RemoveRange(assignments.Count, portSeq.Count - assignments.Count);

            if (biasSeq.Count > assignments.Count)
                biasSeq.RemoveRange(assignments.Count, biasSeq.Count - assignments.Count);

            // The index only advances when an entry is kept, so RemoveAt never skips the entry
            // that slides into slot i.
            for (int i = 0; i < cmuMonSeq.Count; )
            {
                if (FindAssignmentFor(cmuMonSeq[i].ResDscr) == null)
                    cmuMonSeq.RemoveAt(i);
                else
                    ++i;
            }

            for (int i = 0; i < smuMonSeq.Count; )
            {
                if (FindAssignmentFor(smuMonSeq[i].ResDscr) == null)
                    smuMonSeq.RemoveAt(i);
                else
                    ++i;
            }
        }

        /// <summary>
        /// Uses the first PrimarySweep channel. Verification has already ensured there is exactly
        /// one.
        /// </summary>
        private void DeployCvSweepChannel()
        {
            CvSweepChannelAssignment ca = FindAssignmentForFunction(CvSweepChannelAssignment.OutputFunction.PrimarySweep);

            if (ca is CvSweepCmuChannelAssignment)
                DeployCmuCvSweepChannel(((CvSweepCmuChannelAssignment)(object)ca).CmuUnit);
            else if (ca is CvSweepSmuChannelAssignment)
                DeploySmuCvSweepChannel(((CvSweepSmuChannelAssignment)(object)ca).SmuUnit);
        }

        /// <summary>
        /// A CMU sweep makes the CMU sweep the active primary sweep and also puts the secondary
        /// sweep on the same CMU.
        /// </summary>
        private void DeployCmuCvSweepChannel(ModelInterface.CmuDescriptor cmu)
        {
            PrimaryCvSweepScript setup = function.Sweep.Primary;
            setup.Sweep = (ChannelUnitPrimaryCvSweepSetup)setup.CmuSweep;
            setup.CmuSweep.CmuDscr = cmu;

            SecondaryCvSweepSetup secondary = function.Sweep.Secondary;
            secondary.Sweep.CmuDscr = cmu;

            AdjustBiasToCmuCvSweep(cmu);
        }

        /// <summary>
        /// An SMU sweep needs a CMU to measure. Without any CMU assignment the sweep setups are
        /// left unchanged.
        /// </summary>
        private void DeploySmuCvSweepChannel(ModelInterface.SmuDescriptor smu)
        {
            CvSweepCmuChannelAssignment cmuCa = FindCmuAssignment();
            // The first CMU channel in the list becomes the secondary sweep unit and has its bias
            // adjusted.
            if (cmuCa != null)
            {
                PrimaryCvSweepScript setup = function.Sweep.Primary;
                setup.Sweep = (ChannelUnitPrimaryCvSweepSetup)setup.SmuSweep;
                setup.SmuSweep.SmuDscr = smu;

                SecondaryCvSweepSetup secondary = function.Sweep.Secondary;
                secondary.Sweep.CmuDscr = cmuCa.CmuUnit;

                AdjustBiasToSmuCvSweep(smu, cmuCa.CmuUnit);
                SwitchToIMonitor(smu);
            }
        }

        /// <summary>
        /// The CMU's bias becomes dependent on the sweep and is linked to the CMU sweep setup.
        /// </summary>
        private void AdjustBiasToCmuCvSweep(ModelInterface.CmuDescriptor cmu)
        {
            CmuVBiasScript cmuBias = FindBiasFor(cmu);
            if (cmuBias != null)
            {
                cmuBias.Dependent = true;
                function.Sweep.Primary.CmuSweep.Associate(cmuBias);
            }
        }

        /// <summary>
        /// The sweeping SMU's bias is forced to a dependent, non-pulsed, non-common-mode voltage
        /// bias that the SMU sweep drives. The measuring CMU's bias becomes dependent with a source
        /// of 0.
        /// </summary>
        private void AdjustBiasToSmuCvSweep(ModelInterface.SmuDescriptor smu, ModelInterface.CmuDescriptor cmu)
        {
            SmuIvBiasScript smuBias = FindBiasFor(smu);
            if (smuBias != null)
            {
                smuBias.Dependent = true;
                smuBias.InCommonMode = false;
                smuBias.VBias.Pulsed = false;
                // Selecting the voltage bias before the Associate call makes the SMU sweep drive
                // the bias that is actually active.
                smuBias.Bias = smuBias.VBias;
                function.Sweep.Primary.SmuSweep.Associate(smuBias.VBias);
            }

            CmuVBiasScript cmuBias = FindBiasFor(cmu);
            if (cmuBias != null)
            {
                cmuBias.Dependent = true;
                cmuBias.Source = new QualifiedDouble(0D);
            }
        }

        /// <summary>
        /// Configures the bias setup of each SMU channel whose function is Constant, based on its
        /// mode. Channels without a bias entry are skipped. A mode other than I, V or Common throws
        /// InvalidOperationException.
        /// </summary>
        private void DeployBiasChannels()
        {            
            foreach (CvSweepChannelAssignment ca in assignments)
            {
                if (!(ca is CvSweepCmuChannelAssignment))
                {
                    CvSweepSmuChannelAssignment a = ca as CvSweepSmuChannelAssignment;
                    if (a.Function.Equals(CvSweepChannelAssignment.OutputFunction.Constant))
                    {
                        SmuIvBiasSetup setup = FindBiasFor(a.SmuUnit);
                        if (setup != null)
                        {
                            setup.SmuDscr = a.SmuUnit;                            
                            if (ca.Mode.Equals(CvSweepSmuChannelAssignment.OpMode.I))
                                DeployIStepBiasChannel(setup);                            
                            else if (ca.Mode.Equals(CvSweepSmuChannelAssignment.OpMode.V))
                                DeployVStepBiasChannel(setup);
                            else if (ca.Mode.Equals(CvSweepSmuChannelAssignment.OpMode.Common))
                                DeployCommonModeChannel(setup);
                            else
                                throw new InvalidOperationException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Current source: the SMU forces a non-pulsed current and its monitor measures voltage.
        /// </summary>
        private void DeployIStepBiasChannel(SmuIvBiasSetup setup)
        {
            setup.Dependent = false;
            setup.InCommonMode = false;
            setup.Bias = setup.IBias;
            setup.IBias.Pulsed = false;
            SwitchToVMonitor(setup.IBias.SmuDscr);
        }

        /// <summary>
        /// Voltage source: the SMU forces a non-pulsed voltage and its monitor measures current.
        /// </summary>
        private void DeployVStepBiasChannel(SmuIvBiasSetup setup)
        {
            setup.Dependent = false;
            setup.InCommonMode = false;
            setup.Bias = setup.VBias;
            setup.VBias.Pulsed = false;
            SwitchToIMonitor(setup.VBias.SmuDscr);
        }

        /// <summary>
        /// Common mode keeps the active bias as it is and measures current, looking the monitor up
        /// by the voltage bias's descriptor.
        /// </summary>
        private void DeployCommonModeChannel(SmuIvBiasSetup setup)
        {
            setup.Dependent = false;
            setup.InCommonMode = true;
            SwitchToIMonitor(setup.VBias.SmuDscr);
        }

        /// <summary>
        /// Points the SMU's monitor, if one exists, at the unit and makes the current monitor the
        /// active one.
        /// </summary>
        private void SwitchToIMonitor(ModelInterface.SmuDescriptor smu)
        {
            SmuIvMonitorSetup monSetup = FindMonitorFor(smu);
            if (monSetup != null)
            {
                monSetup.SmuDscr = smu;
                monSetup.Monitor = monSetup.IMonitor;
            }
        }

        /// <summary>
        /// Same as SwitchToIMonitor, but makes the voltage monitor the active one.
        /// </summary>
        private void SwitchToVMonitor(ModelInterface.SmuDescriptor smu)
        {
            SmuIvMonitorSetup monSetup = FindMonitorFor(smu);
            if (monSetup != null)
            {
                monSetup.SmuDscr = smu;
                monSetup.Monitor = monSetup.VMonitor;
            }
        }

        /// <summary>
        /// Selectable SMUs: SCUU-independent SMUs, plus GNDU and null SMU descriptors when that set
        /// is non-null, filtered to those that support OpMode.Set. MaxCount and every SMU query use
        /// this set.
        /// </summary>
        private ModelInterface.SmuDescriptorSet GetConcreteSmus()
        {
            ModelInterface.SmuDescriptorSet smus = Context.Configuration.Map.GetScuuIndependentSmuDescriptors();
            if (smus != null)
            {
                ModelInterface.SmuDescriptorSet sgus = Context.Configuration.Map.GetGnduDescriptors();
                for (int i = 0; i < sgus.Count; i++)
                    smus.Add(sgus[i]);

                ModelInterface.SmuDescriptorSet nullSmus = Context.Configuration.Map.GetNullSmuDescriptors();
                for (int i = 0; i < nullSmus.Count; i++)
                    smus.Add(nullSmus[i]);
            }

            return SmuOutputModeFilter.Filter(smus, CvSweepSmuChannelAssignment.OpMode.Set);
        }

        /// <summary>
        /// Concrete SMUs that no assignment uses. The assignment already on unit is exempt, so that
        /// unit stays in the result.
        /// </summary>
        private ModelInterface.SmuDescriptorSet GetIdleSmus(ModelInterface.SmuDescriptor unit)
        {
            ModelInterface.SmuDescriptorSet smus = GetConcreteSmus();

            foreach (CvSweepChannelAssignment ca in assignments)
            {
                if (!ca.Unit.Equals(unit))
                    smus.Remove(ca.Unit);
            }
            return smus;
        }

        /// <summary>
        /// Unit query given to SMU assignments. A real unit that is missing from the concrete set
        /// is added, so a channel's current unit still shows up as a choice, while virtual units
        /// are not added.
        /// </summary>
        private ModelInterface.SmuDescriptorSet GetConcreteSmus(ModelInterface.SmuDescriptor unit)
        {
            ModelInterface.SmuDescriptorSet smus = GetConcreteSmus();
            if ((unit != null) && (smus.IndexOf(unit) < 0) && !(unit.Qualifier is ModelInterface.IVirtualSmuQualifier))
                smus.Add(unit);

            return SmuOutputModeFilter.Filter(smus, CvSweepSmuChannelAssignment.OpMode.Set);
        }

        /// <summary>
        /// CMU counterpart of the SMU query. The configured CMUs are listed, plus the given unit if
        /// it is real and not already listed. No output-mode filter is applied.
        /// </summary>
        private ModelInterface.CmuDescriptorSet GetConcreteCmus(ModelInterface.CmuDescriptor unit)
        {
            ModelInterface.CmuDescriptorSet cmus = Context.Configuration.Map.GetCmuDescriptors();
            if ((unit != null) && (cmus.IndexOf(unit) < 0) && !(unit.Qualifier is ModelInterface.IVirtualCmuQualifier))
                cmus.Add(unit);

            return cmus;
        }

        /// <summary>
        /// Wraps an index into 0..Count-1. C# % keeps the sign of the dividend, so negative results
        /// are shifted up. For example, -1 with Count 4 gives -1, then 4 + -1 = 3. The caller must
        /// make sure Count is non-zero.
        /// </summary>
        private int CirculateIndex(int index)
        {
            index %= assignments.Count;
            if (index >= 0)
                return index;

            return assignments.Count + index;
        }

        /// <summary>
        /// Returns the SMU I/V bias script on this SMU, or null if there is none or the entry is of
        /// another type.
        /// </summary>
        private SmuIvBiasScript FindBiasFor(ModelInterface.SmuDescriptor smu)
        {
            BiasSetupSequence biasSeq = function.Bias.Sequence;
            int index = biasSeq.IndexOf(smu);
            if (index >= 0)
                return biasSeq[index] as SmuIvBiasScript;

            return null;
        }

        /// <summary>
        /// Returns the CMU voltage bias script on this CMU, or null if there is none or the entry
        /// is of another type.
        /// </summary>
        private CmuVBiasScript FindBiasFor(ModelInterface.CmuDescriptor cmu)
        {
            BiasSetupSequence biasSeq = function.Bias.Sequence;
            int index = biasSeq.IndexOf(cmu);
            if (index >= 0)
                return biasSeq[index] as CmuVBiasScript;

            return null;
        }

        /// <summary>
        /// Returns the SMU I/V monitor on this SMU, or null.
        /// </summary>
        private SmuIvMonitorSetup FindMonitorFor(ModelInterface.SmuDescriptor smu)
        {
            MonitorSetupSequence monSeq = function.Monitor.SmuSequence;
            int index = monSeq.IndexOf(smu);
            if (index >= 0)
                return monSeq[index] as SmuIvMonitorSetup;

            return null;
        }

        /// <summary>
        /// Returns the first assignment whose unit equals the descriptor, or null.
        /// </summary>
        private CvSweepChannelAssignment FindAssignmentFor(IResourceDescriptor unit)
        {
            foreach (CvSweepChannelAssignment i in assignments)
            {
                if (i.Unit.Equals(unit))
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Returns the first assignment whose output function equals the given one, or null.
        /// </summary>
        private CvSweepChannelAssignment FindAssignmentForFunction(IDescriptor function)
        {
            foreach (CvSweepChannelAssignment i in assignments)
            {
                if (i.Function.Equals(function))
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Returns the first CMU channel in list order, or null.
        /// </summary>
        private CvSweepCmuChannelAssignment FindCmuAssignment()
        {            
            foreach (CvSweepChannelAssignment i in assignments)
            {
                if (i is CvSweepCmuChannelAssignment)
                    return i as CvSweepCmuChannelAssignment;
            }
            return null;
        }

        /// <summary>
        /// Turns a zero-based channel position into a one-based virtual descriptor number, so index
        /// 0 gives virtual SMU 1.
        /// </summary>
        private static ModelInterface.SmuDescriptor CreateSmuDescriptor(int index)
        {
            return ModelInterface.SmuDescriptor.CreateVirtual(index + 1);
        }

        private static ModelInterface.CmuDescriptor CreateCmuDescriptor(int index)
        {
            return ModelInterface.CmuDescriptor.CreateVirtual(index + 1);
        }

        /// <summary>
        /// Returns a virtual SMU descriptor created without a number. CreateOmnipotentCmu does the
        /// same for a CMU.
        /// </summary>
        private static ModelInterface.SmuDescriptor CreateOmnipotentSmu()
        {
            return ModelInterface.SmuDescriptor.CreateVirtual();
        }

        private static ModelInterface.CmuDescriptor CreateOmnipotentCmu()
        {
            return ModelInterface.CmuDescriptor.CreateVirtual();
        }
        #endregion
    }
}
