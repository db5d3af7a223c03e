/*
 * Keeps an ordered list of channel assignments, each bound to an SMU or SPGU unit, for one
 * sampling script function, and mirrors that list into the function's port, bias, monitor and SPGU
 * setup sequences. On construction or Define, the list is rebuilt from the function's port
 * sequence, and each channel's mode is read back from the bias sequence. Callers then edit the
 * list with AddSmu, AddSpgu, Remove and Move. SetUp and Evaluate both run AssignChannels, which
 * validates the list, resolves units and redirects other setups to changed descriptors, and then
 * reorders and configures the sequences in Deploy. Pack and Unpack save and restore the list by
 * channel index, and each assignment receives a delegate back into this class to query its
 * candidate units.
 */
using System;
using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Library;
using Agilent.B1500.Instrumentation.Models;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
/// <summary>
/// Setup subclass that owns the channel list of one sampling script function. The position of each
/// item in the list is the channel order that deployment imposes on the port and bias sequences.
/// </summary>
public class IvtSamplingChannelDefinition : Setup, IIvtSamplingChannelDefinition, IScript, IPackable {
	/// <summary>
	/// Script function whose Port, Bias, Monitor, Sampling and Spgu setups this definition reads
	/// and rewrites. Only Define replaces it; the copy constructor shares it with the source.
	/// </summary>
	private IvtSamplingScriptFunction            function;
	/// <summary>
	/// Ordered channel list holding IvtSamplingSmuChannelAssignment and
	/// IvtSamplingSpguChannelAssignment items. An item's position is its index in Pack and its
	/// target slot in SecureSetupSequences.
	/// </summary>
	private ArrayList                            assignments;
	/// <summary>
	/// Optional data symbol definition bound to the function's Sampling and Monitor setups. The
	/// names its Verify returns are checked against every channel's datum names during the
	/// uniqueness check.
	/// </summary>
	private IvtSamplingOptionalDataSymbolDefinition optDataSymDef;
                                     /// <summary>
                                     /// Rejects a null function, then builds the channel list from
                                     /// the function's current port sequence and reads each
                                     /// channel's mode from the bias sequence.
                                     /// </summary>
                                     public IvtSamplingChannelDefinition(ISetupContext context, IvtSamplingScriptFunction function) : base(context) {
                                     Throw.ForNull(function);       // <call-param kind=must-not-null id=6177 />
                                     this.function                         = function;
                                     assignments                           = new ArrayList();
                                     // The casts require the function's Sampling to be an
                                     // SmuSamplingSetup and its Monitor an
                                     // IvtSamplingMonitorSetup; any other type throws
                                     // InvalidCastException during construction.
                                     optDataSymDef                         = new IvtSamplingOptionalDataSymbolDefinition(
                                               (SmuSamplingSetup)this.function.Sampling,
                                               (IvtSamplingMonitorSetup)this.function.Monitor
                                        );
                                     // Must run after the function field is set, because building
                                     // the list reads function.Port.Sequence and
                                     // function.Bias.Sequence.
                                     ResetAssignments();
                                     }
    /// <summary>
    /// Copy constructor behind Clone. It shares the same function object with x but deep-copies
    /// every assignment and the optional symbol definition, so edits to the copy's list do not
    /// affect x's list.
    /// </summary>
    protected                        IvtSamplingChannelDefinition(IvtSamplingChannelDefinition x) : base(x) {
                                     function                              = x.function;
                                     assignments                           = new ArrayList();

                                     for (int i=0; i<x.assignments.Count; i++) {
                                        // Each cloned assignment gets new query delegates bound to
                                        // this new instance instead of to x, so candidate lookups
                                        // from the copy run through the copy's own methods.
                                        IvtSamplingChannelAssignment cloned = (x.assignments[i] as IvtSamplingChannelAssignment).Clone() as IvtSamplingChannelAssignment;
                                        IvtSamplingSmuChannelAssignment y = cloned as IvtSamplingSmuChannelAssignment;
                                        if (null != y) y.SetSmuQuery(new IvtSamplingSmuChannelAssignment.SmuQuery(GetConcreteSmus));
                                        IvtSamplingSpguChannelAssignment z = cloned as IvtSamplingSpguChannelAssignment;
                                        if (null != z) z.SetSpguQuery(new IvtSamplingSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
                                        assignments.Add(cloned);
                                        }

                                     // The cloned symbol definition is re-associated with the
                                     // function's Sampling and Monitor, which are the same objects
                                     // x uses because the function is shared.
                                     optDataSymDef                         = (IvtSamplingOptionalDataSymbolDefinition)x.optDataSymDef.Clone();
                                     optDataSymDef.Associate(function.Sampling, function.Monitor);
                                     }
    // Overloading IIvtSamplingChannelDefinition -----------------------------//
    public   int                     SmuMaxCount {
                                     // Size of the SMU candidate pool. The pool combines SMU, GNDU
                                     // and null SMU descriptors before SmuOutputModeFilter narrows
                                     // it, so this is not simply the number of plain SMUs.
                                     get { return GetConcreteSmus().Count; }
                                     }
    /// <summary>
    /// Counted by scanning the list on each call; no separate counter is kept, so Add, Remove, Move
    /// and Unpack need no bookkeeping.
    /// </summary>
    public   int                     SmuCount {
                                     get {
                                     int c = 0;
                                     for (int i=0; i<assignments.Count; i++) {
                                        if (assignments[i] is IvtSamplingSmuChannelAssignment) ++c;
                                        }
                                     return c;
                                     }
                                     }
    /// <summary>
    /// The upper bound is every SPGU descriptor in the configuration map, with no filtering, unlike
    /// SmuMaxCount.
    /// </summary>
    public   int                     SpguMaxCount {
                                     get { return Context.Configuration.Map.SpguDescriptors.Count; }
                                     }
    public   int                     SpguCount {
                                     get {
                                     int c = 0;
                                     for (int i=0; i<assignments.Count; i++) {
                                        if (assignments[i] is IvtSamplingSpguChannelAssignment) ++c;
                                        }
                                     return c;
                                     }
                                     }
    public   int                     Count {
                                     get { return assignments.Count; }
                                     }
    public   IvtSamplingOptionalDataSymbolDefinition OptDataSymDef {
                                     get { return optDataSymDef; }
                                     set {
                                     // A replacement definition is re-associated with the current
                                     // function's Sampling and Monitor before anything else uses
                                     // it; null throws.
                                     Throw.ForNull(value);      // <call-param kind=must-not-null id=6178 />
                                     (optDataSymDef=value).Associate(function.Sampling, function.Monitor);
                                     }
                                     }
    IIvtSamplingChannelAssignment IIvtSamplingChannelDefinition.this[int index] {
                                     // The explicit interface indexer forwards to the typed
                                     // indexer below.
                                     get { return this[index]; }
                                     }
    public   IvtSamplingChannelAssignment this[int index] {  // C# indexer
                                     // An index outside 0..Count-1 throws
                                     // ArgumentOutOfRangeException from ArrayList.
                                     get { return (IvtSamplingChannelAssignment)assignments[index]; }
                                     }
    // Overloading Setup (or IClonable) --------------------------------------//
    public override
    object                           Clone() {
                                     // Deep copy through the protected copy constructor.
                                     return new IvtSamplingChannelDefinition(this); // <ctor> 
                                     }
    // I IvtSamplingChannelDefinition Members --------------------------------//
    public          IvtSamplingChannelDefinition Define(IvtSamplingScriptFunction function) {
                                     // Passing a different function rebinds the symbol definition
                                     // and rebuilds the whole list from the new function's
                                     // sequences, so the current assignments are discarded.
                                     // Passing the same function changes nothing. It returns this
                                     // so calls can be chained.
                                     Throw.ForNull(function);       // <call-param kind=must-not-null id=6179 />
                                     if (function!=this.function) {
                                        this.function                      = function;
                                        optDataSymDef.Associate(function.Sampling, function.Monitor);
                                        ResetAssignments();
                                        }
                                     return this;       // Returns "this" indeed.
                                     }
    public   void                    SyncPortScripts() {
                                     // Pushes each assignment's state into its port script,
                                     // without the validation, descriptor redirection or sequence
                                     // reshaping that AssignChannels performs.
                                     for (int i=0; i<Count; ++i) {
                                         this[i].SyncPortScript();
                                         }
                                     }
    // I IScript Members -----------------------------------------------------//
    public   void                    Evaluate(IScriptContext context) {
                                     // Script evaluation path: units are resolved through the
                                     // script context rather than by the direct symbolization
                                     // SetUp uses.
                                     AssignChannels(context);
                                     }
    // O SetupBase Members ---------------------------------------------------//
    public override
    void                             SetUp() {
                                     // Setup path: runs the full validation and deployment without
                                     // a script context.
                                     AssignChannels();
                                     }
    public   IIvtSamplingChannelAssignment AddSmu() {
                                     // Passing null removes every assigned unit from the pool,
                                     // because no assigned unit equals null. Only units not yet
                                     // held by a channel remain.
                                     SmuDescriptorSet originals                            = GetIdleSmus(null);
                                     // Throws InvalidOperationException when no SMU is idle or
                                     // when the SMU channel count already equals the pool size.
                                     if (0==originals.Count || SmuCount>=GetConcreteSmus().Count) throw new InvalidOperationException();    // <throw id=6180 /> <throw id=6181 />
                                     // Takes the first idle candidate. For example, with pool [A,
                                     // B, C] and A already assigned, B is used. Its I/V names are
                                     // first cleared where they collide with an existing channel,
                                     // and the port script the sequence returns for it is wrapped
                                     // in the new assignment.
                                     IvtSamplingSmuChannelAssignment assignment            = new IvtSamplingSmuChannelAssignment(function.Port.Sequence.Add(AdjustIvName(originals[0])) as SmuPortScript);
                                     assignment.SetSmuQuery(new IvtSamplingSmuChannelAssignment.SmuQuery(GetConcreteSmus));
                                     assignments.Add(assignment);
                                     return assignment;
                                     }
    public   IIvtSamplingChannelAssignment AddSpgu() {
                                     SpguDescriptorSet originals                           = GetIdleSpgus(null);
                                     // The SPGU limit is the configuration map's SPGU descriptor
                                     // count, and the idle list comes from the same unfiltered
                                     // map.
                                     if (0==originals.Count || SpguCount>=Context.Configuration.Map.SpguDescriptors.Count) throw new InvalidOperationException(); // <throw id=6182 /> <throw id=6183 />
                                     // As with SMUs, the first idle SPGU is used, with its V name
                                     // cleared on collision, and the new port script is appended
                                     // to the function's port sequence.
                                     IvtSamplingSpguChannelAssignment assignment           = new IvtSamplingSpguChannelAssignment(function.Port.Sequence.Add(AdjustIvName(originals[0])) as SpguPortScript);
                                     assignment.SetSpguQuery(new IvtSamplingSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
                                     assignments.Add(assignment);
                                     return assignment;
                                     }
    public   void                    Remove(IIvtSamplingChannelAssignment assignment) {
                                     int index                             = assignments.IndexOf(assignment);
                                     // An assignment that is not in the list is ignored without
                                     // error.
                                     if (0>index) return;    // <assert id=6336 />
                                     IvtSamplingChannelAssignment rel      = (IvtSamplingChannelAssignment)assignments[index];
                                     assignments.RemoveAt(index);
                                     // Only the port script leaves the function here. Bias entries
                                     // beyond the channel count and monitor entries with no
                                     // matching channel are trimmed by the next deployment.
                                     function.Port.Sequence.Remove(rel.Port);
                                     }
    public   int                     Move(IIvtSamplingChannelAssignment assignment, int step) {
                                     int index                             = assignments.IndexOf(assignment);
                                     // Moves an assignment by step positions with wraparound and
                                     // returns its new index. An assignment not in the list throws
                                     // ArgumentException, so CirculateIndex always sees a nonzero
                                     // count.
                                     if (0>index) throw new ArgumentException();     // <throw id=6337 />
                                     // Example: with four assignments, index 1 and step -3 give
                                     // -2, which maps to 2. Removing at 1 and inserting at 2
                                     // leaves the item at index 2. Only the list order changes
                                     // here; the port and bias sequences follow at the next
                                     // deployment.
                                     int indexTo                           = CirculateIndex(index + step);
                                     assignments.RemoveAt(index);
                                     assignments.Insert(indexTo, assignment);
                                     return indexTo;
                                     }
    public   void                    AssignChannels() {
                                     // Validation comes first, so a list with no SMU channel or
                                     // with mixed SPGU modes fails before any unit or sequence
                                     // changes. Units are then resolved and references redirected,
                                     // and only after that are the sequences reshaped.
                                     ThrowForNoSmuAssignment();     // <call id=6338 /> <call id=6339 />
                                     VerifyModeConsistency();       // <call id=6340 />
                                     AssignUnits();
                                     Deploy();
                                     }
    public   void                    AssignChannels(IScriptContext context) {
                                     // Same steps as the parameterless overload, but units are
                                     // evaluated in the script context and rolled back if the
                                     // uniqueness or consistency check fails.
                                     ThrowForNoSmuAssignment();     // <call id=6341 /> <call id=6342 />
                                     VerifyModeConsistency();       // <call id=6343 />
                                     AssignUnits(context);
                                     Deploy();
                                     }
    // I IPackable Members ---------------------------------------------------//
    public   void                    Pack(IParameterPack package) {
                                     // Writes each channel's unit type as Channel.UnitType at its
                                     // list position and lets the assignment write its own
                                     // parameters at that index. The optional symbol definition is
                                     // packed last.
                                     Throw.ForNull(package);        // <call-param kind=must-not-null id=6184 />
                                     for (int i=0; i<assignments.Count; ++i) {
                                         if (assignments[i] is IvtSamplingSmuChannelAssignment) package.AddParameter("Channel.UnitType", i, "SMU");
                                         if (assignments[i] is IvtSamplingSpguChannelAssignment) package.AddParameter("Channel.UnitType", i, "SPGU");
                                         (assignments[i] as IvtSamplingChannelAssignment).Pack(package, i);
                                         }
                                     optDataSymDef.Pack(package);
                                     }
    public   void                    Unpack(IParameterPack package) {
                                     Throw.ForNull(package);        // <call-param kind=must-not-null id=6185 />
                                     // The number of channels restored is the number of
                                     // Channel.Unit indices found. Channels are processed by
                                     // position 0..n-1, and each position reads its own
                                     // Channel.UnitType.
                                     int[] i2 = package.Parameters.IndicesOf("Channel.Unit");
                                     PortScriptSequence pss           = function.Port.Sequence;

                                     // Both the port sequence and the list are cleared first, so
                                     // the rebuilt port scripts and assignments line up one to
                                     // one. Bias, monitor and SPGU sequences are not touched here.
                                     pss.Clear();
                                     assignments.Clear();

                                     for (int i=0; i<i2.Length; ++i) {
                                        // Starts as an empty string, so a channel with no
                                        // Channel.UnitType parameter falls through to the SMU
                                        // branch.
                                        string uType                  = "";
                                        Parameter p2                  = package.Parameters["Channel.UnitType", i];
                                        if (null!=p2) p2.GetValue(ref uType);
                                        if (uType == "SMU") {
                                           // Each restored channel starts on a virtual descriptor
                                           // numbered by position; the first channel, i = 0, gets
                                           // virtual number 1. The assignment's own Unpack then
                                           // fills in the stored settings.
                                           SmuPortScript             script = (SmuPortScript)pss.Add(CreateSmuDescriptor(i));
                                           IvtSamplingSmuChannelAssignment assignment
                                                                         = new IvtSamplingSmuChannelAssignment(script).Unpack(package, i) as IvtSamplingSmuChannelAssignment;
                                           assignment.SetSmuQuery(new IvtSamplingSmuChannelAssignment.SmuQuery(GetConcreteSmus));
                                           assignments.Add(assignment);
                                           }
                                        else if (uType == "SPGU") {
                                           // SPGU channels get a virtual SPGU descriptor by the
                                           // same position numbering and are bound to the SPGU
                                           // candidate query.
                                           SpguPortScript             script = (SpguPortScript)pss.Add(CreateSpguDescriptor(i));
                                           IvtSamplingSpguChannelAssignment assignment
                                                                         = new IvtSamplingSpguChannelAssignment(script).Unpack(package, i) as IvtSamplingSpguChannelAssignment;
                                           assignment.SetSpguQuery(new IvtSamplingSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
                                           assignments.Add(assignment);
                                           }
                                        else {
                                           // Any other type value is restored exactly as an SMU
                                           // channel.
                                           SmuPortScript             script = (SmuPortScript)pss.Add(CreateSmuDescriptor(i));
                                           IvtSamplingSmuChannelAssignment assignment
                                                                         = new IvtSamplingSmuChannelAssignment(script).Unpack(package, i) as IvtSamplingSmuChannelAssignment;
                                           assignment.SetSmuQuery(new IvtSamplingSmuChannelAssignment.SmuQuery(GetConcreteSmus));
                                           assignments.Add(assignment);
                                           }
                                         }
                                    // The symbol definition is restored after the channels and
                                    // keeps its existing association with the function.
                                    optDataSymDef.Unpack(package);
                                    }
    // Supporting ------------------------------------------------------------//
   private
   SmuDescriptor                     AdjustIvName(SmuDescriptor unit) {
                                     // If unit's I/V symbol coincides with one of other SMUs in IVT, their I/V symbols are dissociated each other. 
                                     for (int i=0; i<assignments.Count; ++i) {
                                        // Existing channels that hold this same unit are skipped.
                                        // A name is cleared only when it equals another channel's
                                        // name. The descriptor is changed in place, must be a
                                        // SpaSmuDescriptor for the casts to succeed, and is then
                                        // returned.
                                        IvtSamplingChannelAssignment i2 = assignments[i] as IvtSamplingChannelAssignment;
                                        if (i2!=null && !i2.Unit.Equals(unit)) {
                                           if (((SpaSmuDescriptor)unit).IName==i2.IName) ((SpaSmuDescriptor)unit).IName = null;
                                           if (((SpaSmuDescriptor)unit).VName==i2.VName) ((SpaSmuDescriptor)unit).VName = null;
                                           }
                                        }
                                     return unit;
                                     }
   private
   SpguDescriptor                    AdjustIvName(SpguDescriptor unit) {
                                     // If unit's V symbol coincides with one of other SMUs in IVT, their V symbols are dissociated each other. 
                                     for (int i=0; i<assignments.Count; ++i) {
                                        IvtSamplingChannelAssignment i2 = assignments[i] as IvtSamplingChannelAssignment;
                                        // Same rule for an SPGU descriptor, which has only a V
                                        // name to compare; it is changed in place and returned.
                                        if (i2!=null && !i2.Unit.Equals(unit) && unit.VName==i2.VName) unit.VName = null;
                                        }
                                     return unit;
                                     }
   private
   void                              RecallUnits() {
                                     // Each assignment restores its unit. This is called only to
                                     // roll back after a failed check in the script-context path.
                                     foreach (IvtSamplingChannelAssignment i in assignments) i.RecallUnit();
                                     }
   private
   void                              ResetAssignments() {
                                     // Building must come first, because mode detection looks up
                                     // assignments by unit in the freshly built list.
                                     BuildAssignments();
                                     AssignBiasChannels();
                                     }
   private
   void                              BuildAssignments() {
                                     // Creates one assignment per SMU or SPGU port script, in port
                                     // sequence order. Port scripts of other kinds are skipped, so
                                     // the list can be shorter than the port sequence.
                                     assignments.Clear();
                                     PortSetupSequence pss                 = function.Port.Sequence;
                                     for (int i=0; i<pss.Count; ++i) {
                                        if (pss[i] is SmuPortScript) {
                                           IvtSamplingSmuChannelAssignment assignment = new IvtSamplingSmuChannelAssignment((SmuPortScript)pss[i]);
                                           assignment.SetSmuQuery(new IvtSamplingSmuChannelAssignment.SmuQuery(GetConcreteSmus));
                                           assignments.Add(assignment);
                                           }
                                        if (pss[i] is SpguPortScript) {
                                           IvtSamplingSpguChannelAssignment assignment = new IvtSamplingSpguChannelAssignment((SpguPortScript)pss[i]);
                                           assignment.SetSpguQuery(new IvtSamplingSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
                                           assignments.Add(assignment);
                                           }
                                        }
                                     }
   private
   void                              AssignBiasChannels() {
                                     BiasSetupSequence bss                 = function.Bias.Sequence;
                                     for (int i=0; i<bss.Count; ++i) {
                                        if (bss[i] is SmuIvBiasSetup) {
                                           SmuIvBiasSetup setup = (SmuIvBiasSetup)bss[i]; ;
                                           IvtSamplingChannelAssignment assignment = FindAssignmentFor(setup.Bias.SmuDscr);
                                           if (assignment == null) continue;
                                           if (setup.InCommonMode) { assignment.Mode = IvtSamplingSmuChannelAssignment.OpMode.Common; continue; }
                                           // The casts to object force a reference comparison, so
                                           // the test asks whether the active bias is that exact
                                           // object, not whether it compares equal.
                                           if ((object)setup.Bias == (object)setup.IBias) { assignment.Mode = IvtSamplingSmuChannelAssignment.OpMode.I; continue; }
                                           if ((object)setup.Bias == (object)setup.VBias) { assignment.Mode = IvtSamplingSmuChannelAssignment.OpMode.V; continue; }
                                           throw new InvalidOperationException();
                                           }
                                        if (bss[i] is SpguVBiasSetup) {
                                           SpguVBiasSetup setup = (SpguVBiasSetup)bss[i]; ;
                                           IvtSamplingChannelAssignment assignment = FindAssignmentFor(setup.Bias.SpguDscr);
                                           if (assignment != null) {
                                              // SPGU channels get VPulse or VAlwg by the same
                                              // identity test. An active bias matching neither
                                              // throws; an SPGU with no channel is skipped.
                                              if ((object)setup.Bias == (object)setup.PulseBias) {assignment.Mode = IvtSamplingSpguChannelAssignment.OpMode.VPulse;  continue;}
                                              if ((object)setup.Bias == (object)setup.AlwgBias) {assignment.Mode = IvtSamplingSpguChannelAssignment.OpMode.VAlwg;  continue;}
                                              throw new InvalidOperationException();
                                              }
                                           }
                                        }
                                     }
   private
   void                              ThrowForNoSmuAssignment() {
                                     // Returns at the first SMU assignment. An empty list or one
                                     // holding only SPGU channels throws NoSmuAssignedException.
                                     for (int i=0; i<assignments.Count; ++i) {
                                         if (assignments[i] is IvtSamplingSmuChannelAssignment) return;
                                         }
                                     throw new NoSmuAssignedException();        // <throw id=6186 />
                                     }
   private
   void                              VerifyModeConsistency() {
                                     VerifySpguChannelsModeConsistency();
                                     // Logic of IV channel assignments is inherent to hardware.
                                     }
   private
   void                              VerifySpguChannelsModeConsistency() {
                                     // The first SPGU channel's mode becomes the reference, and
                                     // any later SPGU channel whose mode differs throws
                                     // SpguModeInconsistencyException. With zero or one SPGU
                                     // channel nothing can fail, and SMU channels are never
                                     // compared.
                                     IDescriptor mode = null;
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        IvtSamplingSpguChannelAssignment assign = i as IvtSamplingSpguChannelAssignment;
                                        if (null!=assign) {
                                           if (null==mode) mode = assign.Mode;    // <interface cast=IDescriptor />
                                           else if (!assign.Mode.Equals(mode)) throw new SpguModeInconsistencyException();      // <throw id=6187 />
                                           }
                                        }
                                     }
   private
   void                              AssignUnits() {
                                     // Each assignment is verified and symbolized before the
                                     // list-wide checks, so uniqueness is tested on the resolved
                                     // units.
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        i.Verify();
                                        i.SymbolizeUnit();
                                        }
                                     AssertChannelUniqueness();     // <call-arg id=6188 />
                                     AssertChannelConsistency();

                                     // Maps each descriptor held before syncing to the one held
                                     // after, for every channel whose port script changed unit.
                                     // Example: if a channel moved from A to B, updates holds A to
                                     // B, and bias, monitor and SPGU entries that named A are
                                     // pointed at B.
                                     Hashtable updates                     = new Hashtable();
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        ResourceDescriptor origin = i.Port.ResDscr;
                                        i.SyncPortScript();
                                        if (!origin.Equals(i.Port.ResDscr)) updates[origin] = i.Port.ResDscr;    // <ilasm style=datum id=6189 />
                                        }
                                     UpdateUnitAssignments(updates);
                                     }
   private
   void                              AssignUnits(IScriptContext context) {
                                     // Every unit chosen in the context must appear in
                                     // ResDscrsInCtxt. This is checked for all channels before any
                                     // EvaluateUnit call, so an unknown unit throws
                                     // InvalidResourceDescriptorException before any unit is
                                     // evaluated.
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        i.Verify();
                                        ResourceDescriptor unit        = i.TestUnit(context);
                                        if (0>ResDscrsInCtxt.IndexOf(unit)) throw new InvalidResourceDescriptorException(unit);    // <throw id=6190 />
                                        }
                                     foreach (IvtSamplingChannelAssignment i in assignments) i.EvaluateUnit(context);           // <call id=6344 />
                                     // Units have already been evaluated at this point, so a
                                     // failing check of the NlsException type restores every
                                     // assignment's unit before the same exception is rethrown.
                                     try {
                                     AssertChannelUniqueness();     // <call-arg id=6191 />
                                     AssertChannelConsistency();    // <call-arg id=6192 />
                                     }
                                     catch (NlsException) {
                                     RecallUnits();                 // <call id=6345 />
                                     throw;
                                     }

                                     // Same descriptor redirection as the setup path, applied
                                     // after context evaluation.
                                     Hashtable updates              = new Hashtable();
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        ResourceDescriptor origin = i.Port.ResDscr;
                                        i.SyncPortScript();
                                        if (!origin.Equals(i.Port.ResDscr)) updates[origin] = i.Port.ResDscr;    // <ilasm style=datum id=6193 />
                                        }
                                     UpdateUnitAssignments(updates);
                                     }
   private
   void                              AssertChannelUniqueness() {
                                     // Compares every pair of channels once, since j starts after
                                     // i; with three channels the pairs are (0,1), (0,2) and
                                     // (1,2). A shared unit throws DuplicateChannelUnitException
                                     // naming the unit. Datum names are checked pairwise and each
                                     // channel is checked against the optional symbol names.
                                     string[] optNames                     = optDataSymDef.Verify();
                                     for (int i = 0; i < assignments.Count; ++i) {
                                         IvtSamplingChannelAssignment u = (IvtSamplingChannelAssignment)assignments[i];
                                         for (int j = i + 1; j < assignments.Count; ++j) {
                                             IvtSamplingChannelAssignment v = (IvtSamplingChannelAssignment)assignments[j];
                                             if (v.Unit.Equals(u.Unit)) throw new DuplicateChannelUnitException(u.Unit.Name);   // <throw id=6194 />
                                             u.AssertNoDatumNameConfliction(v);
                                             }
                                         u.AssertNoDatumNameConfliction(optNames);
                                         }
                                     }
   private
   void                              AssertChannelConsistency() {
                                     // Each assignment checks its own internal consistency; the
                                     // first failure propagates.
                                     foreach (IvtSamplingChannelAssignment i in assignments) i.VerifyConsistency();
                                     }
   private
   void                              UpdateUnitAssignments(Hashtable updates) {
                                     // Applies the same old-to-new descriptor map to bias, monitor
                                     // and SPGU setups. With an empty map no entry is redirected,
                                     // but duplicate removal still runs.
                                     UpdateBiasUnitAssignments(updates);
                                     UpdateMonitorUnitAssignments(updates);
                                     UpdateSpguUnitAssignments(updates);
                                     }
   private
   void                              UpdateBiasUnitAssignments(Hashtable updates) {
                                     // Rewrite
                                     BiasSetupSequence bss                 = function.Bias.Sequence;
                                     // Each bias entry whose descriptor is a key in the map is
                                     // redirected to the mapped descriptor.
                                     for (int i=0; i<bss.Count; ++i) {
                                         ChannelUnitBiasSetup s            = bss[i];
                                         if (s != null && updates.ContainsKey(s.ResDscr)) s.ResDscr = updates[s.ResDscr] as ResourceDescriptor;    // <ilasm style=datum id=6195 /> <ilasm style=datum id=6196 />
                                         }
                                     // Remove dups
                                     for (int i=0; i<bss.Count; ++i) {
                                         // After redirection two bias entries can target the same
                                         // unit; the one earlier in sequence order is kept and
                                         // later ones are removed.
                                         ChannelUnitBiasSetup s            = bss[i];
                                         if (s!=null) {
                                            for (int j=i+1; j<bss.Count; ++j) {
                                               ChannelUnitBiasSetup t     = bss[j];
                                               if (t!=null && t.ResDscr.Equals(s.ResDscr)) bss.Remove(t);
                                               }
                                            }
                                         }
                                     }
   private
   void                              UpdateMonitorUnitAssignments(Hashtable updates) {
                                     // Rewrite
                                     MonitorSetupSequence mss              = ((MultiChannelMonitorSetup)function.Monitor).Sequence;
                                     // Only SMU I/V monitor entries are redirected; other monitor
                                     // entry types are left unchanged.
                                     for (int i=0; i<mss.Count; ++i) {
                                         SmuIvMonitorSetup s               = mss[i] as SmuIvMonitorSetup;
                                         if (s!=null && updates.ContainsKey(s.SmuDscr)) s.SmuDscr = updates[s.SmuDscr] as SmuDescriptor;      // <ilasm style=datum id=6197 /> <ilasm style=datum id=6198 />
                                         }
                                     // Remove dups
                                     for (int i=0; i<mss.Count; ++i) {
                                         // Duplicate monitor entries for one SMU are removed,
                                         // keeping the earliest.
                                         SmuIvMonitorSetup s               = mss[i] as SmuIvMonitorSetup;
                                         if (s!=null) {
                                            for (int j=i+1; j<mss.Count; ++j) {
                                               SmuIvMonitorSetup t        = mss[j] as SmuIvMonitorSetup;
                                               if (t!=null && t.SmuDscr.Equals(s.SmuDscr)) mss.Remove(t);
                                               }
                                            }
                                         }
                                     }
   private
   void                              UpdateSpguUnitAssignments(Hashtable updates) {
                                     // Rewrite
                                     SpguLoadSetupSequence lss             = function.Spgu.Load.Sequence;
                                     // SPGU load entries are redirected by the same map.
                                     for (int i=0; i<lss.Count; ++i) {
                                         SpguLoadSetup s                   = lss[i];
                                         if (s != null && updates.ContainsKey(s.SpguDscr)) s.SpguDscr = updates[s.SpguDscr] as SpguDescriptor;    // <ilasm style=datum id=6199 /> <ilasm style=datum id=6200 />
                                         }
                                     // Remove dups
                                     for (int i=0; i<lss.Count; ++i) {
                                         // Duplicate load entries for one SPGU are removed,
                                         // keeping the earliest.
                                         SpguLoadSetup s                   = lss[i];
                                         if (s!=null) {
                                            for (int j=i+1; j<lss.Count; ++j) {
                                               SpguLoadSetup t            = lss[j];
                                               if (t!=null && t.SpguDscr.Equals(s.SpguDscr)) lss.Remove(t);
                                               }
                                            }
                                         }
                                     // Rewrite
                                     SpguPulseSetupSequence pss            = function.Spgu.Pulse.Sequence;
                                     // SPGU pulse entries are redirected by the same map.
                                     for (int i=0; i<pss.Count; ++i) {
                                         SpguPulseSetup s                  = pss[i];
                                         if (s != null && updates.ContainsKey(s.SpguDscr)) s.SpguDscr = updates[s.SpguDscr] as SpguDescriptor;  // <ilasm style=datum id=6201 /> <ilasm style=datum id=6202 />
                                         }
                                     // Remove dups
                                     for (int i=0; i<pss.Count; ++i) {
                                         // Duplicate pulse entries for one SPGU are removed,
                                         // keeping the earliest.
                                         SpguPulseSetup s                  = pss[i];
                                         if (s!=null) {
                                            for (int j=i+1; j<pss.Count; ++j) {
                                               SpguPulseSetup t           = pss[j];
                                               if (t!=null && t.SpguDscr.Equals(s.SpguDscr)) pss.Remove(t);
                                               }
                                            }
                                         }
                                     // Rename the channels of the waveform pattern sequences.
                                     IAlwgPatternSequenceList ppl          = function.Spgu.Alwg.Waveform.PatternSequenceList;
                                     // For each waveform pattern sequence whose channel was
                                     // remapped, an entry already on the target descriptor is
                                     // dropped unless that target is itself being remapped away,
                                     // and then the entry is renamed. Example: with A to B and B
                                     // not a key, B's entry is removed and A's becomes B; for a
                                     // swap A to B and B to A, nothing is removed.
                                     for (int i=ppl.Count-1; 0<=i; --i) {
                                        IResourceDescriptor res            = ppl[i].Channel;
                                        if (updates.ContainsKey(res)) {
                                           SpguDescriptor dscr             = updates[res] as SpguDescriptor;  // <ilasm style=datum id=6203 />
                                           int k                           = ppl.IndexOf(dscr);
                                           if (0<=k && !updates.ContainsKey(dscr)) ppl.RemoveAt(k);
                                           ppl.Rename(res, dscr);
                                           }
                                        }
                                     }
   private
   void                              Deploy() {
                                     // The sequences are reshaped before bias deployment, because
                                     // bias and monitor entries are then found by unit in those
                                     // sequences.
                                     SecureSetupSequences();
                                     DeployBiasChannels();
                                     }
   private
   void                              SecureSetupSequences() {
                                     // Makes the port and bias sequences match the channel list
                                     // position by position. A missing unit is inserted at the
                                     // channel index, a misplaced one is moved there, and entries
                                     // beyond the channel count are cut off. Each SMU channel gets
                                     // a monitor entry if it lacks one, and monitor entries whose
                                     // unit no channel holds are removed.
                                     PortSetupSequence pss                 = function.Port.Sequence;
                                     BiasSetupSequence bss                 = function.Bias.Sequence;
                                     MonitorSetupSequence ivs              = ((MultiChannelMonitorSetup)(function.Monitor)).Sequence;

                                     for (int i=0; i<assignments.Count; ++i) {
                                         IvtSamplingChannelAssignment a    = (IvtSamplingChannelAssignment)assignments[i];
                                         ResourceDescriptor unit           = a.Unit;
                                         int indexAtPss                    = pss.IndexOf(unit);
                                         // Example: channels [B, A] with port sequence [A, B, C].
                                         // At i = 0, B moves to the front, giving [B, A, C]; at i
                                         // = 1, A is already in place; the trailing C is then cut,
                                         // leaving [B, A].
                                         if (0>indexAtPss) pss.Insert(i, unit); else if (indexAtPss!=i) pss.Move(indexAtPss, i);
                                         // The port script at position i now belongs to this
                                         // channel, so the channel's unit script is written into
                                         // it.
                                         if (unit is SmuDescriptor) (pss[i] as SmuPortScript).SmuDscrScript   = a.UnitScript;
                                         if (unit is SpguDescriptor) (pss[i] as SpguPortScript).SpguDscrScript = a.UnitScript;

                                         int indexAtBss                    = bss.IndexOf(unit);
                                         if (0>indexAtBss) bss.Insert(i, unit); else if (indexAtBss!=i) bss.Move(indexAtBss, i);

                                         if (a is IvtSamplingSmuChannelAssignment) {
                                            int indexAtMonit               = ivs.IndexOf(unit);
                                            // Monitor entries are appended rather than positioned,
                                            // so monitor order does not follow channel order.
                                            if (0>indexAtMonit) ivs.Add(unit);
                                            }
                                         }
                                     if (pss.Count>assignments.Count) pss.RemoveRange(assignments.Count, pss.Count-assignments.Count);
                                     if (bss.Count>assignments.Count) bss.RemoveRange(assignments.Count, bss.Count-assignments.Count);

                                     // The index advances only when nothing was removed, because
                                     // RemoveAt shifts the next entry into position i.
                                     for (int i=0; i<ivs.Count; ) {
                                         if (null==FindAssignmentFor(ivs[i].ResDscr)) {
                                            ivs.RemoveAt(i);
                                            continue;
                                            }
                                         i++;
                                         }
                                     }
   private
   void                              DeployBiasChannels() {
                                     // Configures each channel's bias entry according to its mode;
                                     // a channel with no bias entry is skipped. A mode outside the
                                     // known values for its unit type throws
                                     // InvalidOperationException.
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        SmuDescriptor smu             = i.Unit as SmuDescriptor;
                                        if (null!=smu) {
                                           SmuIvBiasSetup setup       = FindBiasFor(smu);
                                           if (setup == null) continue;

                                           // Writes the channel's unit into the bias entry before
                                           // the mode-specific configuration.
                                           setup.SmuDscr              = smu;
                                           if (i.Mode.Equals(IvtSamplingSmuChannelAssignment.OpMode.I))
                                              DeployIStepBiasChannel(setup);
                                           else if (i.Mode.Equals(IvtSamplingSmuChannelAssignment.OpMode.V))
                                              DeployVStepBiasChannel(setup);
                                           else if (i.Mode.Equals(IvtSamplingSmuChannelAssignment.OpMode.Common))
                                              DeployCommonModeChannel(setup);
                                           else throw new InvalidOperationException();
                                           }
                                        SpguDescriptor spgu           = i.Unit as SpguDescriptor;
                                        if (null!=spgu) {
                                           SpguVBiasSetup setup       = FindBiasFor(spgu);
                                           if (setup != null) {
                                              // Writes the SPGU channel's unit into the bias entry
                                              // before choosing pulse or arbitrary waveform bias.
                                              setup.SpguDscr          = spgu;
                                              if (i.Mode.Equals(IvtSamplingSpguChannelAssignment.OpMode.VPulse)) {
                                                 DeployVPulseModeChannel(setup);
                                                 }
                                              else if (i.Mode.Equals(IvtSamplingSpguChannelAssignment.OpMode.VAlwg)) {
                                                 DeployVAlwgModeChannel(setup);
                                                 }
                                              else throw new InvalidOperationException();
                                              }
                                           }
                                        }
                                     // Runs after every channel is configured, so SPGU alignment
                                     // and bias stepping see the final bias modes.
                                     function.Spgu.Align(function.Bias);
                                     function.Sampling.SyncBiasStepping();
                                     }
   private
   void                              DeployIStepBiasChannel(SmuIvBiasSetup setup) {
                                     setup.Dependent                  = false;
                                     setup.InCommonMode               = false;
                                     setup.Bias                       = setup.IBias;
                                     setup.IBias.Sampling             = true;
                                     setup.IBias.Pulsed               = false;
                                     SwitchToVMonitor(setup.IBias.SmuDscr);
                                     }
   private
   void                              DeployVStepBiasChannel(SmuIvBiasSetup setup) {
                                     setup.Dependent                  = false;
                                     setup.InCommonMode               = false;
                                     setup.Bias                       = setup.VBias;
                                     setup.VBias.Sampling             = true;
                                     setup.VBias.Pulsed               = false;
                                     SwitchToIMonitor(setup.VBias.SmuDscr);
                                     }
   private
   void                              DeployCommonModeChannel(SmuIvBiasSetup setup) {
                                     // Common mode sets a flag instead of replacing the active
                                     // Bias. It marks the V bias as sampled and monitors I, and
                                     // leaves Pulsed as it was.
                                     setup.Dependent                  = false;
                                     setup.InCommonMode               = true;
                                     setup.VBias.Sampling             = true;
                                     SwitchToIMonitor(setup.VBias.SmuDscr);
                                     }
   private
   void                              DeployVPulseModeChannel(SpguVBiasSetup setup) {
                                     // Makes the pulse bias the active, sampled bias of the SPGU
                                     // entry.
                                     setup.Dependent                  = false;
                                     setup.Bias                       = setup.PulseBias;
                                     setup.PulseBias.Sampling         = true;
                                     }
   private
   void                              DeployVAlwgModeChannel(SpguVBiasSetup setup) {
                                     // Makes the arbitrary waveform bias the active, sampled bias
                                     // of the SPGU entry.
                                     setup.Dependent                  = false;
                                     setup.Bias                       = setup.AlwgBias;
                                     setup.AlwgBias.Sampling          = true;
                                     }
   private
   void                              SwitchToIMonitor(SmuDescriptor smu) {
                                     SmuIvMonitorSetup c              = FindMonitorFor(smu);
                                     if (null!=c) {c.SmuDscr          = smu;
                                                   c.Monitor          = c.IMonitor;}
                                     }
   private
   void                              SwitchToVMonitor(SmuDescriptor smu) {
                                     SmuIvMonitorSetup c              = FindMonitorFor(smu);
                                     if (null!=c) {c.SmuDscr          = smu;
                                                   c.Monitor          = c.VMonitor;}
                                     }
   private
   SmuDescriptorSet                  GetConcreteSmus() {
                                     // Builds the SMU candidate pool from the map's SMU
                                     // descriptors, adds GNDU and null SMU descriptors, and keeps
                                     // the ones SmuOutputModeFilter accepts for OpMode.Set. When
                                     // the map returns no SMU set, nothing is added and the filter
                                     // receives null.
                                     SmuDescriptorSet smus            = Context.Configuration.Map.GetSmuDescriptors();
                                     if (smus != null) {
                                        SmuDescriptorSet gndus        = Context.Configuration.Map.GetGnduDescriptors();
                                        for (int i=0; i<gndus.Count; i++) smus.Add(gndus[i]);
                                        SmuDescriptorSet nulls        = Context.Configuration.Map.GetNullSmuDescriptors();
                                        for (int i=0; i<nulls.Count; i++) smus.Add(nulls[i]);
                                        }
                                     return SmuOutputModeFilter.Filter(smus, IvtSamplingSmuChannelAssignment.OpMode.Set);
                                     }
   private
   SmuDescriptorSet                  GetIdleSmus(SmuDescriptor unit) {
                                     // Removes every assigned unit except the given one from the
                                     // pool, so a channel can list the free units plus its own
                                     // current unit. Passing null removes every assigned unit.
                                     SmuDescriptorSet smus            = GetConcreteSmus();
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        if (!i.Unit.Equals(unit)) smus.Remove(i.Unit);
                                        }
                                     return smus;
                                     }
   private
   SmuDescriptorSet                  GetConcreteSmus(SmuDescriptor unit) {
                                     // Since ReSPGUs for gate driver in-line wiring are embedded in every SMU, 
                                     // CN/GNDSMUs are involved in pool of candidates. Bleh, this trick is not comfortable.
                                     SmuDescriptorSet smus            = GetConcreteSmus();
                                     // The given unit joins the pool when it is absent and its
                                     // qualifier is not an IVirtualSmuQualifier, so a channel
                                     // bound to a unit outside the pool still sees it as a
                                     // candidate.
                                     if (unit!=null && 0>smus.IndexOf(unit) && !(unit.Qualifier is IVirtualSmuQualifier)) smus.Add(unit);
                                     return smus;
                                     }
   private
   SpguDescriptorSet                 GetIdleSpgus(SpguDescriptor unit) {
                                     // The SPGU pool is the map's SPGU descriptors, unfiltered,
                                     // minus every unit assigned to another channel; passing null
                                     // excludes all assigned units.
                                     SpguDescriptorSet spgus          = Context.Configuration.Map.GetSpguDescriptors();
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                        if (!i.Unit.Equals(unit)) spgus.Remove(i.Unit);
                                        }
                                     return spgus;
                                     }
   private
   SpguDescriptorSet                 GetConcreteSpgus(SpguDescriptor unit) {
                                     SpguDescriptorSet spgus          = Context.Configuration.Map.GetSpguDescriptors();
                                     // A non-virtual SPGU unit that is missing from the pool is
                                     // added, as in the SMU overload.
                                     if (unit!=null && 0>spgus.IndexOf(unit) && !(unit.Qualifier is IVirtualSpguQualifier)) spgus.Add(unit);
                                     return spgus;
                                     }
   private
   int                               CirculateIndex(int index) {
                                     // The C# remainder keeps the sign of the dividend, so a
                                     // negative result is shifted up by Count. Example: with Count
                                     // 5, index -7 gives -2, returned as 3, and index 12 gives 2.
                                     // Count must be nonzero.
                                     index                           %= assignments.Count;
                                     if (0<=index) return index;
                                     return assignments.Count + index;
                                     }
    // Friend subscript query
   private
   SmuIvBiasScript                   FindBiasFor(SmuDescriptor smu) {
                                     // Returns the bias entry for the SMU, or null when the
                                     // sequence has none for that unit or the entry is of another
                                     // type.
                                     BiasSetupSequence bss           = function.Bias.Sequence;
                                     int i                           = bss.IndexOf(smu);
                                     return 0<=i ? bss[i] as SmuIvBiasScript : null;
                                     }
   private
   SpguVBiasScript                   FindBiasFor(SpguDescriptor spgu) {
                                     // Returns the bias entry for the SPGU, or null when none
                                     // exists or the entry is of another type.
                                     BiasSetupSequence bss           = function.Bias.Sequence;
                                     int i                           = bss.IndexOf(spgu);
                                     return 0<=i ? bss[i] as SpguVBiasScript : null;
                                     }
   private
   SmuIvMonitorSetup                 FindMonitorFor(SmuDescriptor smu) {
                                     // Returns the monitor entry for the SMU, or null when none
                                     // exists or the entry is not an SMU I/V monitor setup.
                                     MonitorSetupSequence mss        = ((MultiChannelMonitorSetup)function.Monitor).Sequence;
                                     int i                           = mss.IndexOf(smu);
                                     return 0<=i ? mss[i] as SmuIvMonitorSetup : null;
                                     }
   private
   IvtSamplingChannelAssignment      FindAssignmentFor(IResourceDescriptor unit) {
                                     // Returns the first assignment whose unit equals the given
                                     // descriptor, or null. It maps bias and monitor entries back
                                     // to channels.
                                     foreach (IvtSamplingChannelAssignment i in assignments) {
                                         if (i.Unit.Equals(unit)) return i;
                                         }
                                     return null;
                                     }
   private
   static
   SmuDescriptor                     CreateSmuDescriptor(int index) {
                                     // Channel index 0 maps to virtual number 1, so virtual
                                     // numbering is one-based.
                                     return SmuDescriptor.CreateVirtual(1+index);
                                     }
   private
   static
   SpguDescriptor                    CreateSpguDescriptor(int index) {
                                     // SPGU virtual descriptors use the same one-based numbering
                                     // by channel position.
                                     return SpguDescriptor.CreateVirtual(1+index);
                                     }
}}
