/*
 * Keeps an ordered list of SMU and SPGU channel assignments for an IV sweep script function and
 * keeps that list in step with the function's port, bias, sweep, monitor, pulse, SPGU and ADC
 * setups. The list is first read from those setups (ResetAssignments), and callers can then add,
 * remove, move, pack and unpack entries. AssignChannels then works in a fixed order: it validates
 * the assignments, resolves each one to a concrete unit and renames that unit throughout the
 * setups, and rewrites the setups to match each assignment's output function and mode. Last, it
 * switches the monitors and ADCs for pulsed or non-pulsed operation. The assignment list, the
 * function and the optional data symbol definition are the state that every step reads and
 * changes.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest {

	public
	class IvSweepChannelDefinition :
		Setup,
		IIvSweepChannelDefinition, IScript, IPackable {

		/// <summary>
		/// Script function whose Port, Bias, Sweep, Monitor, Pulse, Spgu and Adc setups are both
		/// the source of the assignments and the target of deployment. It is replaced only by
		/// Define, and a copy made by the copy constructor shares it with its source.
		/// </summary>
		private IvSweepScriptFunction function;
		/// <summary>
		/// Holds IvSweepChannelAssignment objects (SMU or SPGU subtypes) in channel order. After
		/// Deploy, index i here matches index i of the port and bias sequences.
		/// </summary>
		private ArrayList assignments;
		/// <summary>
		/// Kept associated with the current function's Sweep and Monitor. AssertChannelUniqueness
		/// reads its custom names.
		/// </summary>
		private OptionalDataSymbolDefinition optDataSymDef;

		public
		IvSweepChannelDefinition(ISetupContext context, IvSweepScriptFunction function) :
			base(context) {

			// The rest of the constructor reads function.Sweep, Monitor and Port, so a null
			// function is rejected before anything is built.
			Throw.ForNull(function);

			this.function = function;
			assignments = new ArrayList();
			optDataSymDef = new OptionalDataSymbolDefinition(
				this.function.Sweep,
				this.function.Monitor);

			// Runs last because it needs both the function and the empty list to be in place; it
			// fills the list from the function's current setups.
			ResetAssignments();

		}

		/// <summary>
		/// Copy constructor used by Clone. The assignments and the symbol definition are
		/// deep-copied, while the function stays shared with the source.
		/// </summary>
		protected
		IvSweepChannelDefinition(IvSweepChannelDefinition x) :
			base(x) {

			function = x.function;
			assignments = new ArrayList();
			for (int i = 0; i < x.assignments.Count; i++) {
				IvSweepChannelAssignment a =
					((IvSweepChannelAssignment)x.assignments[i]).Clone() as IvSweepChannelAssignment;
				IvSweepSmuChannelAssignment smuCst = a as IvSweepSmuChannelAssignment;
				// A cloned assignment would still query units through the source object, so its
				// query delegate is rebound here to this instance's GetConcreteSmus.
				if (smuCst != null)
					smuCst.SetSmuQuery(
						new IvSweepSmuChannelAssignment.SmuQuery(GetConcreteSmus)
					);
				IvSweepSpguChannelAssignment spguCst = a as IvSweepSpguChannelAssignment;
				// Same rebinding for SPGU assignments, so they query GetConcreteSpgus on this
				// copy.
				if (spguCst != null)
					spguCst.SetSpguQuery(
						new IvSweepSpguChannelAssignment.SpguQuery(GetConcreteSpgus)
					);
				assignments.Add(a);
			}
			optDataSymDef = x.optDataSymDef.Clone() as OptionalDataSymbolDefinition;
			// The cloned definition is re-associated with the shared function's sweep and monitor.
			optDataSymDef.Associate(function.Sweep, function.Monitor);

		}

		public
		int SmuMaxCount {
			get {
				// Upper bound checked by AddSmu. It is the size of the filtered concrete SMU list,
				// which also counts GNDU and null SMU descriptors.
				return GetConcreteSmus().Count;
			}
		}

		public
		int SmuCount {
			get {
				// Counts SMU-typed entries only. SPGU entries are counted separately by SpguCount.
				int count = 0;
				for (int i = 0; i < assignments.Count; i++)
					if (assignments[i] is IvSweepSmuChannelAssignment) count++;
				return count;
			}
		}

		public
		int SpguMaxCount {
			get {
				// Counts every SPGU descriptor in the configuration map, with no filter, unlike
				// SmuMaxCount.
				return Context.Configuration.Map.SpguDescriptors.Count;
			}
		}

		public
		int SpguCount {
			get {
				int count = 0;
				int i = 0;
				while (i < assignments.Count) {
					if (assignments[i] is IvSweepSpguChannelAssignment) count++;
					i++;
				}
				return count;
			}
		}

		public
		int Count {
			get {
				return assignments.Count;
			}
		}

		public
		OptionalDataSymbolDefinition OptDataSymDef {
			get {
				return optDataSymDef;
			}
			set {
				Throw.ForNull(value);
				(optDataSymDef = value).Associate(function.Sweep, function.Monitor);
			}
		}

		/// <summary>
		/// Explicit interface indexer that forwards to the typed indexer below.
		/// </summary>
		IIvSweepChannelAssignment IIvSweepChannelDefinition.this[int index] {
			get {
				return this[index];
			}
		}

		public
		IvSweepChannelAssignment this[int index] {
			get {
				// ArrayList throws for an out-of-range index. An entry of some other type would
				// come back as null because of the as cast.
				return assignments[index] as IvSweepChannelAssignment;
			}
		}

		public override
		object Clone() {
			return new IvSweepChannelDefinition(this);
		}

		public
		IvSweepChannelDefinition Define(IvSweepScriptFunction function) {

			// Switches to another script function. Passing the function already held keeps the
			// current assignments untouched.
			Throw.ForNull(function);

			if (function != this.function) {
				this.function = function;
				// The symbol definition is re-associated before the rebuild so that it follows the
				// new function's sweep and monitor.
				optDataSymDef.Associate(function.Sweep, function.Monitor);
				ResetAssignments();
			}
			return this;

		}

		public
		void SyncPortScripts() {
			// Pushes each assignment's state into its port script, in list order.
			for (int i = 0; i < this.Count; i++)
				this[i].SyncPortScript();
		}

		public
		void Evaluate(IScriptContext context) {
			// Script-evaluation entry point. It uses the context overload, so units are resolved
			// through the script context.
			AssignChannels(context);
		}

		public override
		void SetUp() {
			// Setup entry point. It resolves units from the assignments themselves, with no script
			// context.
			AssignChannels();
		}

		// IIvSweepChannelDefinition interface

		public
		IIvSweepChannelAssignment AddSmu() {
			// Passing null to GetIdleSmus keeps no assigned unit back, so the first idle SMU
			// becomes the new channel's unit.
			SmuDescriptorSet idle = GetIdleSmus(null);
			// The add is refused either when no unassigned SMU is left or when the SMU assignment
			// count already equals the concrete SMU count.
			if (idle.Count == 0 || SmuCount >= GetConcreteSmus().Count)
				throw new InvalidOperationException();
			IvSweepSmuChannelAssignment assignment =
				new IvSweepSmuChannelAssignment(
					function.Port.Sequence.Add(
						AdjustIvName(idle[0])) as SmuPortScript);
			// Each assignment gets a query delegate back into this object so that it can list the
			// units it may use.
			assignment.SetSmuQuery(new IvSweepSmuChannelAssignment.SmuQuery(GetConcreteSmus));
			assignments.Add(assignment);
			return assignment;
		}

		public
		IIvSweepChannelAssignment AddSpgu() {
			// SPGU counterpart of AddSmu. The limit here is the raw SPGU descriptor count from the
			// map.
			SpguDescriptorSet idle = GetIdleSpgus(null);
			if (idle.Count == 0 ||
				SpguCount >= Context.Configuration.Map.SpguDescriptors.Count)
				throw new InvalidOperationException();
			IvSweepSpguChannelAssignment assignment =
				new IvSweepSpguChannelAssignment(
					function.Port.Sequence.Add(
						AdjustIvName(idle[0])) as SpguPortScript);
			assignment.SetSpguQuery(
				new IvSweepSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
			assignments.Add(assignment);
			return assignment;
		}

		public
		void Remove(IIvSweepChannelAssignment assignment) {
			// An assignment that is not in the list is ignored without error.
			int index = assignments.IndexOf(assignment);
			if (index < 0) return;
			IvSweepChannelAssignment unitAssignment = assignments[index] as IvSweepChannelAssignment;
			assignments.RemoveAt(index);
			// The assignment's port script is also taken out of the function's port sequence, so
			// the two lists stay the same length.
			function.Port.Sequence.Remove(unitAssignment.Port);
		}

		/// <summary>
		/// Moves an assignment by step places, wrapping around both ends, and returns its new
		/// index. For example, with [A,B,C,D], moving D by 1 gives src 3 and dst 0, so the list
		/// becomes [D,A,B,C].
		/// </summary>
		public
		int Move(IIvSweepChannelAssignment assignment, int step) {

			int src = assignments.IndexOf(assignment);
			// Unlike Remove, an unknown assignment is an error here.
			if (src < 0) throw new ArgumentException();

			// The target index is computed against the full count before the removal. The largest
			// possible dst, Count-1, then simply appends after the list has shrunk by one.
			int dst = CirculateIndex(src + step);
			assignments.RemoveAt(src);
			assignments.Insert(dst, assignment);

			return dst;

		}

		// IvSweepChannelDefinition interface

		public
		void AssignChannels() {
			// The checks run before any unit is resolved, so a bad configuration throws before the
			// setups are touched.
			ThrowForNoSmuAssignment();
			VerifyModeConsistency();
			VerifyOutputFunctionConsistency();
			// Resolves and renames units first. Deploy then works on the updated descriptors, and
			// AdjustForPulse reads the final modes.
			AssignUnits();
			Deploy();
			AdjustForPulse();
		}

		public
		void AssignChannels(IScriptContext context) {
			ThrowForNoSmuAssignment();
			VerifyModeConsistency();
			VerifyOutputFunctionConsistency();
			// Identical to the overload above except that units are resolved through the script
			// context.
			AssignUnits(context);
			Deploy();
			AdjustForPulse();
		}

		// IPackable interface

		public
		void Pack(IParameterPack package) {
			Throw.ForNull(package);
			for (int i = 0; i < assignments.Count; i++) {
				// A type tag is written for each index so that Unpack can rebuild the right
				// subtype. An entry of neither subtype gets no tag but is still packed.
				if (assignments[i] is IvSweepSmuChannelAssignment)
					package.AddParameter("Channel.UnitType", i, "SMU");
				else if (assignments[i] is IvSweepSpguChannelAssignment)
					package.AddParameter("Channel.UnitType", i, "SPGU");
				(assignments[i] as IvSweepChannelAssignment).Pack(package, i);
			}
			// The optional data symbol settings are packed after all the channels.
			optDataSymDef.Pack(package);
		}

		public
		void Unpack(IParameterPack package) {

			Throw.ForNull(package);

			// The number of channels to rebuild is the number of indices found for the
			// "Channel.Unit" parameter.
			int[] indexor = package.Parameters.IndicesOf("Channel.Unit");

			PortScriptSequence sequence = function.Port.Sequence;
			// The port sequence and the assignment list are both cleared, so unpacking replaces
			// the current channels instead of adding to them.
			sequence.Clear();
			assignments.Clear();
			for (int i = 0; i < indexor.Length; i++) {
				string unitType = string.Empty;
				Parameter param = package.Parameters["Channel.UnitType", i];
				if (param != null)
					param.GetValue(ref unitType);
				if (unitType == "SMU") {
					SmuPortScript port =
						sequence.Add(
							CreateSmuDescriptor(i)) as SmuPortScript;
					IvSweepSmuChannelAssignment assignment =
						new IvSweepSmuChannelAssignment(port).Unpack(package, i)
						as IvSweepSmuChannelAssignment;
					assignment.SetSmuQuery(new IvSweepSmuChannelAssignment.SmuQuery(GetConcreteSmus));
					assignments.Add(assignment);
				} else if (unitType == "SPGU") {
					SpguPortScript port =
						sequence.Add(
							CreateSpguDescriptor(i)) as SpguPortScript;
					IvSweepSpguChannelAssignment assignment =
						new IvSweepSpguChannelAssignment(port).Unpack(package, i)
						as IvSweepSpguChannelAssignment;
					assignment.SetSpguQuery(new IvSweepSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
					assignments.Add(assignment);
				} else {
					// Fallback for a missing or unknown unit type, built exactly like the SMU
					// branch.
					SmuPortScript port =
						sequence.Add(
							CreateSmuDescriptor(i)) as SmuPortScript;
					IvSweepSmuChannelAssignment assignment =
						new IvSweepSmuChannelAssignment(port).Unpack(package, i)
						as IvSweepSmuChannelAssignment;
					assignment.SetSmuQuery(new IvSweepSmuChannelAssignment.SmuQuery(GetConcreteSmus));
					assignments.Add(assignment);
				}
			}

			// The symbol definition is unpacked last, after the channels it refers to exist.
			optDataSymDef.Unpack(package);

		}

		/// <summary>
		/// Clears the new unit's IName or VName when another assignment with a different unit
		/// already uses the same name, so the added channel does not repeat a datum name. The
		/// descriptor is changed in place and also returned.
		/// </summary>
		private
		SmuDescriptor AdjustIvName(SmuDescriptor unit) {

			for (int i = 0; i < assignments.Count; i++) {
				IvSweepChannelAssignment assignment = assignments[i] as IvSweepChannelAssignment;
				if (assignment == null) continue;
				// A unit is never compared with its own assignment, so it does not clear its own
				// names.
				if (assignment.Unit.Equals(unit))
					continue;
				if (unit.IName == assignment.IName)
					unit.IName = null;
				if (unit.VName == assignment.VName)
					unit.VName = null;
			}

			return unit;

		}

		/// <summary>
		/// SPGU version of the name check, which only compares the V name.
		/// </summary>
		private
		SpguDescriptor AdjustIvName(SpguDescriptor unit) {

			for (int i = 0; i < assignments.Count; i++) {
				IvSweepChannelAssignment assignment = assignments[i] as IvSweepChannelAssignment;
				if (assignment == null) continue;
				if (assignment.Unit.Equals(unit))
					continue;
				if (unit.VName == assignment.VName)
					unit.VName = null;
			}

			return unit;

		}

		private
		void RecallUnits() {
			// Used to roll back unit evaluation when the context-based checks throw.
			foreach (IvSweepChannelAssignment assignment in assignments)
				assignment.RecallUnit();
		}

		/// <summary>
		/// The order matters. Bias channels are marked first and the sweep channels after them, so
		/// a unit that also carries a sweep has its function and mode overwritten. The primary
		/// sweep runs last, so it wins over every earlier marking of the same unit.
		/// </summary>
		private
		void ResetAssignments() {
			BuildAssignments();
			AssignBiasChannels();
			AssignSecondarySweepChannel();
			AssignSynchronousSweepChannel();
			AssignPrimarySweepChannel();
		}

		private
		void BuildAssignments() {
			// Rebuilds one assignment for each SMU or SPGU port script in port order. Port scripts
			// of any other type get no assignment.
			assignments.Clear();
			PortSetupSequence sequence = function.Port.Sequence;
			for (int i = 0; i < sequence.Count; i++) {
				SmuPortScript smuPort = sequence[i] as SmuPortScript;
				IvSweepSmuChannelAssignment smuAssignment;
				if (smuPort != null) {
					smuAssignment = new IvSweepSmuChannelAssignment(smuPort);
					smuAssignment.SetSmuQuery(new IvSweepSmuChannelAssignment.SmuQuery(GetConcreteSmus));
					assignments.Add(smuAssignment);
				}
				SpguPortScript spguPort = sequence[i] as SpguPortScript;
				if (spguPort != null) {
					IvSweepSpguChannelAssignment spguAssignment =
						new IvSweepSpguChannelAssignment(spguPort);
					spguAssignment.SetSpguQuery(new IvSweepSpguChannelAssignment.SpguQuery(GetConcreteSpgus));
					assignments.Add(spguAssignment);
				}
			}
		}

		private
		void AssignBiasChannels() {

			BiasSetupSequence sequence = function.Bias.Sequence;
			for (int i = 0; i < sequence.Count; i++) {
				SmuIvBiasSetup smuBias = sequence[i] as SmuIvBiasSetup;
				IvSweepSmuChannelAssignment smuAssignment;
				if (smuBias != null) {
					// A bias whose unit has no assignment is skipped.
					smuAssignment = FindSmuAssignmentFor(smuBias.Bias.SmuDscr);
					if (smuAssignment == null) continue;
					smuAssignment.Function = IvSweepSmuChannelAssignment.OutputFunction.Constant;
					if (smuBias.InCommonMode) {
						smuAssignment.Mode = IvSweepSmuChannelAssignment.OpMode.Common;
						continue;
					}
					// The mode comes from whichever of IBias or VBias is the selected bias,
					// together with its Pulsed flag. A selection that matches neither one throws.
					if (smuBias.Bias == smuBias.IBias) {
						smuAssignment.Mode = smuBias.IBias.Pulsed ?
							IvSweepSmuChannelAssignment.OpMode.IPulse :
							IvSweepSmuChannelAssignment.OpMode.I;
					} else if (smuBias.Bias == smuBias.VBias) {
						smuAssignment.Mode = smuBias.VBias.Pulsed ?
							IvSweepSmuChannelAssignment.OpMode.VPulse :
							IvSweepSmuChannelAssignment.OpMode.V;
					} else {
						throw new InvalidOperationException();
					}
					continue;
				}
				SpguVBiasSetup spguBias = sequence[i] as SpguVBiasSetup;
				if (spguBias != null) {
					IvSweepSpguChannelAssignment spguAssignment =
						FindSpguAssignmentFor(spguBias.Bias.SpguDscr);
					if (spguAssignment == null) continue;
					// The SPGU mode comes from which bias is selected, pulse or arbitrary
					// waveform. Any other selection throws.
					if (spguBias.Bias == spguBias.PulseBias)
						spguAssignment.Mode = IvSweepSpguChannelAssignment.OpMode.VPulse;
					else if (spguBias.Bias == spguBias.AlwgBias)
						spguAssignment.Mode = IvSweepSpguChannelAssignment.OpMode.VAlwg;
					else
						throw new InvalidOperationException();
					continue;
				}
			}

		}

		private
		void AssignSecondarySweepChannel() {

			SecondaryIvSweepSetup secSetup = function.Sweep.Secondary;

			// A disabled secondary sweep leaves its unit's marking unchanged.
			if (!secSetup.Sweep.Enabled) return;

			IvSweepSmuChannelAssignment assignment =
				FindSmuAssignmentFor(secSetup.Sweep.SmuDscr);
			if (assignment == null) return;
			assignment.Function = IvSweepSmuChannelAssignment.OutputFunction.SecondarySweep;
			if (secSetup.Sweep == secSetup.ISweep) {
				assignment.Mode = secSetup.ISweep.Pulsed ?
					IvSweepSmuChannelAssignment.OpMode.IPulse :
					IvSweepSmuChannelAssignment.OpMode.I;
			} else if (secSetup.Sweep == secSetup.VSweep) {
				assignment.Mode = secSetup.VSweep.Pulsed ?
					IvSweepSmuChannelAssignment.OpMode.VPulse :
					IvSweepSmuChannelAssignment.OpMode.V;
			} else {
				throw new InvalidOperationException();
			}

		}

		private
		void AssignSynchronousSweepChannel() {

			PrimaryIvSweepSetup priSetup = function.Sweep.Primary;

			// Runs only when the primary sweep has its synchronous output enabled.
			if (!priSetup.Sweep.Synchronous.Enabled) return;

			IvSweepSmuChannelAssignment assignment =
				FindSmuAssignmentFor(priSetup.Sweep.Synchronous.SmuDscr);
			if (assignment == null) return;
			assignment.Function = IvSweepSmuChannelAssignment.OutputFunction.SynchronousSweep;
			if (priSetup.Sweep == priSetup.ISweep) {
				assignment.Mode = priSetup.ISweep.SynchronousPulsed ?
					IvSweepSmuChannelAssignment.OpMode.IPulse :
					IvSweepSmuChannelAssignment.OpMode.I;
			} else if (priSetup.Sweep == priSetup.VSweep) {
				assignment.Mode = priSetup.VSweep.SynchronousPulsed ?
					IvSweepSmuChannelAssignment.OpMode.VPulse :
					IvSweepSmuChannelAssignment.OpMode.V;
			} else {
				throw new InvalidOperationException();
			}

		}

		private
		void AssignPrimarySweepChannel() {

			PrimaryIvSweepSetup priSetup = function.Sweep.Primary;

			// The primary sweep is always considered and has no Enabled check. Only a missing
			// assignment for its unit skips it.
			IvSweepSmuChannelAssignment assignment =
				FindSmuAssignmentFor(priSetup.Sweep.SmuDscr);
			if (assignment == null) return;
			assignment.Function = IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep;
			if (priSetup.Sweep == priSetup.ISweep) {
				// Pulsing for the primary channel comes from the PrimaryPulsed flag of the
				// selected sweep.
				assignment.Mode = priSetup.ISweep.PrimaryPulsed ?
					IvSweepSmuChannelAssignment.OpMode.IPulse :
					IvSweepSmuChannelAssignment.OpMode.I;
			} else if (priSetup.Sweep == priSetup.VSweep) {
				assignment.Mode = priSetup.VSweep.PrimaryPulsed ?
					IvSweepSmuChannelAssignment.OpMode.VPulse :
					IvSweepSmuChannelAssignment.OpMode.V;
			} else {
				throw new InvalidOperationException();
			}

		}

		/// <summary>
		/// Throws NoSmuAssignedException unless at least one SMU assignment exists, even when SPGU
		/// channels are present.
		/// </summary>
		private
		void ThrowForNoSmuAssignment() {
			for (int i = 0; i < assignments.Count; i++) {
				if (assignments[i] is IvSweepSmuChannelAssignment)
					return;
			}
			throw new NoSmuAssignedException();
		}

		private
		void VerifyModeConsistency() {
			VerifySpguChannelsModeConsistency();
		}

		private
		void VerifySpguChannelsModeConsistency() {
			// The first SPGU mode found becomes the reference, and every later SPGU must equal it.
			// With no SPGU entries, nothing is checked.
			IDescriptor mode = null;
			foreach (IvSweepChannelAssignment assignment in assignments) {
				IvSweepSpguChannelAssignment spguAssignment =
					assignment as IvSweepSpguChannelAssignment;
				if (spguAssignment != null) {
					if (mode == null) {
						mode = spguAssignment.Mode;
					} else {
						if (!spguAssignment.Mode.Equals(mode))
							throw new SpguModeInconsistencyException();
					}
				}
			}
		}

		private
		void VerifyOutputFunctionConsistency() {
			// A primary sweep channel must exist, and each of the three sweep functions may be
			// held by at most one SMU. After that come the pulse-uniqueness check and the
			// synchronous-mode family check.
			VerifyPrimarySweepAssigned();
			VerifyOutputFunctionUniqueness(
				IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
			VerifyOutputFunctionUniqueness(
				IvSweepSmuChannelAssignment.OutputFunction.SecondarySweep);
			VerifyOutputFunctionUniqueness(
				IvSweepSmuChannelAssignment.OutputFunction.SynchronousSweep);
			VerifySmuPulseModeUniqueness();
			VerifySynchronousSweepMode();
		}

		private
		void VerifyPrimarySweepAssigned() {
			foreach (IvSweepChannelAssignment assignment in assignments) {
				IvSweepSmuChannelAssignment smuAssignment =
					assignment as IvSweepSmuChannelAssignment;
				if (smuAssignment != null &&
					smuAssignment.Function.Equals(
					IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep)) {
					return;
				}
			}
			// Reached only when no SMU assignment carries the PrimarySweep function.
			throw new MandatoryOutputFunctionException(
				IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
		}

		private
		void VerifyOutputFunctionUniqueness(IDescriptor function) {
			// Holds the index of the first SMU with this function. A second match throws, naming
			// both units.
			int index = -1;
			for (int i = 0; i < assignments.Count; i++) {
				IvSweepSmuChannelAssignment assignment =
					assignments[i] as IvSweepSmuChannelAssignment;
				if (assignment != null) {
					if (assignment.Function.Equals(function)) {
						if (index < 0)
							index = i;
						else
							throw new SoleOutputFunctionException(
								function,
								((IvSweepSmuChannelAssignment)assignments[index]).Unit,
								((IvSweepSmuChannelAssignment)assignments[i]).Unit);
					}
				}
			}
		}

		private
		void VerifySynchronousSweepMode() {
			IvSweepSmuChannelAssignment primaryAssignment =
				FindSmuAssignmentForFunction(
					IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
			IvSweepSmuChannelAssignment syncAssignment =
				FindSmuAssignmentForFunction(
					IvSweepSmuChannelAssignment.OutputFunction.SynchronousSweep);
			if (primaryAssignment == null || syncAssignment == null)
				return;
			// When the primary mode is in OpMode.ISet, the synchronous mode must be in ISet too.
			// The VSet test below applies the same rule to voltage modes.
			if (IvSweepSmuChannelAssignment.OpMode.ISet.IndexOf(primaryAssignment.Mode) >= 0 &&
				IvSweepSmuChannelAssignment.OpMode.ISet.IndexOf(syncAssignment.Mode) < 0)
				throw new SyncSweepModeException();
			if (IvSweepSmuChannelAssignment.OpMode.VSet.IndexOf(primaryAssignment.Mode) >= 0 &&
				IvSweepSmuChannelAssignment.OpMode.VSet.IndexOf(syncAssignment.Mode) < 0)
				throw new SyncSweepModeException();
		}

		private
		void VerifySmuPulseModeUniqueness() {
			// At most one SMU may use a mode in OpMode.PulseSet. The exception names the first and
			// the second SMU found.
			int index = -1;
			for (int i = 0; i < assignments.Count; i++) {
				IvSweepSmuChannelAssignment assignment =
					assignments[i] as IvSweepSmuChannelAssignment;
				if (assignment != null) {
					if (IvSweepSmuChannelAssignment.OpMode.PulseSet.IndexOf(
						assignment.Mode) >= 0) {
						if (index < 0) {
							index = i;
						} else {
							throw new SoleSmuPulseModeException(
								((IvSweepSmuChannelAssignment)assignments[index]).SmuUnit,
								((IvSweepSmuChannelAssignment)assignments[i]).SmuUnit);
						}
					}
				}
			}
		}

		private
		void AssignUnits() {

			// Each assignment is verified and symbolized before the list-wide uniqueness and
			// consistency checks run.
			foreach (IvSweepChannelAssignment assignment in assignments) {
				assignment.Verify();
				assignment.SymbolizeUnit();
			}

			AssertChannelUniqueness();
			AssertChannelConsistency();

			ResourceDescriptor oldUnit;
			Hashtable updates;

			// Maps each port's descriptor before syncing to its descriptor after syncing, for
			// ports whose unit changed. For example, if a port moves from unit A to unit B, the
			// map holds A→B, and UpdateUnitAssignments then rewrites every A in the sweep, bias,
			// monitor and SPGU setups to B.
			updates = new Hashtable();
			foreach (IvSweepChannelAssignment assignment in assignments) {
				oldUnit = assignment.Port.ResDscr;
				assignment.SyncPortScript();
				if (!assignment.Port.ResDscr.Equals(oldUnit)) {
					updates[oldUnit] = assignment.Port.ResDscr;
				}
			}
			UpdateUnitAssignments(updates);

		}

		private
		void AssignUnits(IScriptContext context) {

			foreach (IvSweepChannelAssignment assignment in assignments) {
				assignment.Verify();
				// Each unit resolved from the context must be one of the descriptors listed in
				// ResDscrsInCtxt, or the call throws.
				ResourceDescriptor result = assignment.TestUnit(context);
				if (ResDscrsInCtxt.IndexOf(result) < 0) {
					throw new InvalidResourceDescriptorException(result);
				}
			}
			foreach (IvSweepChannelAssignment assignment in assignments) {
				// Evaluation only starts after every assignment has passed the test above.
				assignment.EvaluateUnit(context);
			}

			try {
				AssertChannelUniqueness();
				AssertChannelConsistency();
			} catch (NlsException) {
				// A failed check rolls every assignment back through RecallUnit and then rethrows
				// the same exception.
				RecallUnits();
				throw;
			}

			Hashtable updates;
			updates = new Hashtable();
			foreach (IvSweepChannelAssignment assignment in assignments) {
				ResourceDescriptor oldUnit = assignment.Port.ResDscr;
				assignment.SyncPortScript();
				if (!assignment.Port.ResDscr.Equals(oldUnit)) {
					updates[oldUnit] = assignment.Port.ResDscr;
				}
			}
			UpdateUnitAssignments(updates);

		}

		private
		void AssertChannelUniqueness() {

			// The custom symbol names are fetched once and checked against every assignment.
			string[] customNames = optDataSymDef.Verify();

			for (int i = 0; i < assignments.Count; i++) {
				IvSweepChannelAssignment assignment =
					(IvSweepChannelAssignment)assignments[i];
				// Compares each pair only once (j > i). Both a shared unit and a clash of datum
				// names between two channels throw.
				for (int j = i + 1; j < assignments.Count; j++) {
					IvSweepChannelAssignment peer =
						(IvSweepChannelAssignment)assignments[j];
					if (peer.Unit.Equals(assignment.Unit)) {
						throw new DuplicateChannelUnitException(assignment.Unit.Name);
					}
					assignment.AssertNoDatumNameConfliction(peer);
				}
				assignment.AssertNoDatumNameConfliction(customNames);
			}

		}

		private
		void AssertChannelConsistency() {
			foreach (IvSweepChannelAssignment assignment in assignments) {
				assignment.VerifyConsistency();
			}
		}

		private
		void UpdateUnitAssignments(Hashtable updates) {
			// Renames are applied to the sweeps, then the bias setups, then the monitors, then the
			// SPGU setups, using the same old→new map for each.
			UpdateSweepUnitAssignments(updates);
			UpdateBiasUnitAssignments(updates);
			UpdateMonitorUnitAssignments(updates);
			UpdateSpguUnitAssignments(updates);
		}

		private
		void UpdateSweepUnitAssignments(Hashtable updates) {
			PrimaryIvSweepSetup priSetup = function.Sweep.Primary;
			SecondaryIvSweepSetup secSetup = function.Sweep.Secondary;
			if (updates.ContainsKey(priSetup.ISweep.SmuDscr)) {
				priSetup.ISweep.SmuDscr = updates[priSetup.ISweep.SmuDscr] as SmuDescriptor;
			}
			if (updates.ContainsKey(priSetup.VSweep.SmuDscr)) {
				priSetup.VSweep.SmuDscr = updates[priSetup.VSweep.SmuDscr] as SmuDescriptor;
			}
			if (updates.ContainsKey(priSetup.ISweep.Synchronous.SmuDscr)) {
				priSetup.ISweep.Synchronous.SmuDscr =
					updates[priSetup.ISweep.Synchronous.SmuDscr] as SmuDescriptor;
			}
			if (updates.ContainsKey(priSetup.VSweep.Synchronous.SmuDscr)) {
				priSetup.VSweep.Synchronous.SmuDscr =
					updates[priSetup.VSweep.Synchronous.SmuDscr] as SmuDescriptor;
			}
			if (updates.ContainsKey(secSetup.ISweep.SmuDscr)) {
				secSetup.ISweep.SmuDscr = updates[secSetup.ISweep.SmuDscr] as SmuDescriptor;
			}
			if (updates.ContainsKey(secSetup.VSweep.SmuDscr)) {
				secSetup.VSweep.SmuDscr = updates[secSetup.VSweep.SmuDscr] as SmuDescriptor;
			}
		}

		private
		void UpdateBiasUnitAssignments(Hashtable updates) {
			BiasSetupSequence sequence = function.Bias.Sequence;
			for (int i = 0; i < sequence.Count; i++) {
				ChannelUnitBiasSetup setup = sequence[i];
				if (setup != null) {
					// First pass: rewrites each renamed descriptor.
					if (updates.ContainsKey(setup.ResDscr)) {
						setup.ResDscr = updates[setup.ResDscr] as ResourceDescriptor;
					}
				}
			}
			// Second pass: two renames can leave two bias entries on the same unit, so later
			// entries that share a descriptor with an earlier one are removed and the earlier one
			// is kept.
			for (int i = 0; i < sequence.Count; i++) {
				ChannelUnitBiasSetup setup = sequence[i];
				if (setup != null) {
					for (int j = i + 1; j < sequence.Count; j++) {
						ChannelUnitBiasSetup peer = sequence[j];
						if (peer != null) {
							if (peer.ResDscr.Equals(setup.ResDscr)) {
								sequence.Remove(peer);
							}
						}
					}
				}
			}
		}

		private
		void UpdateMonitorUnitAssignments(Hashtable updates) {
			MonitorSetupSequence sequence = function.Monitor.Sequence;
			for (int i = 0; i < sequence.Count; i++) {
				SmuIvMonitorSetup setup = sequence[i] as SmuIvMonitorSetup;
				if (setup != null) {
					if (updates.ContainsKey(setup.SmuDscr)) {
						setup.SmuDscr = updates[setup.SmuDscr] as SmuDescriptor;
					}
				}
			}
			// The monitors are deduplicated the same way as the bias entries, and the first entry
			// for a unit is kept.
			for (int i = 0; i < sequence.Count; i++) {
				SmuIvMonitorSetup setup = sequence[i] as SmuIvMonitorSetup;
				if (setup != null) {
					for (int j = i + 1; j < sequence.Count; j++) {
						SmuIvMonitorSetup peer = sequence[j] as SmuIvMonitorSetup;
						if (peer != null) {
							if (peer.SmuDscr.Equals(setup.SmuDscr)) {
								sequence.Remove(peer);
							}
						}
					}
				}
			}
		}

		private
		void UpdateSpguUnitAssignments(Hashtable updates) {
			SpguLoadSetupSequence sequence1 = function.Spgu.Load.Sequence;
			int i, j;
			SpguLoadSetup setup1;
			for (i = 0; i < sequence1.Count; i++) {
				setup1 = sequence1[i];
				if (setup1 != null) {
					if (updates.ContainsKey(setup1.SpguDscr)) {
						setup1.SpguDscr = updates[setup1.SpguDscr] as SpguDescriptor;
					}
				}
			}
			SpguLoadSetup setup2;
			// Load setups are deduplicated by SPGU descriptor after renaming, and the first entry
			// is kept.
			for (i = 0; i < sequence1.Count; i++) {
				setup1 = sequence1[i];
				if (setup1 != null) {
					for (j = i + 1; j < sequence1.Count; j++) {
						setup2 = sequence1[j];
						if (setup2 != null) {
							if (setup2.SpguDscr.Equals(setup1.SpguDscr)) {
								sequence1.Remove(setup2);
							}
						}
					}
				}
			}

			SpguPulseSetupSequence sequence2 = function.Spgu.Pulse.Sequence;
			int k;
			SpguPulseSetup setup3;
			for (k = 0; k < sequence2.Count; k++) {
				setup3 = sequence2[k];
				if (setup3 != null) {
					if (updates.ContainsKey(setup3.SpguDscr)) {
						setup3.SpguDscr = updates[setup3.SpguDscr] as SpguDescriptor;
					}
				}
			}
			int l, m;
			SpguPulseSetup setup4;
			// Pulse setups go through the same rename-then-deduplicate steps as the load setups.
			for (l = 0; l < sequence2.Count; l++) {
				setup4 = sequence2[l];
				if (setup4 != null) {
					for (m = l + 1; m < sequence2.Count; m++) {
						setup3 = sequence2[m];
						if (setup3 != null) {
							if (setup3.SpguDscr.Equals(setup4.SpguDscr)) {
								sequence2.Remove(setup3);
							}
						}
					}
				}
			}

			IAlwgPatternSequenceList sequence3 = function.Spgu.Alwg.Waveform.PatternSequenceList;
			// Pattern sequences are renamed with Rename instead of by assignment. For example,
			// with updates {S1→S2} and entries for both S1 and S2, the existing S2 entry is
			// removed because S2 is not itself being renamed, and S1's entry then becomes S2. If
			// S2 were also renamed, its entry would be kept.
			for (int index = sequence3.Count - 1; index >= 0; index--) {
				IResourceDescriptor pre = sequence3[index].Channel;
				if (updates.ContainsKey(pre)) {
					SpguDescriptor post = updates[pre] as SpguDescriptor;
					int sharedIndex = sequence3.IndexOf(post);
					if (sharedIndex >= 0 && !updates.ContainsKey(post)) {
						sequence3.RemoveAt(sharedIndex);
					}
					sequence3.Rename(pre, post);
				}
			}
		}

		private
		void Deploy() {
			// The sequences are aligned first and the shared pulse setup is disabled. The three
			// sweeps are deployed next and the bias channels last, and each step can select the
			// shared pulse setup again.
			SecureSetupSequences();
			ClearPulseAssignment();
			DeployPrimarySweepChannel();
			DeploySynchronousSweepChannel();
			DeploySecondarySweepChannel();
			DeployBiasChannels();
		}

		private
		void SecureSetupSequences() {

			PortSetupSequence portSeq = function.Port.Sequence;
			BiasSetupSequence biasSeq = function.Bias.Sequence;
			MonitorSetupSequence monSeq = function.Monitor.Sequence;

			// Makes the port and bias entry at index i belong to assignment i, inserting missing
			// entries and moving misplaced ones. The monitors only gain missing SMU entries; their
			// order is not enforced.
			for (int i = 0; i < assignments.Count; i++) {
				IvSweepChannelAssignment assignment =
					(IvSweepChannelAssignment)assignments[i];
				ResourceDescriptor unit = assignment.Unit;
				int index = portSeq.IndexOf(unit);
				if (index < 0) portSeq.Insert(i, unit);
				else if (index != i) portSeq.Move(index, i);
				// The port script takes the assignment's unit script, so the unit expression
				// follows the assignment.
				if (unit is SmuDescriptor)
					((SmuPortScript)portSeq[i]).SmuDscrScript = assignment.UnitScript;
				if (unit is SpguDescriptor)
					((SpguPortScript)portSeq[i]).SpguDscrScript = assignment.UnitScript;
				index = biasSeq.IndexOf(unit);
				if (index < 0) biasSeq.Insert(i, unit);
				else if (index != i) biasSeq.Move(index, i);
				if (assignment is IvSweepSmuChannelAssignment) {
					index = monSeq.IndexOf(unit);
					if (index < 0) monSeq.Add(unit);
				}
			}

			// Entries past the assignment count are left over from removed channels and are
			// trimmed. For example, three port entries with two assignments gives RemoveRange(2,
			// 1).
			if (portSeq.Count > assignments.Count) {
				portSeq.RemoveRange(
					assignments.Count, portSeq.Count - assignments.Count);
			}
			if (biasSeq.Count > assignments.Count) {
				biasSeq.RemoveRange(
					assignments.Count, biasSeq.Count - assignments.Count);
			}
			int n = 0;
			// Removes monitors for units without an SMU assignment. n advances only when nothing
			// is removed, because RemoveAt shifts the next entry into place n.
			while (n < monSeq.Count) {
				if (FindSmuAssignmentFor(monSeq[n].ResDscr) == null)
					monSeq.RemoveAt(n);
				else
					n++;
			}

		}

		private
		void ClearPulseAssignment() {
			// The pulse setup is disabled before any deployment, so it stays active only if a
			// pulsed channel is deployed below.
			function.Pulse.Disable();
		}

		private
		void DeployPrimarySweepChannel() {
			IvSweepSmuChannelAssignment priAssignment = FindSmuAssignmentForFunction(
				IvSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
			if (priAssignment == null) return;
			SmuDescriptor smu = priAssignment.SmuUnit;
			// Dispatches on the primary channel's mode. Common mode and any other mode outside the
			// four listed throw.
			if (priAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.I)) {
				DeployPrimaryIStaircaseSweepChannel(smu);
			} else if (priAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.IPulse)) {
				DeployPrimaryIPulseSweepChannel(smu);
			} else if (priAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.V)) {
				DeployPrimaryVStaircaseSweepChannel(smu);
			} else if (priAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.VPulse)) {
				DeployPrimaryVPulseSweepChannel(smu);
			} else {
				throw new InvalidOperationException();
			}
		}

		private
		void DeployPrimaryIStaircaseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			// The sweep changes are made while the setup holds a virtual descriptor from
			// CreateOmnipotent. The finally block puts the real SMU back even if one of the
			// setters throws.
			pri.ISweep.SmuDscr = CreateOmnipotent();
			try {
				pri.Sweep = pri.ISweep;
				pri.ISweep.PrimaryPulsed = false;
			} finally {
				pri.ISweep.SmuDscr = smu;
			}
			// A bias entry for the same SMU is then tied to the sweep, and the SMU's monitor is
			// switched to measure voltage while it forces current.
			AdjustBiasToPrimaryISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeployPrimaryIPulseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			SmuIvPulseSetup pul = function.Pulse;
			// The sweep and the current-pulse setup both hold the virtual descriptor while the
			// pulse is selected and associated, and both get the real SMU back afterwards.
			pri.ISweep.SmuDscr = pul.IPulse.SmuDscr = CreateOmnipotent();
			try {
				pri.Sweep = pri.ISweep;
				pri.ISweep.PrimaryPulsed = true;
				pul.Pulse = pul.IPulse;
				pri.ISweep.Associate(pul.IPulse);
			} finally {
				pri.ISweep.SmuDscr = pul.IPulse.SmuDscr = smu;
			}
			AdjustBiasToPrimaryISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeployPrimaryVStaircaseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			pri.VSweep.SmuDscr = CreateOmnipotent();
			try {
				pri.Sweep = pri.VSweep;
				pri.VSweep.PrimaryPulsed = false;
			} finally {
				pri.VSweep.SmuDscr = smu;
			}
			AdjustBiasToPrimaryVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void DeployPrimaryVPulseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			SmuIvPulseSetup pul = function.Pulse;
			pri.VSweep.SmuDscr = pul.VPulse.SmuDscr = CreateOmnipotent();
			try {
				pri.Sweep = pri.VSweep;
				pri.VSweep.PrimaryPulsed = true;
				pul.Pulse = pul.VPulse;
				pri.VSweep.Associate(pul.VPulse);
			} finally {
				pri.VSweep.SmuDscr = pul.VPulse.SmuDscr = smu;
			}
			AdjustBiasToPrimaryVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void AdjustBiasToPrimaryISweep() {
			SmuPrimaryISweepScript sweep = function.Sweep.Primary.ISweep;
			// Finds the bias entry of the sweep's SMU. This runs after the finally block, so
			// sweep.SmuDscr is the real unit again.
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					// The bias gets the sweep's real descriptor back, whether or not the changes
					// above succeed.
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void AdjustBiasToPrimaryVSweep() {
			SmuPrimaryVSweepScript sweep = function.Sweep.Primary.VSweep;
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void DeploySynchronousSweepChannel() {

			IvSweepSmuChannelAssignment syncAssignment = FindSmuAssignmentForFunction(
				IvSweepSmuChannelAssignment.OutputFunction.SynchronousSweep);

			// Without a synchronous channel, the primary sweep's synchronous output is cleared.
			if (syncAssignment == null) {
				function.Sweep.Primary.Sweep.ClearSynchronous();
				return;
			}
			SmuDescriptor smu = syncAssignment.SmuUnit;
			if (syncAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.I)) {
				DeploySynchronousIStaircaseSweepChannel(smu);
			} else if (syncAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.IPulse)) {
				DeploySynchronousIPulseSweepChannel(smu);
			} else if (syncAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.V)) {
				DeploySynchronousVStaircaseSweepChannel(smu);
			} else if (syncAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.VPulse)) {
				DeploySynchronousVPulseSweepChannel(smu);
			} else {
				throw new InvalidOperationException();
			}

		}

		private
		void DeploySynchronousIStaircaseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			pri.ISweep.Synchronous.SmuDscr = CreateOmnipotent();
			try {
				pri.ISweep.Synchronous.Enabled = true;
				pri.ISweep.SynchronousPulsed = false;
			} finally {
				pri.ISweep.Synchronous.SmuDscr = smu;
			}
			AdjustBiasToSynchronousISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeploySynchronousIPulseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			SmuIvPulseSetup pul = function.Pulse;
			pri.ISweep.Synchronous.SmuDscr = pul.IPulse.SmuDscr = CreateOmnipotent();
			try {
				pri.ISweep.Synchronous.Enabled = true;
				pri.ISweep.SynchronousPulsed = true;
				pul.Pulse = pul.IPulse;
				// The pulse is associated with the primary ISweep and not with its Synchronous
				// part.
				pri.ISweep.Associate(pul.IPulse);
			} finally {
				pri.ISweep.Synchronous.SmuDscr = pul.IPulse.SmuDscr = smu;
			}
			AdjustBiasToSynchronousISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeploySynchronousVStaircaseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			pri.VSweep.Synchronous.SmuDscr = CreateOmnipotent();
			try {
				pri.VSweep.Synchronous.Enabled = true;
				pri.VSweep.SynchronousPulsed = false;
			} finally {
				pri.VSweep.Synchronous.SmuDscr = smu;
			}
			AdjustBiasToSynchronousVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void DeploySynchronousVPulseSweepChannel(SmuDescriptor smu) {
			PrimaryIvSweepScript pri = function.Sweep.Primary;
			SmuIvPulseSetup pul = function.Pulse;
			pri.VSweep.Synchronous.SmuDscr = pul.VPulse.SmuDscr = CreateOmnipotent();
			try {
				pri.VSweep.Synchronous.Enabled = true;
				pri.VSweep.SynchronousPulsed = true;
				pul.Pulse = pul.VPulse;
				pri.VSweep.Associate(pul.VPulse);
			} finally {
				pri.VSweep.Synchronous.SmuDscr = pul.VPulse.SmuDscr = smu;
			}
			AdjustBiasToSynchronousVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void AdjustBiasToSynchronousISweep() {
			SmuSynchronousISweepScript sweep = function.Sweep.Primary.ISweep.Synchronous;
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void AdjustBiasToSynchronousVSweep() {
			SmuSynchronousVSweepScript sweep = function.Sweep.Primary.VSweep.Synchronous;
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void DeploySecondarySweepChannel() {

			IvSweepSmuChannelAssignment secAssignment = FindSmuAssignmentForFunction(
				IvSweepSmuChannelAssignment.OutputFunction.SecondarySweep);

			// Without a secondary channel, the secondary sweep is disabled altogether.
			if (secAssignment == null) {
				function.Sweep.Secondary.Disable();
				return;
			}
			SmuDescriptor smu = secAssignment.SmuUnit;
			if (secAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.I)) {
				DeploySecondaryIStaircaseSweepChannel(smu);
			} else if (secAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.IPulse)) {
				DeploySecondaryIPulseSweepChannel(smu);
			} else if (secAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.V)) {
				DeploySecondaryVStaircaseSweepChannel(smu);
			} else if (secAssignment.Mode.Equals(
				IvSweepSmuChannelAssignment.OpMode.VPulse)) {
				DeploySecondaryVPulseSweepChannel(smu);
			} else {
				throw new InvalidOperationException();
			}

		}

		private
		void DeploySecondaryIStaircaseSweepChannel(SmuDescriptor smu) {
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			sec.ISweep.SmuDscr = CreateOmnipotent();
			try {
				// The sweep is enabled before it becomes the selected secondary sweep and its
				// pulsed flag is set.
				sec.ISweep.Enabled = true;
				sec.Sweep = sec.ISweep;
				sec.ISweep.Pulsed = false;
			} finally {
				sec.ISweep.SmuDscr = smu;
			}
			AdjustBiasToSecondaryISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeploySecondaryIPulseSweepChannel(SmuDescriptor smu) {
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			SmuIvPulseSetup pul = function.Pulse;
			sec.ISweep.SmuDscr = pul.IPulse.SmuDscr = CreateOmnipotent();
			try {
				sec.ISweep.Enabled = true;
				sec.Sweep = sec.ISweep;
				sec.ISweep.Pulsed = true;
				pul.Pulse = pul.IPulse;
				sec.ISweep.Associate(pul.IPulse);
			} finally {
				sec.ISweep.SmuDscr = pul.IPulse.SmuDscr = smu;
			}
			AdjustBiasToSecondaryISweep();
			SwitchToVMonitor(smu);
		}

		private
		void DeploySecondaryVStaircaseSweepChannel(SmuDescriptor smu) {
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			sec.VSweep.SmuDscr = CreateOmnipotent();
			try {
				sec.VSweep.Enabled = true;
				sec.Sweep = sec.VSweep;
				sec.VSweep.Pulsed = false;
			} finally {
				sec.VSweep.SmuDscr = smu;
			}
			AdjustBiasToSecondaryVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void DeploySecondaryVPulseSweepChannel(SmuDescriptor smu) {
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			SmuIvPulseSetup pul = function.Pulse;
			sec.VSweep.SmuDscr = pul.VPulse.SmuDscr = CreateOmnipotent();
			try {
				sec.VSweep.Enabled = true;
				sec.Sweep = sec.VSweep;
				sec.VSweep.Pulsed = true;
				pul.Pulse = pul.VPulse;
				sec.VSweep.Associate(pul.VPulse);
			} finally {
				sec.VSweep.SmuDscr = pul.VPulse.SmuDscr = smu;
			}
			AdjustBiasToSecondaryVSweep();
			SwitchToIMonitor(smu);
		}

		private
		void AdjustBiasToSecondaryISweep() {
			SmuSecondaryISweepScript sweep = function.Sweep.Secondary.ISweep;
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void AdjustBiasToSecondaryVSweep() {
			SmuSecondaryVSweepScript sweep = function.Sweep.Secondary.VSweep;
			SmuIvBiasScript bias = FindBiasFor(sweep.SmuDscr);
			if (bias != null) {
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
					bias.SmuDscr = sweep.SmuDscr;
				}
			}
		}

		private
		void DeployBiasChannels() {

			foreach (IvSweepChannelAssignment assignment in assignments) {

				// Only SMUs with the Constant function get bias deployment here. The sweep SMUs
				// were deployed by the earlier steps.
				SmuDescriptor nMeasUnit = assignment.Unit as SmuDescriptor;
				if (nMeasUnit != null) {
					if (!assignment.Function.Equals(
						IvSweepSmuChannelAssignment.OutputFunction.Constant)) {
						continue;
					}
					SmuIvBiasScript bias = FindBiasFor(nMeasUnit);
					// A unit without a bias entry is skipped. Otherwise the entry takes the unit's
					// descriptor before its mode is applied.
					if (bias == null) continue;
					bias.SmuDscr = nMeasUnit;
					if (assignment.Mode.Equals(
						IvSweepSmuChannelAssignment.OpMode.I)) {
						DeployIStepBiasChannel(bias);
					} else if (assignment.Mode.Equals(
						IvSweepSmuChannelAssignment.OpMode.IPulse)) {
						DeployIPulseBiasChannel(bias);
					} else if (assignment.Mode.Equals(
						IvSweepSmuChannelAssignment.OpMode.V)) {
						DeployVStepBiasChannel(bias);
					} else if (assignment.Mode.Equals(
						IvSweepSmuChannelAssignment.OpMode.VPulse)) {
						DeployVPulseBiasChannel(bias);
					} else if (assignment.Mode.Equals(
						IvSweepSmuChannelAssignment.OpMode.Common)) {
						// Common mode is the one mode available only to bias channels, and
						// anything outside the five listed modes throws.
						DeployCommonModeChannel(bias);
					} else {
						throw new InvalidOperationException();
					}
					continue;
				}

				SpguDescriptor burstUnit = assignment.Unit as SpguDescriptor;
				if (burstUnit != null) {
					// SPGU channels are always deployed here, since they carry no output function.
					SpguVBiasScript bias = FindBiasFor(burstUnit);
					if (bias == null) continue;
					bias.SpguDscr = burstUnit;
					if (assignment.Mode.Equals(
						IvSweepSpguChannelAssignment.OpMode.VPulse)) {
						DeployVPulseModeChannel(bias);
					} else if (assignment.Mode.Equals(
						IvSweepSpguChannelAssignment.OpMode.VAlwg)) {
						DeployVAlwgModeChannel(bias);
					} else {
						throw new InvalidOperationException();
					}

				}
			}

			// Runs after every channel is deployed so that the SPGU setups see the final bias
			// sequence.
			function.Spgu.Align(function.Bias);

		}

		private
		void DeployIStepBiasChannel(SmuIvBiasScript setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.IBias;
			setup.IBias.Pulsed = false;
			SwitchToVMonitor(setup.IBias.SmuDscr);
		}

		private
		void DeployIPulseBiasChannel(SmuIvBiasScript setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.IBias;
			setup.IBias.Pulsed = true;
			SmuDescriptor unit = setup.IBias.SmuDscr;
			SmuIvPulseSetup seq = function.Pulse;
			// The shared current-pulse setup is pointed at this bias unit and selected, replacing
			// any earlier pulse choice.
			seq.IPulse.SmuDscr = unit;
			seq.Pulse = seq.IPulse;
			setup.IBias.Associate(seq.IPulse);
			SwitchToVMonitor(unit);
		}

		private
		void DeployVStepBiasChannel(SmuIvBiasScript setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.VBias;
			setup.VBias.Pulsed = false;
			SwitchToIMonitor(setup.VBias.SmuDscr);
		}

		private
		void DeployVPulseBiasChannel(SmuIvBiasScript setup) {
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.VBias;
			setup.VBias.Pulsed = true;
			SmuDescriptor unit = setup.VBias.SmuDscr;
			SmuIvPulseSetup seq = function.Pulse;
			seq.VPulse.SmuDscr = unit;
			seq.Pulse = seq.VPulse;
			setup.VBias.Associate(seq.VPulse);
			SwitchToIMonitor(unit);
		}

		private
		void DeployCommonModeChannel(SmuIvBiasScript setup) {
			setup.Dependent = false;
			setup.InCommonMode = true;
			SwitchToIMonitor(setup.VBias.SmuDscr);
		}

		private
		void DeployVPulseModeChannel(SpguVBiasSetup setup) {
			setup.Dependent = false;
			SpguVBiasSetup burstVSetup = setup;
			SpguVPulseBiasSetup burstVPulseSetup = setup.PulseBias;
			// The pulse bias is set through its SpguBiasSetup base type, where sampling is
			// switched off.
			SpguBiasSetup pulseBase = burstVPulseSetup;
			burstVSetup.Bias = burstVPulseSetup;
			pulseBase.Sampling = false;
		}

		private
		void DeployVAlwgModeChannel(SpguVBiasSetup setup) {
			setup.Dependent = false;
			SpguVBiasSetup burstVSetup = setup;
			SpguVAlwgBiasSetup burstVAlwgSetup = setup.AlwgBias;
			SpguBiasSetup alwgBase = burstVAlwgSetup;
			burstVSetup.Bias = burstVAlwgSetup;
			alwgBase.Sampling = false;
		}

		private
		void SwitchToIMonitor(SmuDescriptor smu) {
			// An SMU with no monitor entry is left unchanged. Otherwise the monitor takes the
			// descriptor and measures current.
			SmuIvMonitorSetup monitor = FindMonitorFor(smu);
			if (monitor != null) {
				monitor.SmuDscr = smu;
				monitor.Monitor = monitor.IMonitor;
			}
		}

		private
		void SwitchToVMonitor(SmuDescriptor smu) {
			SmuIvMonitorSetup monitor = FindMonitorFor(smu);
			if (monitor != null) {
				monitor.SmuDscr = smu;
				monitor.Monitor = monitor.VMonitor;
			}
		}

		private
		void AdjustForPulse() {
			// A single pulsed channel changes every monitor and the ADC setup.
			bool pulsed = IsPulseContained();
			MonitorSetupSequence seq = function.Monitor.Sequence;
			for (int i = 0; i < seq.Count; i++) {
				SmuIvMonitorSetup mon = seq[i] as SmuIvMonitorSetup;
				mon.Pulsed = pulsed;
			}
			if (pulsed) {
				// The high-resolution ADC is disabled for pulsed measurement and enabled
				// otherwise. The high-speed ADC takes the matching configuration below.
				function.Adc.DisableHrAdc();
			} else {
				function.Adc.EnableHrAdc();
			}
			function.Adc.HsAdc.Configure(pulsed ?
				HsAdcSetup.Configuration.Pulsed : HsAdcSetup.Configuration.Standard
			);
		}

		private
		bool IsPulseContained() {
			// Only SMU assignments in IPulse or VPulse mode count. SPGU modes never make the
			// function pulsed here.
			for (int i = 0; i < assignments.Count; i++) {
				IvSweepSmuChannelAssignment assignment =
					assignments[i] as IvSweepSmuChannelAssignment;
				if (assignment != null) {
					if (assignment.Mode.Equals(IvSweepSmuChannelAssignment.OpMode.IPulse) ||
						assignment.Mode.Equals(IvSweepSmuChannelAssignment.OpMode.VPulse)) {
						return true;
					}
				}
			}
			return false;
		}

		private
		SmuDescriptorSet GetConcreteSmus() {
			// Builds the SMU list from the map and, when that list is not null, appends the GNDU
			// and null SMU descriptors. The result is filtered to units that support the modes in
			// OpMode.Set.
			SmuDescriptorSet smus = Context.Configuration.Map.GetSmuDescriptors();
			if (smus != null) {
				SmuDescriptorSet gndus = Context.Configuration.Map.GetGnduDescriptors();
				int i;
				for (i = 0; i < gndus.Count; i++)
					smus.Add(gndus[i]);
				SmuDescriptorSet nulls = Context.Configuration.Map.GetNullSmuDescriptors();
				for (int j = 0; j < nulls.Count; j++)
					smus.Add(nulls[j]);
			}
			return SmuOutputModeFilter.Filter(smus, IvSweepSmuChannelAssignment.OpMode.Set);
		}

		private
		SmuDescriptorSet GetIdleSmus(SmuDescriptor unit) {
			// Starts from the concrete SMUs and removes each assigned unit except one equal to the
			// given unit. That unit therefore still counts as available to its own assignment.
			SmuDescriptorSet smus = GetConcreteSmus();
			foreach (IvSweepChannelAssignment assignment in assignments) {
				if (!assignment.Unit.Equals(unit))
					smus.Remove(assignment.Unit);
			}
			return smus;
		}

		private
		SmuDescriptorSet GetConcreteSmus(SmuDescriptor unit) {
			SmuDescriptorSet smus = GetConcreteSmus();
			// A unit missing from the concrete list is added back unless it has a virtual
			// qualifier, so a real unit that is no longer in the map still shows in the list.
			if (unit != null && smus.IndexOf(unit) < 0 &&
				!(unit.Qualifier is IVirtualSmuQualifier))
				smus.Add(unit);
			return smus;
		}

		private
		SpguDescriptorSet GetIdleSpgus(SpguDescriptor unit) {
			// Unlike the SMU version, the SPGU lists come straight from the map with no mode
			// filter.
			SpguDescriptorSet spgus = Context.Configuration.Map.GetSpguDescriptors();
			foreach (IvSweepChannelAssignment assignment in assignments) {
				if (!assignment.Unit.Equals(unit))
					spgus.Remove(assignment.Unit);
			}
			return spgus;
		}

		private
		SpguDescriptorSet GetConcreteSpgus(SpguDescriptor unit) {
			SpguDescriptorSet spgus = Context.Configuration.Map.GetSpguDescriptors();
			if (unit != null && spgus.IndexOf(unit) < 0 &&
				!(unit.Qualifier is IVirtualSpguQualifier))
				spgus.Add(unit);
			return spgus;
		}

		private
		int CirculateIndex(int index) {
			// C# % keeps the sign of the dividend, so a negative remainder is shifted up by Count.
			// For example, Count 4 and index -1 gives 3, and index 5 gives 1. Callers reach this
			// only with a non-empty list.
			index %= assignments.Count;
			return index >= 0 ? index : assignments.Count + index;
		}

		private
		SmuIvBiasScript FindBiasFor(SmuDescriptor smu) {
			BiasSetupSequence sequence = function.Bias.Sequence;
			// Looks up the bias entry for this SMU, or null. An entry of another script type also
			// comes back as null.
			int index = sequence.IndexOf(smu);
			if (index >= 0) {
				return sequence[index] as SmuIvBiasScript;
			}
			return null;
		}

		private
		SpguVBiasScript FindBiasFor(SpguDescriptor spgu) {
			BiasSetupSequence sequence = function.Bias.Sequence;
			int index = sequence.IndexOf(spgu);
			if (index >= 0) {
				return sequence[index] as SpguVBiasScript;
			}
			return null;
		}

		private
		SmuIvMonitorSetup FindMonitorFor(SmuDescriptor smu) {
			MonitorSetupSequence sequence = function.Monitor.Sequence;
			int index = sequence.IndexOf(smu);
			if (index >= 0) {
				return sequence[index] as SmuIvMonitorSetup;
			}
			return null;
		}

		private
		IvSweepSmuChannelAssignment FindSmuAssignmentFor(
			IResourceDescriptor unit) {
			// Returns the first SMU assignment on this unit, or null if there is none.
			foreach (IvSweepChannelAssignment assignment in assignments) {
				IvSweepSmuChannelAssignment a = assignment as IvSweepSmuChannelAssignment;
				if (a != null && a.Unit.Equals(unit)) {
					return a;
				}
			}
			return null;
		}

		private
		IvSweepSpguChannelAssignment FindSpguAssignmentFor(
			IResourceDescriptor unit) {
			foreach (IvSweepChannelAssignment assignment in assignments) {
				IvSweepSpguChannelAssignment a = assignment as IvSweepSpguChannelAssignment;
				if (a != null && a.Unit.Equals(unit)) {
					return a;
				}
			}
			return null;
		}

		private
		IvSweepSmuChannelAssignment FindSmuAssignmentForFunction(
			IDescriptor func) {
			// Returns the first SMU assignment with this function, or null. The uniqueness checks
			// keep a sweep function on at most one SMU.
			foreach (IvSweepChannelAssignment assignment in assignments) {
				IvSweepSmuChannelAssignment a = assignment as IvSweepSmuChannelAssignment;
				if (a != null && a.Function.Equals(func)) {
					return a;
				}
			}
			return null;
		}

		private static
		SmuDescriptor CreateSmuDescriptor(int index) {
			// Builds virtual descriptors numbered from 1, so channel index i gets number i + 1.
			return SmuDescriptor.CreateVirtual(index + 1);
		}

		private static
		SpguDescriptor CreateSpguDescriptor(int index) {
			return SpguDescriptor.CreateVirtual(index + 1);
		}

		private static
		SmuDescriptor CreateOmnipotent() {
			// Virtual descriptor with no number, put on a setup while its mode is being changed.
			return SmuDescriptor.CreateVirtual();
		}

		private static
		string Bracket(string script) {
			return Concatenate("(", script, ")");
		}

		private static
		string Concatenate(params string[] tokens) {
			// Joins the tokens in order.
			string result = string.Empty;
			for (int i = 0; i < tokens.Length; i++)
				result += tokens[i];
			return result;
		}

	}

}
