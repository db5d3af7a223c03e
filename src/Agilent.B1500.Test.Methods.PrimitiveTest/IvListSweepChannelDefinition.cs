/*
 * Keeps an ordered list of SMU and SPGU channel assignments for a list-sweep script function, and
 * pushes those assignments into the function's port, bias, sweep, pulse, monitor, SPGU and ADC
 * setups. Construction and Define rebuild the list from the function's port sequence. They then
 * derive each assignment's output function and mode from the bias, secondary sweep and primary
 * sweep setups. AssignChannels, reached through SetUp or Evaluate, runs a fixed pipeline: require
 * an SMU, check mode and output-function rules, resolve units and remap changed descriptors across
 * every setup, reorder and fill setup sequences, configure each channel, then switch monitors and
 * ADCs by whether any SMU pulses. Pack and Unpack store the channels by index, with a
 * "Channel.UnitType" tag per channel.
 */
using System;

using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {


/// <summary>
/// Serves both the generic I/V sweep definition interface and the list-sweep one. The position of
/// an assignment in the list is the channel order that Deploy imposes on the port and bias
/// sequences.
/// </summary>
public class IvListSweepChannelDefinition
	: Setup, IIvListSweepChannelDefinition, IIvSweepChannelDefinition,
	IScript, IPackable {
		/// <summary>
		/// The script function whose Port, Bias, Sweep, Pulse, Monitor, Spgu and Adc setups are
		/// read and rewritten. The shown code replaces it only in Define.
		/// </summary>
		private IvListSweepScriptFunction function;
		/// <summary>
		/// Untyped list holding IvListSweepSmuChannelAssignment and
		/// IvListSweepSpguChannelAssignment items. Most members branch on the runtime type of each
		/// entry.
		/// </summary>
		private ArrayList assignments;
		/// <summary>
		/// Bound to the function's Sweep and Monitor through Associate. It is re-associated
		/// whenever the function or this object itself is replaced, so it always follows the
		/// current function.
		/// </summary>
		IvListSweepOptionalDataSymbolDefinition optDataSymDef;

		/// <summary>
		/// A null function throws through Throw.ForNull before any field is set. The assignment
		/// list must exist before ResetAssignments fills it.
		/// </summary>
		public IvListSweepChannelDefinition(ISetupContext context,
			IvListSweepScriptFunction function
		) : base(context) {
			Throw.ForNull(function);
			this.function = function;
			this.assignments = new ArrayList();
			this.optDataSymDef = new IvListSweepOptionalDataSymbolDefinition(
				this.function.Sweep, this.function.Monitor);
			this.ResetAssignments();
		}
		/// <summary>
		/// Copy constructor used by Clone. The function reference is shared with the source, while
		/// each assignment and the optional data symbol definition are cloned.
		/// </summary>
		protected IvListSweepChannelDefinition(IvListSweepChannelDefinition x
		) : base(x) {
			this.function = x.function;
			this.assignments = new ArrayList();
			for(int i = 0; i < x.assignments.Count; i++) {
				IvListSweepChannelAssignment to = ((IvListSweepChannelAssignment)x.assignments[i]).Clone()
					as IvListSweepChannelAssignment;
				// Rebinds the cloned assignment's unit query to this instance's GetConcreteSmus,
				// so candidate lookups run against the copy's own assignment list.
				if(to is IvListSweepSmuChannelAssignment) {
					((IvListSweepSmuChannelAssignment)to).SetSmuQuery(
						new IvListSweepSmuChannelAssignment.SmuQuery(
						this.GetConcreteSmus));
				}
				// The same rebinding is done for SPGU assignments, using GetConcreteSpgus.
				if(to is IvListSweepSpguChannelAssignment) {
					((IvListSweepSpguChannelAssignment)to).SetSpguQuery(
						new IvListSweepSpguChannelAssignment.SpguQuery(
						this.GetConcreteSpgus));
				}
				this.assignments.Add(to); }
			// The cloned symbol definition is re-associated with the shared function's Sweep and
			// Monitor.
			this.optDataSymDef = (IvListSweepOptionalDataSymbolDefinition)
				x.optDataSymDef.Clone();
			this.optDataSymDef.Associate(this.function.Sweep,
				this.function.Monitor);
		}

		/// <summary>
		/// Counts the mode-filtered SMU set, which includes GNDU and null SMU descriptors. AddSmu
		/// enforces the same bound.
		/// </summary>
		public int SmuMaxCount {
			get { return this.GetConcreteSmus().Count; }
		}
		/// <summary>
		/// Counts only SMU-typed entries; SPGU entries are ignored.
		/// </summary>
		public int SmuCount {
			get {
				int smuCount = 0;
				for(int i = 0; i < this.assignments.Count; i++) {
					if(this.assignments[i] is IvListSweepSmuChannelAssignment) {
						smuCount++; }}
				return smuCount;
			}
		}
		/// <summary>
		/// Unlike SmuMaxCount, this reads the configuration map's SPGU descriptors directly, with
		/// no filtering.
		/// </summary>
		public int SpguMaxCount {
			get {
				return base.Context.Configuration.Map.SpguDescriptors
					.Count;
			}
		}
		public int SpguCount {
			get {
				int spguCount = 0;
				for(int i = 0; i < this.assignments.Count; i++) {
					if(this.assignments[i] is
						IvListSweepSpguChannelAssignment) { spguCount++; }}
				return spguCount;
			}
		}
		public int Count {
			get { return this.assignments.Count; }
		}
		/// <summary>
		/// The setter rejects null, stores the value, then associates it with the current
		/// function's Sweep and Monitor in one expression.
		/// </summary>
		public IvListSweepOptionalDataSymbolDefinition OptDataSymDef {
			get { return this.optDataSymDef; }
			set { Throw.ForNull(value);
				(this.optDataSymDef = value).Associate(
					this.function.Sweep, this.function.Monitor);
			}
		}
		// Not an I/V sweep's OptionalDataSymbolDefinition: see OptDataSymDef
		OptionalDataSymbolDefinition
		IIvSweepChannelDefinition.OptDataSymDef {
			// Both accessors throw NotSupportedException. Callers using the
			// IIvSweepChannelDefinition view cannot read or replace the symbol definition through
			// it.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Both explicit indexers forward to the typed indexer. An index outside 0 to Count-1
		/// throws from the ArrayList.
		/// </summary>
		IIvSweepChannelAssignment
		IIvSweepChannelDefinition.this[int index] {
			get { return this[index]; }
		}
		IIvListSweepChannelAssignment
		IIvListSweepChannelDefinition.this[int index] {
			get { return this[index]; }
		}
		/// <summary>
		/// The cast succeeds for every entry that any add path in this class puts in the list,
		/// because each of them is an IvListSweepChannelAssignment subtype.
		/// </summary>
		public IvListSweepChannelAssignment this[int index] {
			get { return (IvListSweepChannelAssignment)
				this.assignments[index]; }
		}
 
 		/// <summary>
 		/// Produces a deep-enough copy through the protected copy constructor.
 		/// </summary>
 		public override object Clone() {
 			return new IvListSweepChannelDefinition(this);
		}

		/// <summary>
		/// Only a different function instance triggers re-association and a rebuild of the
		/// assignments. Passing the current function keeps any edits already made to the list.
		/// Returns this so calls can be chained.
		/// </summary>
		public IvListSweepChannelDefinition Define(
			IvListSweepScriptFunction function
		) { Throw.ForNull(function);
			if(function != this.function) {
				this.function = function;
				this.optDataSymDef.Associate(
					this.function.Sweep, this.function.Monitor);
				this.ResetAssignments(); }
			return this;
		}

		/// <summary>
		/// Pushes each assignment's state into its own port script, in list order.
		/// </summary>
		public void SyncPortScripts() {
			for(int i = 0; i < this.Count; i++) {
				this[i].SyncPortScript(); }}
		/// <summary>
		/// Evaluate uses the script-context pipeline, while SetUp uses the plain one. Both do the
		/// full validation and deployment.
		/// </summary>
		public void Evaluate(IScriptContext context) {
			this.AssignChannels(context); }
		public override void SetUp() {
			this.AssignChannels(); }

		/// <summary>
		/// Each explicit AddSmu and AddSpgu forwards to the public method, so all views share one
		/// implementation.
		/// </summary>
		IIvSweepChannelAssignment
		IIvSweepChannelDefinition.AddSmu() {
			return this.AddSmu(); }
		IIvListSweepChannelAssignment
		IIvListSweepChannelDefinition.AddSmu() {
			return this.AddSmu(); }
		IIvSweepChannelAssignment
		IIvSweepChannelDefinition.AddSpgu() {
			return this.AddSpgu(); }
		IIvListSweepChannelAssignment
		IIvListSweepChannelDefinition.AddSpgu() {
			return this.AddSpgu(); }
		/// <summary>
		/// Picks the first idle SMU. It throws InvalidOperationException when no SMU is idle or
		/// when SmuCount already equals the concrete SMU count. For example, with 4 concrete SMUs
		/// and 4 SMU assignments, the call throws. A new port script is added to the function's
		/// port sequence, and the new assignment is appended at the end of the list.
		/// </summary>
		public IvListSweepChannelAssignment AddSmu() {
			SmuDescriptorSet set = this.GetIdleSmus(null);
			if(set.Count == 0 ||
				this.SmuCount >=
				this.GetConcreteSmus().Count) {
				throw new InvalidOperationException(); }
			SmuPortScript script = this.function.Port.Sequence.Add(
				this.AdjustIvName(set[0])) as SmuPortScript;
			IvListSweepSmuChannelAssignment rv
				= new IvListSweepSmuChannelAssignment(script);
			rv.SetSmuQuery(new IvListSweepSmuChannelAssignment.SmuQuery(
				this.GetConcreteSmus));
			this.assignments.Add(rv);
			return rv;
		}
		/// <summary>
		/// Same flow as AddSmu, but for SPGUs. The bound is the map's SPGU descriptor count, and
		/// only the V name is de-duplicated.
		/// </summary>
		public IvListSweepChannelAssignment AddSpgu() {
			SpguDescriptorSet set = this.GetIdleSpgus(null);
			if(set.Count == 0 ||
				this.SpguCount >= base.Context.Configuration.Map
				.SpguDescriptors.Count) {
				throw new InvalidOperationException(); }
			SpguPortScript script = this.function.Port.Sequence.Add(
				this.AdjustIvName(set[0])) as SpguPortScript;
			IvListSweepSpguChannelAssignment rv
				= new IvListSweepSpguChannelAssignment(script);
			rv.SetSpguQuery(new IvListSweepSpguChannelAssignment.SpguQuery(
				this.GetConcreteSpgus));
			this.assignments.Add(rv);
			return rv;
		}

		/// <summary>
		/// An assignment that is not a list-sweep assignment arrives as null after the cast, and is
		/// then treated like any assignment that is not in the list.
		/// </summary>
		void IIvSweepChannelDefinition.Remove(
			IIvSweepChannelAssignment assignment
		) {	this.Remove(assignment as IIvListSweepChannelAssignment); }
		void IIvListSweepChannelDefinition.Remove(
			IIvListSweepChannelAssignment assignment
		) { this.Remove(assignment); }
		/// <summary>
		/// An assignment not found in the list is ignored silently. Otherwise it is removed from
		/// the list, and its port script is removed from the function's port sequence.
		/// </summary>
		public void Remove(IIvListSweepChannelAssignment assignment) {
			int i = this.assignments.IndexOf(assignment);
			if(i < 0) {
				return; }
			IvListSweepChannelAssignment removed =
				(IvListSweepChannelAssignment)this.assignments[i];
			this.assignments.RemoveAt(i);
			this.function.Port.Sequence.Remove(removed.Port);
		}
		int IIvSweepChannelDefinition.Move(
		IIvSweepChannelAssignment assignment, int step
		) { return this.Move(assignment as IIvListSweepChannelAssignment,
			step); }
		int IIvListSweepChannelDefinition.Move(
		IIvListSweepChannelAssignment assignment, int step
		) { return this.Move(assignment, step); }
		/// <summary>
		/// Throws ArgumentException when the assignment is not in the list. The target index is
		/// computed before removal and wraps around. With 4 assignments, moving index 3 by +2 gives
		/// 5 % 4 = 1, and moving index 0 by -1 gives 3. Returns the new index. Setup sequences are
		/// reordered only on the next Deploy.
		/// </summary>
		public int Move(IIvListSweepChannelAssignment assignment, int step
		) { int index = this.assignments.IndexOf(assignment);
			if(index < 0) { throw new ArgumentException(); }
			int to = this.CirculateIndex(index + step);
			this.assignments.RemoveAt(index);
			this.assignments.Insert(to, assignment);
			return to; }

		/// <summary>
		/// Validation runs first, so an invalid channel set throws before AssignUnits changes any
		/// setup. Units are resolved and remapped before Deploy because Deploy finds setups by
		/// unit. AdjustForPulse runs last because it depends on the final modes.
		/// </summary>
		public void AssignChannels() {
			this.ThrowForNoSmuAssignment();
			this.VerifyModeConsistency();
			this.VerifyOutputFunctionConsistency();
			this.AssignUnits();
			this.Deploy();
			this.AdjustForPulse();
		}
		/// <summary>
		/// Identical to the plain pipeline except for the unit resolution. Here units are checked
		/// and evaluated against the script context.
		/// </summary>
		public void AssignChannels(IScriptContext context) {
			this.ThrowForNoSmuAssignment();
			this.VerifyModeConsistency();
			this.VerifyOutputFunctionConsistency();
			this.AssignUnits(context);
			this.Deploy();
			this.AdjustForPulse();
		}

		/// <summary>
		/// For each index i, writes a "Channel.UnitType" of "SMU" or "SPGU" and then the
		/// assignment's own parameters at the same i. The shared index is what ties the tag to its
		/// assignment. The symbol definition is written last.
		/// </summary>
		public void Pack(IParameterPack package) {
			Throw.ForNull(package);
			for(int i = 0; i < this.assignments.Count; i++) {
				if(this.assignments[i] is
					IvListSweepSmuChannelAssignment) {
					package.AddParameter("Channel.UnitType", i, "SMU");
				} else if(this.assignments[i] is
					IvListSweepSpguChannelAssignment){
					package.AddParameter("Channel.UnitType", i, "SPGU"); 
				}
				((IvListSweepChannelAssignment)
					this.assignments[i]).Pack(
					package, i);
			}
			this.optDataSymDef.Pack(package);
		}
		/// <summary>
		/// Discards the current port scripts and assignments, then rebuilds one channel per
		/// "Channel.Unit" entry. Parameters are read at positions 0 to n-1. Each channel gets a
		/// virtual descriptor numbered index+1, so channel 0 gets virtual 1.
		/// </summary>
		public void Unpack(IParameterPack package) {
			Throw.ForNull(package);
            int[] indices = package.Parameters.IndicesOf("Channel.Unit");
			PortScriptSequence sequence = this.function.Port.Sequence;
			sequence.Clear();
			this.assignments.Clear();
            for(int i = 0; i < indices.Length; i++) {
                // Starts empty, so a missing tag falls through to the SMU branch below.
                string unitType = string.Empty;
				Parameter param = package.Parameters["Channel.UnitType", i];
                if(param != null) {
                    param.GetValue(ref unitType);
                }
                // The tag read at index i selects which port script type and which assignment type
                // are built for that channel.
                if(unitType == "SMU") {
                    SmuPortScript port =
                        (SmuPortScript)sequence.Add(
                        CreateSmuDescriptor(i));
                    IvListSweepSmuChannelAssignment assignment =
                        new IvListSweepSmuChannelAssignment(port).Unpack(
                        package, i) as IvListSweepSmuChannelAssignment;
                    assignment.SetSmuQuery(
                        new IvListSweepSmuChannelAssignment.SmuQuery(
                        this.GetConcreteSmus));
                    this.assignments.Add(assignment);
                } else if(unitType == "SPGU") {
                    SpguPortScript port =
                        (SpguPortScript)sequence.Add(
                        CreateSpguDescriptor(i));
                    IvListSweepSpguChannelAssignment assignment =
                        new IvListSweepSpguChannelAssignment(port).Unpack(
                        package, i) as IvListSweepSpguChannelAssignment;
                    assignment.SetSpguQuery(
                        new IvListSweepSpguChannelAssignment.SpguQuery(
                        this.GetConcreteSpgus));
                    this.assignments.Add(assignment);
                } else {
                    SmuPortScript port =
                        (SmuPortScript)sequence.Add(
                        CreateSmuDescriptor(i));
                    IvListSweepSmuChannelAssignment assignment =
                        new IvListSweepSmuChannelAssignment(port).Unpack(
                        package, i) as IvListSweepSmuChannelAssignment;
                    assignment.SetSmuQuery(
                        new IvListSweepSmuChannelAssignment.SmuQuery(
                        this.GetConcreteSmus));
                    this.assignments.Add(assignment);
                }
            }
			// The symbol definition is restored after all channels are rebuilt.
			this.optDataSymDef.Unpack(package);
		}

		SmuDescriptor AdjustIvName(SmuDescriptor unit) {
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepChannelAssignment assignment
					= this.assignments[i] as
					IvListSweepChannelAssignment;
				if(assignment == null ||
					assignment.Unit.Equals(unit)) { continue; }
				if(unit.IName == assignment.IName) {
					unit.IName = null; }
				if(unit.VName == assignment.VName) {
					unit.VName = null; }
			}
			return unit;
		}
		/// <summary>
		/// Same as the SMU overload, but only the V name is compared and cleared.
		/// </summary>
		SpguDescriptor AdjustIvName(SpguDescriptor unit) {
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepChannelAssignment assignment
					= this.assignments[i] as
					IvListSweepChannelAssignment;
				if(assignment == null ||
					assignment.Unit.Equals(unit)) { continue; }
				if(unit.VName == assignment.VName) {
					unit.VName = null; }
			}
			return unit;
		}
		
		/// <summary>
		/// Called by the script-context AssignUnits when the uniqueness or consistency checks fail.
		/// It runs before the exception is rethrown.
		/// </summary>
		void RecallUnits() {
			foreach(IvListSweepChannelAssignment assignment
			in this.assignments) { assignment.RecallUnit(); }
		}

		/// <summary>
		/// BuildAssignments creates one default assignment per port script. The bias, secondary and
		/// primary steps then overwrite Function and Mode in that order. A unit that appears in
		/// both a bias and the primary sweep therefore ends up as PrimarySweep.
		/// </summary>
		void ResetAssignments() {
			this.BuildAssignments();
			this.AssignBiasChannels();
			this.AssignSecondarySweepChannel();
			this.AssignPrimarySweepChannel();
		}
		/// <summary>
		/// Follows the order of the port sequence. A port script that is neither an SMU nor an SPGU
		/// script produces no assignment.
		/// </summary>
		void BuildAssignments() {
			this.assignments.Clear();
			PortSetupSequence sequence = this.function.Port.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuPortScript scriptSmu = sequence[i] as SmuPortScript;
				if(scriptSmu != null) {
					IvListSweepSmuChannelAssignment assignment
						= new IvListSweepSmuChannelAssignment(scriptSmu);
					assignment.SetSmuQuery(
						new IvListSweepSmuChannelAssignment.SmuQuery(
						this.GetConcreteSmus));
					this.assignments.Add(assignment); }
				SpguPortScript scriptSpgu = sequence[i] as SpguPortScript;
				if(scriptSpgu != null) {
					IvListSweepSpguChannelAssignment assignment
						= new IvListSweepSpguChannelAssignment(scriptSpgu);
					assignment.SetSpguQuery(
						new IvListSweepSpguChannelAssignment.SpguQuery(
						this.GetConcreteSpgus));
					this.assignments.Add(assignment); }

			}
		}
		void AssignBiasChannels() {
			BiasSetupSequence sequence = this.function.Bias.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvBiasSetup setupSmu = sequence[i] as
					SmuIvBiasSetup;
				if(setupSmu != null) {
					IvListSweepSmuChannelAssignment assignment
						= this.FindSmuAssignmentFor(setupSmu.Bias.SmuDscr);
					if(assignment == null) { continue; }
					assignment.Function = 
						IvListSweepSmuChannelAssignment
						.OutputFunction.Constant;
					if(setupSmu.InCommonMode) {
						assignment.Mode = IvListSweepSmuChannelAssignment.
							OpMode.Common;
					} else if(setupSmu.Bias == setupSmu.IBias) {
						assignment.Mode =
							setupSmu.IBias.MultiChannelPulsed ?
							IvListSweepSmuChannelAssignment.
							OpMode.IPulse :
							IvListSweepSmuChannelAssignment.
							OpMode.I;
					} else if(setupSmu.Bias == setupSmu.VBias) {
						assignment.Mode =
							setupSmu.VBias.MultiChannelPulsed ?
							IvListSweepSmuChannelAssignment.
							OpMode.VPulse :
							IvListSweepSmuChannelAssignment.
							OpMode.V;
					} else { throw new InvalidOperationException(); }
				}
				// SPGU bias entries set only the mode: PulseBias maps to VPulse and AlwgBias maps
				// to VAlwg. Any other active bias throws, and the output function is left
				// untouched.
				SpguVBiasSetup setupSpgu = sequence[i] as
					SpguVBiasSetup;
				if(setupSpgu != null) {
					IvListSweepSpguChannelAssignment assignment
						= this.FindSpguAssignmentFor(setupSpgu.Bias
						.SpguDscr);
					if(assignment != null) {
						if(setupSpgu.Bias == setupSpgu.PulseBias) {
							assignment.Mode = IvListSweepSpguChannelAssignment
							.OpMode.VPulse; }
						else if(setupSpgu.Bias == setupSpgu.AlwgBias) {
							assignment.Mode = IvListSweepSpguChannelAssignment
							.OpMode.VAlwg; } 
						else { throw new InvalidOperationException(); }
					}
				}
			}
		}
		void AssignSecondarySweepChannel() {
			SecondaryIvListSweepSetup secondary =
				this.function.Sweep.Secondary;
			if(!secondary.Sweep.Enabled) { return; }
			IvListSweepSmuChannelAssignment assignment =
				this.FindSmuAssignmentFor(secondary.Sweep.SmuDscr);
			if(assignment == null) { return; }
			assignment.Function =
				IvListSweepSmuChannelAssignment.OutputFunction
				.SecondarySweep;
			if(secondary.Sweep == secondary.ISweep) {
				assignment.Mode =
					((SmuSecondaryListSweepSetup)secondary.ISweep)
					.Pulsed ?
					IvListSweepSmuChannelAssignment.OpMode.IPulse :
					IvListSweepSmuChannelAssignment.OpMode.I;
				return; }
			if(secondary.Sweep == secondary.VSweep) {
				assignment.Mode =
					((SmuSecondaryListSweepSetup)secondary.VSweep)
					.Pulsed ?
					IvListSweepSmuChannelAssignment.OpMode.VPulse :
					IvListSweepSmuChannelAssignment.OpMode.V;
				return; }
			throw new InvalidOperationException();
		}
		void AssignPrimarySweepChannel() {
			SmuIvListSweepSetupSequence sequence =
				this.function.Sweep.Primary.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvListSweepSetup setup = sequence[i];
				if(setup == null) { return; }
				IvListSweepSmuChannelAssignment assignment =
					this.FindSmuAssignmentFor(setup.Sweep.SmuDscr);
				if(assignment == null) { return; }
				assignment.Function =
					IvListSweepSmuChannelAssignment.OutputFunction
					.PrimarySweep;
				if(setup.Sweep == setup.ISweep) {
					assignment.Mode =
						setup.Sweep.PulseSourced ?
						IvListSweepSmuChannelAssignment.OpMode.IPulse :
						IvListSweepSmuChannelAssignment.OpMode.I;
				} else if(setup.Sweep == setup.VSweep) {
					assignment.Mode =
						setup.Sweep.PulseSourced ?
						IvListSweepSmuChannelAssignment.OpMode.VPulse :
						IvListSweepSmuChannelAssignment.OpMode.V;
				} else { throw new InvalidOperationException(); }
			}
		}

		/// <summary>
		/// Throws NoSmuAssignedException unless at least one SMU assignment exists. A list holding
		/// only SPGUs is rejected.
		/// </summary>
		void ThrowForNoSmuAssignment() {
			for(int i = 0; i < this.assignments.Count; i++) {
				if(this.assignments[i] is
					IvListSweepSmuChannelAssignment) { return; }}
			throw new NoSmuAssignedException();
		}
		void VerifyModeConsistency() {
			this.VerifySpguChannelsModeConsistency();
		}
		/// <summary>
		/// The first SPGU's mode becomes the reference, and any later SPGU with a different mode
		/// throws. For example, VPulse, VPulse, VAlwg throws at the third. Zero or one SPGU always
		/// passes.
		/// </summary>
		void VerifySpguChannelsModeConsistency() {
			IDescriptor spguMode = null;
			foreach(IvListSweepChannelAssignment assignment
			in this.assignments) {
				IvListSweepSpguChannelAssignment spgu = assignment
					as IvListSweepSpguChannelAssignment;
				if(spgu == null) { continue; }
				if(spguMode == null) { spguMode = spgu.Mode; continue; }
				if(!spgu.Mode.Equals(spguMode)) {
					throw new SpguModeInconsistencyException();
				}
			}
		}

		/// <summary>
		/// A primary sweep is mandatory, and at most one SMU may be the secondary sweep.
		/// </summary>
		void VerifyOutputFunctionConsistency() {
			this.VerifyPrimarySweepAssigned();
			this.VerifyOutputFunctionUniqueness(IvListSweepSmuChannelAssignment.
				OutputFunction.SecondarySweep);
		}
		/// <summary>
		/// Throws MandatoryOutputFunctionException unless some SMU assignment has the PrimarySweep
		/// function.
		/// </summary>
		void VerifyPrimarySweepAssigned() {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				if(assignment is IvListSweepSmuChannelAssignment &&
					assignment.Function.Equals(IvListSweepSmuChannelAssignment.
					OutputFunction.PrimarySweep)) { return; } }
			throw new MandatoryOutputFunctionException(
				IvListSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
		}
		/// <summary>
		/// index remembers the first SMU assignment that has the function. A second match throws
		/// SoleOutputFunctionException naming both units. For example, matches at positions 1 and 3
		/// report the units at 1 and 3.
		/// </summary>
		void VerifyOutputFunctionUniqueness(IDescriptor function) {
			int index = -1;
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepSmuChannelAssignment assignment =
					this.assignments[i] as
					IvListSweepSmuChannelAssignment;
				if(assignment == null ||
					!assignment.Function.Equals(function)) { continue; }
				if(index < 0) { index = i; continue; }
				throw new SoleOutputFunctionException(function,
					((IvListSweepSmuChannelAssignment)
					this.assignments[index]).Unit,
					((IvListSweepSmuChannelAssignment)
					this.assignments[i]).Unit);
			}
		}
		void VerifyPrimarySweepMode() {
			ArrayList sweeps = new ArrayList();
			IDescriptor mode = null;
			foreach(IvListSweepChannelAssignment it
				in this.assignments) {
				IvListSweepSmuChannelAssignment smu =
					it as IvListSweepSmuChannelAssignment;
				if(smu == null) { continue; }
				if(IvListSweepSmuChannelAssignment.OpMode.PulseSet.
					Contains(smu.Mode)) { mode = smu.Mode; }
				if(smu.Function.Equals(IvListSweepSmuChannelAssignment.
					OutputFunction.PrimarySweep)) { sweeps.Add(smu); }
			}
			if(mode != null) {
				if(sweeps.Count > 2) {
					throw new TooManyOutputFunctionException(mode,
						IvListSweepSmuChannelAssignment.
						OutputFunction.PrimarySweep, 2);
				} else if(sweeps.Count == 2) {
					IvListSweepSmuChannelAssignment
						it = sweeps[0] as
						IvListSweepSmuChannelAssignment,
						jt = sweeps[1] as
						IvListSweepSmuChannelAssignment;
					if(IvListSweepSmuChannelAssignment.OpMode.ISet.
						IndexOf(it.Mode) >= 0 &&
						IvListSweepSmuChannelAssignment.OpMode.ISet.
						IndexOf(jt.Mode) < 0) {
						throw new SyncSweepModeException(); }
					if(IvListSweepSmuChannelAssignment.OpMode.VSet.
						IndexOf(it.Mode) >= 0 &&
						IvListSweepSmuChannelAssignment.OpMode.VSet.
						IndexOf(jt.Mode) < 0) {
						throw new SyncSweepModeException(); }
				}
			}
		}
		/// <summary>
		/// Allows at most one SMU in a pulse mode. The second one found throws
		/// SoleSmuPulseModeException, naming the first and second pulsed SMUs.
		/// </summary>
		void VerifySmuPulseModeUniqueness() {
			int index = -1;
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepSmuChannelAssignment assignment =
					this.assignments[i] as
					IvListSweepSmuChannelAssignment;
				if(assignment == null ||
					IvListSweepSmuChannelAssignment.OpMode.PulseSet.IndexOf(
					assignment.Mode) < 0) { continue; }
				if(index < 0) { index = i; continue; }
				throw new SoleSmuPulseModeException(
					((IvListSweepSmuChannelAssignment)
					this.assignments[index]).SmuUnit,
					((IvListSweepSmuChannelAssignment)
					this.assignments[i]).SmuUnit);
			}
		}

		/// <summary>
		/// Each assignment is verified and has its unit symbolized before the cross-channel checks
		/// run. Syncing a port script can change its resource descriptor. Each old-to-new change is
		/// recorded and applied to all setups. For example, if SMU1 becomes SMU3, every sweep,
		/// bias, pulse, monitor and SPGU setup on SMU1 moves to SMU3.
		/// </summary>
		void AssignUnits() {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) { assignment.Verify();
				assignment.SymbolizeUnit(); }
			this.AssertChannelUniqueness();
			this.AssertChannelConsistency();

			Hashtable updates = new Hashtable();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				// The descriptor is captured before the sync, so a change can be detected by
				// comparing it with the synced value.
				ResourceDescriptor original = assignment.Port.ResDscr;
				assignment.SyncPortScript();
				if(!assignment.Port.ResDscr.Equals(original)) {
					updates[original] = assignment.Port.ResDscr; }
			}
			this.UpdateUnitAssignments(updates);
		}
		/// <summary>
		/// Every tested unit must appear in the context's resource descriptors. This check covers
		/// all assignments before any unit is evaluated, so a bad unit throws while every unit is
		/// still unchanged.
		/// </summary>
		void AssignUnits(IScriptContext context) {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) { assignment.Verify();
				ResourceDescriptor unit = assignment.TestUnit(context);
				if(base.ResDscrsInCtxt.IndexOf(unit) < 0) {
					throw new InvalidResourceDescriptorException(unit); } }
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				assignment.EvaluateUnit(context); }
			// Only an NlsException from these checks triggers RecallUnits before the rethrow.
			// Other exception types propagate without it.
			try {
				this.AssertChannelUniqueness();
				this.AssertChannelConsistency();
			} catch(Agilent.B1500.Nls.NlsException) {
				this.RecallUnits(); throw;
			}
			Hashtable updates = new Hashtable();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				ResourceDescriptor original = assignment.Port.ResDscr;
				assignment.SyncPortScript();
				if(!assignment.Port.ResDscr.Equals(original)) {
					updates[original] = assignment.Port.ResDscr; }
			}
			this.UpdateUnitAssignments(updates);
		}

		/// <summary>
		/// Compares each pair of assignments once, with j greater than i, so n assignments take
		/// n(n-1)/2 comparisons. A repeated unit throws DuplicateChannelUnitException with the
		/// earlier unit's name. Datum names are checked pairwise and against the names returned by
		/// the symbol definition.
		/// </summary>
		void AssertChannelUniqueness() {
			string[] ivNames = this.optDataSymDef.Verify();
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepChannelAssignment first =
					(IvListSweepChannelAssignment)this.assignments[i];
				for(int j = i + 1; j < this.assignments.Count; j++) {
					IvListSweepChannelAssignment second =
						(IvListSweepChannelAssignment)this.assignments[j];
					if(second.Unit.Equals(first.Unit)) {
						throw new DuplicateChannelUnitException(
							first.Unit.Name);
					}
					first.AssertNoDatumNameConfliction(second);
				}
				first.AssertNoDatumNameConfliction(ivNames);
			}
		}
		void AssertChannelConsistency() {
			foreach(IvListSweepChannelAssignment assignment
			in this.assignments) { assignment.VerifyConsistency(); }
		}
		/// <summary>
		/// Applies one old-to-new descriptor map to every setup family. An empty map leaves all of
		/// them unchanged.
		/// </summary>
		void UpdateUnitAssignments(Hashtable updates) {
			this.UpdateSweepUnitAssignments(updates);
			this.UpdateBiasUnitAssignments(updates);
			this.UpdatePulseUnitAssignments(updates);
			this.UpdateMonitorUnitAssignments(updates);
			this.UpdateSpguUnitAssignments(updates);
		}
		void UpdateSweepUnitAssignments(Hashtable updates) {
			this.UpdatePrimarySweepUnitAssignments(updates);
			this.UpdateSecondarySweepUnitAssignments(updates);
		}
		/// <summary>
		/// The first pass renames mapped units. The second pass drops later entries that now share
		/// a unit with an earlier one, so the earlier setup wins. For example, if SMU1 maps to SMU2
		/// while SMU2 already had a setup, only the first of the two remains.
		/// </summary>
		void UpdatePrimarySweepUnitAssignments(Hashtable updates) {
			SmuIvListSweepSetupSequence sequence =
				this.function.Sweep.Primary.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvListSweepSetup setup = sequence[i];
				if(updates.ContainsKey(setup.SmuDscr)) {
					setup.SmuDscr = updates[setup.SmuDscr] as
						SmuDescriptor;
				}
			}
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvListSweepSetup setup = sequence[i];
				for(int j = i + 1; j < sequence.Count; j++) {
					SmuIvListSweepSetup next = sequence[j];
					if(!next.SmuDscr.Equals(setup.SmuDscr)) { continue; }
					sequence.Remove(next);
				}
			}
		}
		/// <summary>
		/// ISweep and VSweep are remapped independently, whichever of them is currently active.
		/// </summary>
		void UpdateSecondarySweepUnitAssignments(Hashtable updates) {
			SecondaryIvListSweepSetup secondary =
				this.function.Sweep.Secondary;
			if(updates.ContainsKey(secondary.ISweep.SmuDscr)) {
				secondary.ISweep.SmuDscr =
					updates[secondary.ISweep.SmuDscr] as SmuDescriptor;
			}
			if(updates.ContainsKey(secondary.VSweep.SmuDscr)) {
				secondary.VSweep.SmuDscr =
					updates[secondary.VSweep.SmuDscr] as SmuDescriptor;
			}
		}
		/// <summary>
		/// Matches on ResDscr but writes SmuDscr. Null entries are skipped in both the rename pass
		/// and the de-duplication pass.
		/// </summary>
		void UpdatePulseUnitAssignments(Hashtable updates) {
			SmuIvPulseChannelSetupSequence sequence =
				this.function.Pulse.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvPulseChannelSetup setup = sequence[i];
				if(setup == null) { continue; }
				if(updates.ContainsKey(setup.ResDscr)) {
					setup.SmuDscr = updates[setup.ResDscr] as
						SmuDescriptor;
 				}
			}
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvPulseChannelSetup setup = sequence[i];
				if(setup == null) { continue; }
				for(int j = i + 1; j < sequence.Count; j++) {
					SmuIvPulseChannelSetup next = sequence[j];
					if(next == null ||
						!next.ResDscr.Equals(setup.ResDscr)) {
						continue; }
					sequence.Remove(next);
				}
			}
		}
		/// <summary>
		/// Bias entries of any unit type are renamed through ResDscr, then later duplicates of a
		/// unit are removed.
		/// </summary>
		void UpdateBiasUnitAssignments(Hashtable updates) {
			BiasSetupSequence sequence =
				this.function.Bias.Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				ChannelUnitBiasSetup setup = sequence[i];
				if(setup == null) { continue; }
				if(updates.ContainsKey(setup.ResDscr)) {
					setup.ResDscr = updates[setup.ResDscr] as
						ResourceDescriptor;
 				}
			}
			for(int i = 0; i < sequence.Count; i++) {
				ChannelUnitBiasSetup setup = sequence[i];
				if(setup == null) { continue; }
				for(int j = i + 1; j < sequence.Count; j++) {
					ChannelUnitBiasSetup next = sequence[j];
					if(next == null ||
						!next.ResDscr.Equals(setup.ResDscr)) {
						continue; }
					sequence.Remove(next);
				}
			}
		}
		/// <summary>
		/// Only SMU monitor entries take part. Entries of other types are skipped in both passes.
		/// </summary>
		void UpdateMonitorUnitAssignments(Hashtable updates) {
			MonitorSetupSequence sequence =
				((MultiChannelMonitorSetup)this.function.Monitor).Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvMonitorSetup setup = sequence[i]
					as SmuIvMonitorSetup;
				if(setup == null) { continue; }
				if(updates.ContainsKey(setup.SmuDscr)) {
					setup.SmuDscr = updates[setup.SmuDscr] as
						SmuDescriptor;
 				}
			}
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvMonitorSetup setup = sequence[i]
					as SmuIvMonitorSetup;
				if(setup == null) { continue; }
				for(int j = i + 1; j < sequence.Count; j++) {
					SmuIvMonitorSetup next = sequence[j]
						as SmuIvMonitorSetup;
					if(next == null ||
						!next.SmuDscr.Equals(setup.SmuDscr)) {
						continue; }
					sequence.Remove(next);
				}
			}
		}
		/// <summary>
		/// Load and pulse sequences follow the same rename-then-deduplicate scheme as the SMU
		/// setups. After them, the ALWG pattern sequences are renamed channel by channel, walking
		/// the list from its end.
		/// </summary>
		void UpdateSpguUnitAssignments(Hashtable updates) {
			SpguLoadSetupSequence loadSequence =
				this.function.Spgu.Load.Sequence;
			for(int i = 0; i < loadSequence.Count; i++) {
				SpguLoadSetup setup = loadSequence[i];
				if(setup == null) { continue;}
				if(updates.ContainsKey(setup.SpguDscr)) {
					setup.SpguDscr = updates[setup.SpguDscr] as
						SpguDescriptor;
				}
			}
			for(int i = 0; i < loadSequence.Count; i++) {
				SpguLoadSetup setup = loadSequence[i];
				if(setup == null) { continue; }
				for(int j = i + 1; j < loadSequence.Count; j++) {
					SpguLoadSetup next = loadSequence[j];
					if(next == null ||
						!next.SpguDscr.Equals(setup.SpguDscr)) {
						continue; }
					loadSequence.Remove(next);
				}
			}
			SpguPulseSetupSequence pulseSequence =
				this.function.Spgu.Pulse.Sequence;
			for(int i = 0; i < pulseSequence.Count; i++) {
				SpguPulseSetup setup = pulseSequence[i];
				if(setup == null) { continue;}
				if(updates.ContainsKey(setup.SpguDscr)) {
					setup.SpguDscr = updates[setup.SpguDscr] as
						SpguDescriptor;
				}
			}
			for(int i = 0; i < pulseSequence.Count; i++) {
				SpguPulseSetup setup = pulseSequence[i];
				if(setup == null) { continue; }
				for(int j = i + 1; j < pulseSequence.Count; j++) {
					SpguPulseSetup next = pulseSequence[j];
					if(next == null ||
						!next.SpguDscr.Equals(setup.SpguDscr)) {
						continue; }
					pulseSequence.Remove(next);
				}
			}
			IAlwgPatternSequenceList patternSequences = 
				function.Spgu.Alwg.Waveform.PatternSequenceList;
			for(int i = patternSequences.Count - 1; i >= 0; i--) {
				IResourceDescriptor chan =
					patternSequences[i].Channel;
				if(updates.ContainsKey(chan)) {
					SpguDescriptor spgu =
						updates[chan] as SpguDescriptor;
					// For example, with the map {SPGU1 to SPGU2} and patterns on both: SPGU2's own
					// pattern is removed and SPGU1's is renamed to SPGU2. If SPGU2 is itself a
					// key, as in a swap, its pattern is kept.
					int index = patternSequences.IndexOf(spgu);
					if (index >= 0 && !updates.ContainsKey(spgu)) {
						// if current channel name is already
						// assigned to other spgu.
						patternSequences.RemoveAt(index);
					}
					patternSequences.Rename(chan , spgu);
				}
			}
		}

		/// <summary>
		/// SecureSetupSequences runs first so every assignment has its port, bias, monitor, primary
		/// and pulse entries. The deploy steps that follow look these entries up by unit.
		/// </summary>
		void Deploy() {
			this.SecureSetupSequences();
			this.DeployPrimarySweepChannel();
			this.DeploySecondarySweepChannel();
			this.DeployBiasChannels();
		}
		/// <summary>
		/// For each assignment at position i, the port and bias entries for its unit are inserted
		/// at i, or moved there. Entries beyond the assignment count are then trimmed. For example,
		/// assignments [SMU2, SMU1] and port [SMU1, SMU2, SMU3] become [SMU2, SMU1].
		/// </summary>
		void SecureSetupSequences() {
			this.SecurePrimarySweepSequence();
			this.SecurePulseSequence();

			PortSetupSequence port = this.function.Port.Sequence;
			BiasSetupSequence bias = this.function.Bias.Sequence;
			MonitorSetupSequence monitor =
				((MultiChannelMonitorSetup)
				this.function.Monitor).Sequence;

			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepChannelAssignment assignment
					= (IvListSweepChannelAssignment)this.assignments[i];
				ResourceDescriptor unit = assignment.Unit;
				int portIndex = port.IndexOf(unit);
				if(portIndex < 0) {
					port.Insert(i,
						unit);
				} else if(portIndex != i){
					port.Move(portIndex, i);
				}
				// The descriptor script of the port script at i is taken from the assignment, by
				// unit type.
				if(unit is SmuDescriptor) {
					((SmuPortScript)port[i]).SmuDscrScript =
						assignment.UnitScript;
				}
				if(unit is SpguDescriptor) {
					((SpguPortScript)port[i]).SpguDscrScript =
						assignment.UnitScript;
				}
 				int biasIndex = bias.IndexOf(unit);
				if(biasIndex < 0) {
					bias.Insert(i, unit);
				} else if(biasIndex != i){
					bias.Move(biasIndex, i);
				}
				// SMU assignments get a monitor entry appended if they lack one. Monitor order is
				// not aligned with assignment order.
				if(assignment is IvListSweepSmuChannelAssignment) {
					int monitorIndex = monitor.IndexOf(unit);
					if(monitorIndex < 0) {
						monitor.Add(unit);
					}
				}
			}
			if(port.Count > this.assignments.Count) {
				port.RemoveRange(
					this.assignments.Count,
					port.Count - this.assignments.Count);
			}
			if(bias.Count > this.assignments.Count) {
				bias.RemoveRange(
					this.assignments.Count,
					bias.Count - this.assignments.Count);
			}
			// i advances only when an entry is kept, because RemoveAt shifts the next entry into
			// slot i. Monitor entries without an SMU assignment are dropped.
			for(int i = 0; i < monitor.Count; ) {
				if(this.FindSmuAssignmentFor(monitor[i].ResDscr
					) == null) { monitor.RemoveAt(i); }
				else { i++; }
			}
		}
		/// <summary>
		/// Makes the primary sweep sequence list exactly the PrimarySweep SMUs, in assignment
		/// order. Extras are trimmed from the end.
		/// </summary>
		void SecurePrimarySweepSequence() {
			SmuDescriptorSet unitSet = this.GetPrimarySmus();
			SmuIvListSweepSetupSequence sequence =
				this.function.Sweep.Primary.Sequence;
			this.function.Sweep.Primary.Sequence.ToArray();
			for(int i = 0; i < unitSet.Count; i++) {
				int index = sequence.IndexOf(unitSet[i]);
				if(index < 0) { sequence.Insert(i, unitSet[i]); }
				else if(index != i) { sequence.Move(index, i); }
			}
			if(sequence.Count > unitSet.Count) {
				sequence.RemoveRange(unitSet.Count,
					sequence.Count - unitSet.Count);
			}
		}
		/// <summary>
		/// Makes the pulse sequence list exactly the SMUs in IPulse or VPulse mode, in assignment
		/// order. The pulse deploy steps rely on this when they call FindPulseFor.
		/// </summary>
		void SecurePulseSequence() {
			SmuDescriptorSet unitSet = this.GetPulseSmus();
			SmuIvPulseChannelSetupSequence sequence =
				this.function.Pulse.Sequence;
			for(int i = 0; i < unitSet.Count; i++) {
				int index = sequence.IndexOf(unitSet[i]);
				if(index < 0) { sequence.Insert(i, unitSet[i]); }
				else if(index != i) { sequence.Move(index, i); }
			}
			if(sequence.Count > unitSet.Count) {
				sequence.RemoveRange(unitSet.Count,
					sequence.Count - unitSet.Count);
			}
		}
		void DeployPrimarySweepChannel() {
			ArrayList sweeps = new ArrayList();
			bool hasPulse = false;
			foreach(IvListSweepChannelAssignment it
				in this.assignments) {
				IvListSweepSmuChannelAssignment smu =
					it as IvListSweepSmuChannelAssignment;
				if(smu == null) { continue; }
				if(IvListSweepSmuChannelAssignment.OpMode.PulseSet.
					Contains(smu.Mode)) { hasPulse = true; }
				if(smu.Function.Equals(IvListSweepSmuChannelAssignment.
					OutputFunction.PrimarySweep)) { sweeps.Add(smu); }
			}
			foreach(IvListSweepSmuChannelAssignment it
				in sweeps) {
				SmuIvListSweepScript primary = this.FindPrimaryFor(it.SmuUnit);
				if(primary == null) { continue; }
				if(it.Mode.Equals(IvListSweepSmuChannelAssignment.OpMode.I)) {
					if(hasPulse) { this.DeployPrimaryIPulseBiasedListSweepChannel(
						primary); }
					else { this.DeployPrimaryIListSweepChannel(primary); }
				}
				else if(it.Mode.Equals(IvListSweepSmuChannelAssignment.OpMode
					.IPulse)) {
					this.DeployPrimaryIPulsSourcedListSweepChannel(primary); }
				else if(it.Mode.Equals(IvListSweepSmuChannelAssignment.OpMode.V)) {
					if(hasPulse) { this.DeployPrimaryVPulseBiasedListSweepChannel(
						primary); }
					else { this.DeployPrimaryVListSweepChannel(primary); }
				}
				else if(it.Mode.Equals(IvListSweepSmuChannelAssignment.OpMode
					.VPulse)) {
					this.DeployPrimaryVPulseSourcedListSweepChannel(primary); }
				else { throw new InvalidOperationException(); }
			}
		}
		/// <summary>
		/// Like every deploy step here, it swaps the descriptor to the CreateOmnipotent virtual SMU
		/// while switching the active sweep. The real unit is restored in finally even if a step
		/// throws. A current sweep gets a voltage monitor.
		/// </summary>
		void DeployPrimaryIPulseBiasedListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			primary.ISweep.SmuDscr = CreateOmnipotent();
			try { primary.Sweep = primary.ISweep;
				primary.Sweep.PulseBiased = true; }
			finally { primary.ISweep.SmuDscr = unit; }
			this.AdjustBiasToPrimaryISweep(primary.ISweep);
			this.SwitchToVMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// Plain current sweep: both pulse flags are cleared, the bias is tied to the sweep, and
		/// the monitor is switched to voltage.
		/// </summary>
		void DeployPrimaryIListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			primary.ISweep.SmuDscr = CreateOmnipotent();
			try { primary.Sweep = primary.ISweep;
				primary.Sweep.PulseSourced = false;
				primary.Sweep.PulseBiased = false; }
			finally { primary.ISweep.SmuDscr = unit; }
			this.AdjustBiasToPrimaryISweep(primary.ISweep);
			this.SwitchToVMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// The pulse entry is the one SecurePulseSequence ensured for this IPulse SMU. Both the
		/// sweep and pulse descriptors are swapped and restored together. The sweep is associated
		/// with the pulse's current setup.
		/// </summary>
		void DeployPrimaryIPulsSourcedListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			SmuIvPulseChannelScript pulse = this.FindPulseFor(unit);
			primary.ISweep.SmuDscr = pulse.IPulse.SmuDscr
				= CreateOmnipotent();
			try {
				primary.Sweep = primary.ISweep;
				primary.Sweep.PulseSourced = true;
				pulse.Pulse = pulse.IPulse;
				primary.ISweep.Associate(pulse.IPulse); }
			finally {
				primary.ISweep.SmuDscr = pulse.IPulse.SmuDscr = unit; }
			this.AdjustBiasToPrimaryISweep(primary.ISweep);
			this.SwitchToVMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// Voltage counterpart of the pulse-biased current case. The monitor becomes a current
		/// monitor.
		/// </summary>
		void DeployPrimaryVPulseBiasedListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			primary.VSweep.SmuDscr = CreateOmnipotent();
			try { primary.Sweep = primary.VSweep;
				primary.Sweep.PulseBiased = true; }
			finally { primary.VSweep.SmuDscr = unit; }
			this.AdjustBiasToPrimaryVSweep(primary.VSweep);
			this.SwitchToIMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// Plain voltage sweep: both pulse flags are cleared, then the bias is tied to the sweep
		/// and the monitor is switched to current.
		/// </summary>
		void DeployPrimaryVListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			primary.VSweep.SmuDscr = CreateOmnipotent();
			try { primary.Sweep = primary.VSweep;
				primary.Sweep.PulseSourced = false;
				primary.Sweep.PulseBiased = false; }
			finally { primary.VSweep.SmuDscr = unit; }
			this.AdjustBiasToPrimaryVSweep(primary.VSweep);
			this.SwitchToIMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// Voltage counterpart of the pulse-sourced case, using the VPulse setup of the unit's
		/// pulse entry.
		/// </summary>
		void DeployPrimaryVPulseSourcedListSweepChannel(SmuIvListSweepScript primary) {
			SmuDescriptor unit = primary.SmuDscr;
			SmuIvPulseChannelScript pulse =
				this.FindPulseFor(unit);
			primary.VSweep.SmuDscr = pulse.VPulse.SmuDscr
				= CreateOmnipotent();
			try { primary.Sweep = primary.VSweep;
				primary.Sweep.PulseSourced = true;
				pulse.Pulse = pulse.VPulse;
				primary.VSweep.Associate(pulse.VPulse); }
			finally { primary.VSweep.SmuDscr = pulse.VPulse.SmuDscr = unit; }
			this.AdjustBiasToPrimaryVSweep(primary.VSweep);
			this.SwitchToIMonitor(primary.SmuDscr);
		}
		/// <summary>
		/// Ties the sweep unit's bias entry to the sweep: dependent, not common mode, current bias
		/// active, pulse cleared, and source and compliance scripts emptied. With no bias entry for
		/// the unit, nothing changes. finally copies the sweep's descriptor back onto the bias.
		/// </summary>
		void AdjustBiasToPrimaryISweep(SmuIListSweepScript sweep) {
			SmuIvBiasScript bias = this.FindBiasFor(sweep.SmuDscr);
			if(bias != null)
			{
				bias.SmuDscr = CreateOmnipotent();
				try {
					bias.ClearPulsed();
					bias.Dependent = true;
					bias.InCommonMode = false;
					bias.Bias = bias.IBias;
					bias.IBias.SourceScript = null;
					bias.IBias.ComplianceScript = null;
					sweep.Associate(bias.IBias);
				} finally { bias.SmuDscr = sweep.SmuDscr; }
			}
		}
		/// <summary>
		/// Same as the current case, but it activates the voltage bias and associates it with the
		/// voltage sweep.
		/// </summary>
		void AdjustBiasToPrimaryVSweep(SmuVListSweepScript sweep) {
			SmuIvBiasScript bias = this.FindBiasFor(sweep.SmuDscr);
			if(bias != null)
			{
				bias.SmuDscr = CreateOmnipotent();
				try {
					bias.ClearPulsed();
					bias.Dependent = true;
					bias.InCommonMode = false;
					bias.Bias = bias.VBias;
					bias.VBias.SourceScript = null;
					bias.VBias.ComplianceScript = null;
					sweep.Associate(bias.VBias);
				} finally { bias.SmuDscr = sweep.SmuDscr; }
			}
		}
		/// <summary>
		/// With no SecondarySweep assignment, the secondary sweep is disabled. Otherwise the
		/// assignment's mode selects one of four deploy steps. A mode such as Common throws.
		/// </summary>
		void DeploySecondarySweepChannel() {
			IvListSweepSmuChannelAssignment assignment =
				this.FindSmuAssignmentForFunction(
				IvListSweepSmuChannelAssignment
				.OutputFunction.SecondarySweep);
			if(assignment == null) {
				this.function.Sweep.Secondary.Disable(); return; }
			SmuDescriptor smu = assignment.SmuUnit;
			if(assignment.Mode.Equals(IvListSweepSmuChannelAssignment
				.OpMode.I)) { DeploySecondaryIStaircaseSweepChannel(
				smu); return; }
			if(assignment.Mode.Equals(IvListSweepSmuChannelAssignment
				.OpMode.IPulse)) { DeploySecondaryIPulseSweepChannel(
				smu); return; }
			if(assignment.Mode.Equals(IvListSweepSmuChannelAssignment
				.OpMode.V)) { DeploySecondaryVStaircaseSweepChannel(
				smu); return; }
			if(assignment.Mode.Equals(IvListSweepSmuChannelAssignment
				.OpMode.VPulse)) { DeploySecondaryVPulseSweepChannel(
				smu); return; }
			throw new InvalidOperationException();
		}
		/// <summary>
		/// Enables the current secondary sweep without pulsing, then ties the bias to it and
		/// switches to a voltage monitor.
		/// </summary>
		void DeploySecondaryIStaircaseSweepChannel(SmuDescriptor smu) {
			SecondaryIvListSweepScript secondary =
				this.function.Sweep.Secondary;
			secondary.ISweep.SmuDscr = CreateOmnipotent();
			try { secondary.ISweep.Enabled = true;
				secondary.Sweep = secondary.ISweep;
				secondary.ISweep.Pulsed = false ; }
			finally { secondary.ISweep.SmuDscr = smu; }
			this.AdjustBiasToSecondaryISweep();
			this.SwitchToVMonitor(smu);
		}
		/// <summary>
		/// Relies on SecurePulseSequence having added a pulse entry for this IPulse SMU. The
		/// secondary sweep is associated with the pulse's current setup.
		/// </summary>
		void DeploySecondaryIPulseSweepChannel(SmuDescriptor smu) {
			SecondaryIvListSweepScript secondary =
				this.function.Sweep.Secondary;
			SmuIvPulseChannelScript pulse = this.FindPulseFor(smu);
			secondary.ISweep.SmuDscr = pulse.IPulse.SmuDscr
				= CreateOmnipotent();
			try { secondary.ISweep.Enabled = true;
				secondary.Sweep = secondary.ISweep;
				secondary.ISweep.Pulsed = true;
				pulse.Pulse = pulse.IPulse;
				secondary.ISweep.Associate(pulse.IPulse); }
			finally {
				secondary.ISweep.SmuDscr = pulse.IPulse.SmuDscr = smu; }
			this.AdjustBiasToSecondaryISweep();
			this.SwitchToVMonitor(smu);
		}
		/// <summary>
		/// Voltage counterpart of the staircase case. The monitor becomes a current monitor.
		/// </summary>
		void DeploySecondaryVStaircaseSweepChannel(SmuDescriptor smu) {
			SecondaryIvListSweepScript secondary =
				this.function.Sweep.Secondary;
			secondary.VSweep.SmuDscr = CreateOmnipotent();
			try { secondary.VSweep.Enabled = true;
				secondary.Sweep = secondary.VSweep;
				secondary.VSweep.Pulsed = false ; }
			finally { secondary.VSweep.SmuDscr = smu; }
			this.AdjustBiasToSecondaryVSweep();
			this.SwitchToIMonitor(smu);
		}
		/// <summary>
		/// Voltage counterpart of the pulsed secondary case, using the pulse entry's VPulse setup.
		/// </summary>
		void DeploySecondaryVPulseSweepChannel(SmuDescriptor smu) {
			SecondaryIvListSweepScript secondary =
				this.function.Sweep.Secondary;
			SmuIvPulseChannelScript pulse = this.FindPulseFor(smu);
			secondary.VSweep.SmuDscr = pulse.VPulse.SmuDscr
				= CreateOmnipotent();
			try { secondary.VSweep.Enabled = true;
				secondary.Sweep = secondary.VSweep;
				secondary.VSweep.Pulsed = true;
				pulse.Pulse = pulse.VPulse;
				secondary.VSweep.Associate(pulse.VPulse); }
			finally {
				secondary.VSweep.SmuDscr = pulse.VPulse.SmuDscr = smu; }
			this.AdjustBiasToSecondaryVSweep();
			this.SwitchToIMonitor(smu);
		}
		/// <summary>
		/// Same bias tie-up as for the primary current sweep, but for the secondary sweep's unit.
		/// </summary>
		void AdjustBiasToSecondaryISweep() {
			SmuSecondaryIListSweepScript sweep =
				this.function.Sweep.Secondary.ISweep;
			SmuIvBiasScript bias = this.FindBiasFor(sweep.SmuDscr);
			if(bias != null)
			{
				bias.SmuDscr = CreateOmnipotent();
				try {
					bias.ClearPulsed();
					bias.Dependent = true;
					bias.InCommonMode = false;
					bias.Bias = bias.IBias;
					bias.IBias.SourceScript = null;
					bias.IBias.ComplianceScript = null;
					sweep.Associate(bias.IBias);
				} finally {
					bias.SmuDscr = sweep.SmuDscr; }
			}
		}
		/// <summary>
		/// Same bias tie-up as for the primary voltage sweep, but for the secondary sweep's unit.
		/// </summary>
		void AdjustBiasToSecondaryVSweep() {
			SmuSecondaryVListSweepScript sweep =
				this.function.Sweep.Secondary.VSweep;
			SmuIvBiasScript bias = this.FindBiasFor(sweep.SmuDscr);
			if(bias != null)
			{
				bias.SmuDscr = CreateOmnipotent();
				try {
					bias.ClearPulsed();
					bias.Dependent = true;
					bias.InCommonMode = false;
					bias.Bias = bias.VBias;
					bias.VBias.SourceScript = null;
					bias.VBias.ComplianceScript = null;
					sweep.Associate(bias.VBias);
				} finally {
					bias.SmuDscr = sweep.SmuDscr; }
			}
		}
		/// <summary>
		/// Only SMU assignments with the Constant function are deployed as bias channels. Units
		/// whose bias entry is missing are skipped. SPGU biases follow their VPulse or VAlwg mode.
		/// The SPGU setup is aligned with the bias setup after the loop.
		/// </summary>
		void DeployBiasChannels() {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				SmuDescriptor smu =
					assignment.Unit as SmuDescriptor;
				if(smu != null) {
					if(!assignment.Function.Equals(
						IvListSweepSmuChannelAssignment
						.OutputFunction.Constant)) { continue; }
					SmuIvBiasScript bias = 
						this.FindBiasFor(smu);
					if(bias == null) { continue; }
					// The bias descriptor is set to the unit before deploying, so the lookups
					// inside the deploy step use this unit.
					bias.SmuDscr = smu;
					if(assignment.Mode.Equals(
						IvListSweepSmuChannelAssignment
						.OpMode.I)) {
						this.DeployIStepBiasChannel(bias);
					} else if(assignment.Mode.Equals(
						IvListSweepSmuChannelAssignment
						.OpMode.IPulse)) {
						this.DeployIPulseBiasChannel(bias);
					} else if(assignment.Mode.Equals(
						IvListSweepSmuChannelAssignment
						.OpMode.V)) {
						this.DeployVStepBiasChannel(bias);
					} else if(assignment.Mode.Equals(
						IvListSweepSmuChannelAssignment
						.OpMode.VPulse)) {
						this.DeployVPulseBiasChannel(bias);
					} else if(assignment.Mode.Equals(
						IvListSweepSmuChannelAssignment
						.OpMode.Common)) {
						this.DeployCommonModeChannel(bias);
					} else { throw new
						InvalidOperationException(); }
				}
				SpguDescriptor spgu = assignment.Unit as
					SpguDescriptor;
				if(spgu != null) {
					SpguVBiasScript bias = this.FindBiasFor(spgu);
					if(bias != null) {
						bias.SpguDscr = spgu;
						if(assignment.Mode.Equals(
							IvListSweepSpguChannelAssignment
							.OpMode.VPulse)) {
							DeployVPulseModeChannel(bias);
						} else if(assignment.Mode.Equals(
							IvListSweepSpguChannelAssignment
							.OpMode.VAlwg)) {
							DeployVAlwgModeChannel(bias);
						} else { throw new
							InvalidOperationException(); }
					}
				}
			}
			this.function.Spgu.Align(function.Bias);
		}
		/// <summary>
		/// Independent, non-pulsed current bias, with a voltage monitor.
		/// </summary>
		void DeployIStepBiasChannel(SmuIvBiasSetup setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = (SmuBiasSetup)setup.IBias;
			setup.IBias.Pulsed = false;
			setup.IBias.MultiChannelPulsed = false;
			this.SwitchToVMonitor(setup.IBias.SmuDscr);
		}
		/// <summary>
		/// Marks the current bias as multi-channel pulsed, not self-pulsed. It then activates and
		/// associates the unit's IPulse entry, which SecurePulseSequence guaranteed for IPulse
		/// SMUs.
		/// </summary>
		void DeployIPulseBiasChannel(SmuIvBiasSetup setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = (SmuBiasSetup)setup.IBias;
			setup.IBias.Pulsed = false;
			setup.IBias.MultiChannelPulsed = true;
			SmuDescriptor smu = setup.IBias.SmuDscr;
			SmuIvPulseChannelScript pulseSetup = this.FindPulseFor(smu);
			pulseSetup.IPulse.SmuDscr = smu;
			pulseSetup.Pulse = pulseSetup.IPulse;
			setup.IBias.Associate(pulseSetup.IPulse);
			this.SwitchToVMonitor(smu);
		}
		/// <summary>
		/// Independent, non-pulsed voltage bias, with a current monitor.
		/// </summary>
		void DeployVStepBiasChannel(SmuIvBiasSetup setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = (SmuBiasSetup)setup.VBias;
			setup.VBias.Pulsed = false;
			setup.VBias.MultiChannelPulsed = false;
			this.SwitchToIMonitor(setup.VBias.SmuDscr);
		}
		/// <summary>
		/// Voltage counterpart of the multi-channel pulsed bias, using the pulse entry's VPulse
		/// setup.
		/// </summary>
		void DeployVPulseBiasChannel(SmuIvBiasSetup setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = (SmuBiasSetup)setup.VBias;
			setup.VBias.Pulsed = false;
			setup.VBias.MultiChannelPulsed = true;
			SmuDescriptor smu = setup.VBias.SmuDscr;
			SmuIvPulseChannelScript pulseSetup = this.FindPulseFor(smu);
			pulseSetup.VPulse.SmuDscr = smu;
			pulseSetup.Pulse = pulseSetup.VPulse;
			setup.VBias.Associate(pulseSetup.VPulse);
			this.SwitchToIMonitor(smu);
		}
		/// <summary>
		/// Sets only the dependency and common-mode flags, leaving the active bias as it is. The
		/// monitor is switched to current, using the VBias descriptor.
		/// </summary>
		void DeployCommonModeChannel(SmuIvBiasSetup setup) {
			setup.Dependent = false;
			setup.InCommonMode = true;
			this.SwitchToIMonitor(setup.VBias.SmuDscr);
		}
		/// <summary>
		/// Activates the pulse bias and turns sampling off.
		/// </summary>
		void DeployVPulseModeChannel(SpguVBiasSetup setup) {
			setup.Dependent = false;
			SpguVPulseBiasSetup spguSetup = setup.PulseBias;
			SpguBiasSetup spguBias = setup.Bias = spguSetup;
			spguBias.Sampling = false;
		}
		/// <summary>
		/// Activates the ALWG bias and turns sampling off.
		/// </summary>
		void DeployVAlwgModeChannel(SpguVBiasSetup setup) {
			setup.Dependent = false;
			SpguVAlwgBiasSetup alwgBias = setup.AlwgBias;
			SpguBiasSetup spguBias = setup.Bias = alwgBias;
			spguBias.Sampling = false;
		}

		/// <summary>
		/// A unit without a monitor entry is left unchanged. The descriptor is reassigned before
		/// the monitor is switched.
		/// </summary>
		void SwitchToIMonitor(SmuDescriptor smu) {
			SmuIvMonitorSetup setup = this.FindMonitorFor(smu);
			if(setup != null) {
				setup.SmuDscr = smu;
				setup.Monitor = setup.IMonitor;
			}
		}
		void SwitchToVMonitor(SmuDescriptor smu) {
			SmuIvMonitorSetup setup = this.FindMonitorFor(smu);
			if(setup != null) {
				setup.SmuDscr = smu;
				setup.Monitor = setup.VMonitor;
			}
		}

		/// <summary>
		/// When any SMU pulses, every monitor entry is marked pulsed, the high-resolution ADC is
		/// disabled, and the high-speed ADC is configured as HSC. Otherwise the high-resolution ADC
		/// is enabled and the high-speed ADC is configured as HRC.
		/// </summary>
		void AdjustForPulse() {
			bool contained = this.IsPulseContained();
			MonitorSetupSequence sequence =
				((MultiChannelMonitorSetup)this.function.Monitor).Sequence;
			for(int i = 0; i < sequence.Count; i++) {
				SmuIvMonitorSetup setup = sequence[i]
					as SmuIvMonitorSetup;
				setup.Pulsed = contained;
			}
			if(contained) { function.Adc.DisableHrAdc(); }
			else { function.Adc.EnableHrAdc(); }
			function.Adc.HsAdc.Configure(contained ?
					HsAdcSetup.Configuration.HSC :
					HsAdcSetup.Configuration.HRC);
		}
		/// <summary>
		/// Returns true at the first SMU in IPulse or VPulse mode. SPGU modes never count.
		/// </summary>
		bool IsPulseContained() {
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepSmuChannelAssignment assignment =
					this.assignments[i] as
					IvListSweepSmuChannelAssignment;
				if(assignment == null) { continue; }
				if(assignment.Mode.Equals(
					IvListSweepSmuChannelAssignment.OpMode.IPulse) ||
					assignment.Mode.Equals(
					IvListSweepSmuChannelAssignment.OpMode.VPulse)) {
					return true; }
			}
			return false;
		}

		/// <summary>
		/// Each call builds the set from the map and appends GNDU and null SMU descriptors. It then
		/// filters the set to units that support the assignment's modes. If the map returns null,
		/// nothing is appended and null is passed to the filter.
		/// </summary>
		SmuDescriptorSet GetConcreteSmus() {
			SmuDescriptorSet rv = 
				base.Context.Configuration.Map.GetSmuDescriptors();
			if(rv != null) {
				SmuDescriptorSet gndu =
					base.Context.Configuration.Map.GetGnduDescriptors();
				for(int i= 0; i < gndu.Count; i++) { rv.Add(gndu[i]); }
				SmuDescriptorSet nulls =
					base.Context.Configuration.Map.GetNullSmuDescriptors();
				for(int i= 0; i < nulls.Count; i++) { rv.Add(nulls[i]); }
			}
			return SmuOutputModeFilter.Filter(rv,
				IvListSweepSmuChannelAssignment.OpMode.Set);
		}
		/// <summary>
		/// Removes every assigned unit except one equal to unit, so passing an assignment's own
		/// unit keeps that unit selectable. AddSmu passes null, which excludes every assigned unit.
		/// </summary>
		SmuDescriptorSet GetIdleSmus(SmuDescriptor unit) {
			SmuDescriptorSet rv = this.GetConcreteSmus();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				if(!assignment.Unit.Equals(unit)) {
					rv.Remove(assignment.Unit); }}
			return rv;
		}
		/// <summary>
		/// Adds the given unit when it is missing from the concrete set, unless its qualifier marks
		/// it virtual.
		/// </summary>
		SmuDescriptorSet GetConcreteSmus(SmuDescriptor unit) {
			SmuDescriptorSet rv = this.GetConcreteSmus();
			if(unit != null && rv.IndexOf(unit) < 0 &&
				unit.Qualifier is IVirtualSmuQualifier == false) {
				rv.Add(unit); }
			return rv;
		}
		/// <summary>
		/// Collects SMUs in IPulse or VPulse mode, in assignment order. This list defines the pulse
		/// sequence.
		/// </summary>
		SmuDescriptorSet GetPulseSmus() {
			SmuDescriptorSet set = new SmuDescriptorSet();
			for(int i = 0; i < this.assignments.Count; i++) {
				IvListSweepSmuChannelAssignment assignment =
					this.assignments[i] as
					IvListSweepSmuChannelAssignment;
				if(assignment == null) { continue; }
				if(assignment.Mode.
					Equals(IvListSweepSmuChannelAssignment.OpMode.IPulse) ||
					assignment.Mode.
					Equals(IvListSweepSmuChannelAssignment.OpMode.VPulse)) {
					set.Add(assignment.SmuUnit);
				}
			}
			return set;
		}

		/// <summary>
		/// Like GetIdleSmus, but over the unfiltered SPGU descriptors from the map.
		/// </summary>
		SpguDescriptorSet GetIdleSpgus(SpguDescriptor unit) {
			SpguDescriptorSet rv = base.Context.Configuration.Map.GetSpguDescriptors();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				if(!assignment.Unit.Equals(unit)) {
					rv.Remove(assignment.Unit); }}
			return rv;
		}
		/// <summary>
		/// Adds a missing non-virtual SPGU unit to the map's SPGU set.
		/// </summary>
		SpguDescriptorSet GetConcreteSpgus(SpguDescriptor unit) {
			SpguDescriptorSet rv =
				base.Context.Configuration.Map.GetSpguDescriptors();
			if(unit != null && rv.IndexOf(unit) < 0 &&
				unit.Qualifier is IVirtualSpguQualifier == false) {
				rv.Add(unit); }
			return rv;
		}
		/// <summary>
		/// SMUs with the PrimarySweep function, in assignment order. This list defines the primary
		/// sweep sequence.
		/// </summary>
		SmuDescriptorSet GetPrimarySmus() {
			SmuDescriptorSet rv = new SmuDescriptorSet();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				IvListSweepSmuChannelAssignment smu =
					assignment as IvListSweepSmuChannelAssignment;
				if(smu != null &&
					smu.Function.Equals(IvListSweepSmuChannelAssignment.
					OutputFunction.PrimarySweep)) { rv.Add(smu.SmuUnit); }
			}
			return rv;
		}

		/// <summary>
		/// The C# % operator keeps the sign of the dividend, so a negative remainder is shifted up
		/// by Count. With Count 4: 5 becomes 1, -1 becomes 3, and -5 becomes 3. Move reaches this
		/// only after finding the assignment, so Count is at least 1.
		/// </summary>
		private int CirculateIndex(int index) {
			index %= this.assignments.Count;
			if(index >= 0) { return index; }
			return this.assignments.Count + index;
		}

		/// <summary>
		/// Returns the primary sweep script for the SMU, or null when the sequence has no entry for
		/// it.
		/// </summary>
		SmuIvListSweepScript FindPrimaryFor(SmuDescriptor smu) {
			SmuIvListSweepScriptSequence sequence =
				this.function.Sweep.Primary.Sequence;
			int index = sequence.IndexOf(smu);
			if(index >= 0) { return sequence[index]; }
			return null;
		}
		/// <summary>
		/// Null when the unit has no bias entry, or when its entry is not an SMU I/V bias script.
		/// </summary>
		SmuIvBiasScript FindBiasFor(SmuDescriptor smu) {
			BiasSetupSequence sequence =
				this.function.Bias.Sequence;
			int index = sequence.IndexOf(smu);
			if(index >= 0) { return sequence[index] as SmuIvBiasScript;
			}
			return null;
		}
		/// <summary>
		/// Null when the SPGU has no bias entry, or when its entry is not an SPGU voltage bias
		/// script.
		/// </summary>
		SpguVBiasScript FindBiasFor(SpguDescriptor spgu) {
			BiasSetupSequence sequence =
				this.function.Bias.Sequence;
			int index = sequence.IndexOf(spgu);
			if(index >= 0) { return sequence[index] as SpguVBiasScript;
			}
			return null;
		}
		/// <summary>
		/// Null when the SMU has no pulse entry. The pulse deploy steps depend on
		/// SecurePulseSequence having added one.
		/// </summary>
		SmuIvPulseChannelScript FindPulseFor(SmuDescriptor smu) {
			SmuIvPulseChannelSetupSequence sequence =
				this.function.Pulse.Sequence;
			int index = sequence.IndexOf(smu);
			if(index >= 0) { return sequence[index] as
				SmuIvPulseChannelScript; }
			return null;
		}
		/// <summary>
		/// Null when the SMU has no monitor entry, or when its entry is not an SMU monitor.
		/// </summary>
		SmuIvMonitorSetup FindMonitorFor(SmuDescriptor smu) {
			MonitorSetupSequence sequence =
				((MultiChannelMonitorSetup)this.function.Monitor).Sequence;
			int index = sequence.IndexOf(smu);
			if(index >= 0) { return sequence[index] as SmuIvMonitorSetup ; }
			return null;
		}

		/// <summary>
		/// Returns the first SMU assignment whose unit equals the given one, or null. SPGU
		/// assignments are never returned.
		/// </summary>
		IvListSweepSmuChannelAssignment FindSmuAssignmentFor(
			IResourceDescriptor unit
		) {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				IvListSweepSmuChannelAssignment rv =
					assignment as IvListSweepSmuChannelAssignment;
				if(rv != null && rv.Unit.Equals(unit)) { return rv; }}
			return null;
		}

		/// <summary>
		/// Returns the first SPGU assignment whose unit equals the given one, or null.
		/// </summary>
		IvListSweepSpguChannelAssignment FindSpguAssignmentFor(
			IResourceDescriptor unit
		) {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				IvListSweepSpguChannelAssignment rv =
					assignment as IvListSweepSpguChannelAssignment;
				if(rv != null && rv.Unit.Equals(unit)) { return rv; }}
			return null;
		}
		/// <summary>
		/// Returns the first SMU assignment with the given output function, or null. The uniqueness
		/// check keeps this single for SecondarySweep.
		/// </summary>
		IvListSweepSmuChannelAssignment FindSmuAssignmentForFunction(
			IDescriptor func
		) {
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				IvListSweepSmuChannelAssignment rv =
					assignment as IvListSweepSmuChannelAssignment;
				if(rv != null && rv.Function.Equals(func)) { return rv; }}
			return null;
		}
		/// <summary>
		/// Returns every SMU assignment in the given mode, in list order, as a typed array. The
		/// array is empty when none match.
		/// </summary>
		IvListSweepSmuChannelAssignment[] FindSmuAssignmentForMode(
			IDescriptor mode
		) {
			ArrayList rv = new ArrayList();
			foreach(IvListSweepChannelAssignment assignment
				in this.assignments) {
				IvListSweepSmuChannelAssignment smu =
					assignment as IvListSweepSmuChannelAssignment;
				if(smu != null && smu.Mode.Equals(mode)) {
					rv.Add(assignment);
				}
			}
			return (IvListSweepSmuChannelAssignment[])rv.ToArray(
				typeof(IvListSweepSmuChannelAssignment));
		}
		/// <summary>
		/// Virtual numbering is one-based, so channel index 0 becomes virtual 1.
		/// </summary>
		static SmuDescriptor CreateSmuDescriptor(int index) {
			return SmuDescriptor.CreateVirtual(index + 1);
		}
		static SpguDescriptor CreateSpguDescriptor(int index) {
			return SpguDescriptor.CreateVirtual(index + 1);
		}
		/// <summary>
		/// An unnumbered virtual SMU. The deploy steps assign it temporarily and restore the real
		/// unit in finally.
		/// </summary>
		static SmuDescriptor CreateOmnipotent() {
			return SmuDescriptor.CreateVirtual(); }
	}
}
