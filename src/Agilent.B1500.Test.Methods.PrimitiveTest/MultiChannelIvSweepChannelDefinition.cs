/*
 * Keeps an ordered list of SMU and SPGU channel assignments for a multi-channel I/V sweep script
 * function, and writes that list into the function's port, bias, sweep, pulse, monitor, SPGU and
 * ADC setups. Construction and Define rebuild the list from the function's port sequence, then
 * take each channel's output function and mode from its bias, secondary sweep and primary sweep
 * setups, in that order. AssignChannels, or Evaluate with a script context, runs in a fixed order:
 * guard checks, unit binding, retargeting of other setups through an old-to-new descriptor map,
 * Deploy, then AdjustForPulse. Add, Remove and Unpack change the function's port sequence along
 * with the list, and Pack/Unpack store channels by index with a unit type parameter.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;
using MCIVSM = Agilent.B1500.Test.Methods.PrimitiveTest.MultiChannelIvSweepSmuChannelAssignment;
using MCIVSP = Agilent.B1500.Test.Methods.PrimitiveTest.MultiChannelIvSweepSpguChannelAssignment;
using ChnlAsnmtIntrfc = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.IMultiChannelIvSweepChannelAssignment;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Defines MultiChannelIvSweep channel definition setup.
	/// </summary>
	public class MultiChannelIvSweepChannelDefinition
		: Setup, IMultiChannelIvSweepChannelDefinition, IPackable, IScript
	{
		// ** Fields **
		private MultiChannelIvSweepScriptFunction function;
		/// <summary>
		/// Holds MultiChannelIvSweepChannelAssignment objects of the SMU or SPGU subclass; list
		/// order is the channel order, which SecureSetupSequences copies into the port and bias
		/// sequences index by index.
		/// </summary>
		private ArrayList assignments;
		/// <summary>
		/// Bound to the function's sweep and monitor; the symbols from its Verify are checked
		/// against each channel's datum names in AssertChannelUniqueness.
		/// </summary>
		private MultiChannelIvSweepOptionalDataSymbolDefinition optDataSymDef;

		// ** Constructors **
		public MultiChannelIvSweepChannelDefinition(
			ISetupContext context,
			MultiChannelIvSweepScriptFunction function)
			: base(context)
		{
			// The function is checked before use because the next steps read its Sweep, Monitor
			// and Port setups; the direct casts below throw InvalidCastException if Sweep or
			// Monitor are not the multi-channel setup types, and ResetAssignments then fills the
			// list from whatever port scripts the function already holds.
			Throw.ForNull(function);
			this.function = function;
			assignments = new ArrayList();
			optDataSymDef =
				new MultiChannelIvSweepOptionalDataSymbolDefinition(
				(MultiChannelIvSweepSourceSetup) this.function.Sweep,
				(MultiChannelIvSweepMonitorSetup) this.function.Monitor
				);
			ResetAssignments();
		}
		/// <summary>
		/// Copy constructor: the function reference is shared with the source, while each
		/// assignment is cloned and its SMU or SPGU query delegate is pointed at this new instance,
		/// so the copy asks itself, not the source, for candidate units.
		/// </summary>
		protected MultiChannelIvSweepChannelDefinition(
			MultiChannelIvSweepChannelDefinition x)
			: base((Setup) x)
		{
			function = x.function;
			assignments = new ArrayList();
			for (int i = 0, n = x.assignments.Count ; i < n ; ++i) {
				MultiChannelIvSweepChannelAssignment a =
					( ((MultiChannelIvSweepChannelAssignment) x.assignments[i]).Clone() )
						as MultiChannelIvSweepChannelAssignment;
				MultiChannelIvSweepSmuChannelAssignment smuChnlAssmnt =
					a as MultiChannelIvSweepSmuChannelAssignment;
				if (smuChnlAssmnt != null) {
					smuChnlAssmnt.SetSmuQuery(
						new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
							GetConcreteSmus));
				}
				MultiChannelIvSweepSpguChannelAssignment cau =
					a as MultiChannelIvSweepSpguChannelAssignment;
				if (cau != null) {
					cau.SetSpguQuery(
						new MultiChannelIvSweepSpguChannelAssignment.SpguQuery(
							GetConcreteSpgus));
				}
				assignments.Add(a);
			}
			// The cloned symbol definition is re-associated with the shared function's current
			// Sweep and Monitor.
			optDataSymDef = (MultiChannelIvSweepOptionalDataSymbolDefinition)
				x.optDataSymDef.Clone();
			optDataSymDef.Associate(function.Sweep, function.Monitor);
		}

		/// <summary>
		/// Counts the SMU candidates built fresh by GetConcreteSmus, which include GNDU and
		/// null-SMU descriptors after mode filtering.
		/// </summary>
		public int SmuMaxCount
		{
			get {
				return GetConcreteSmus().Count;
			}
		}
		/// <summary>
		/// Counts only SMU-type assignments; SpguCount does the same for SPGU-type ones, and
		/// together they equal Count.
		/// </summary>
		public int SmuCount
		{
			get {
				int count = 0;
				for (int i = 0, n = assignments.Count ; i < n ; ++i) {
					if (assignments[i] is MCIVSM) ++count;
				}
				return count;
			}
		}

		/// <summary>
		/// Unlike SmuMaxCount, no mode filter is applied: this is the raw SPGU descriptor count
		/// from the configuration map.
		/// </summary>
		public int SpguMaxCount
		{
			get {
				return Context.Configuration.Map.SpguDescriptors.Count;
			}
		}
		public int SpguCount
		{
			get {
				int count = 0;
				for (int i = 0, n = assignments.Count ; i < n ; ++i) {
					if (assignments[i] is MCIVSP) ++count;
				}
				return count;
			}
		}

		public int Count
		{
			get {
				return assignments.Count;
			}
		}
		/// <summary>
		/// The setter rejects null and binds the new definition to the current function's Sweep and
		/// Monitor, as Define does when the function changes.
		/// </summary>
		public MultiChannelIvSweepOptionalDataSymbolDefinition OptDataSymDef
		{
			get {
				return optDataSymDef;
			}
			set {
				Throw.ForNull(value);
				optDataSymDef = value;
				optDataSymDef.Associate(function.Sweep, function.Monitor);
			}
		}
		// Not an I/V sweep's OptionalDataSymbolDefinition: see OptDataSymDef
		OptionalDataSymbolDefinition IIvSweepChannelDefinition.OptDataSymDef
		{
			// Both accessors throw NotSupportedException, so anything reading or writing this
			// through IIvSweepChannelDefinition fails at runtime instead of receiving a different
			// symbol definition type.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		IIvSweepChannelAssignment IIvSweepChannelDefinition.this[int index]
		{
			get {
				return this[index];
			}
		}
		ChnlAsnmtIntrfc IMultiChannelIvSweepChannelDefinition.this[int index]
		{
			get {
				return this[index];
			}
		}
		/// <summary>
		/// The element is cast directly to the assignment type; an index outside 0..Count-1 throws
		/// from ArrayList.
		/// </summary>
		public MultiChannelIvSweepChannelAssignment this[int index]
		{
			get {
				return (MultiChannelIvSweepChannelAssignment) assignments[index];
			}
		}

		// ** Operation **
		public override object Clone()
		{
			// Uses the copy constructor, so the clone shares the function but owns cloned
			// assignments and its own symbol definition.
			return new MultiChannelIvSweepChannelDefinition(this);
		}
		/// <summary>
		/// Rebuilds only when a different function is supplied: the symbol definition is rebound to
		/// the new Sweep and Monitor and ResetAssignments reads the new function's setups; passing
		/// the current function leaves the list untouched. Returns this so calls can be chained.
		/// </summary>
		public MultiChannelIvSweepChannelDefinition Define(
			MultiChannelIvSweepScriptFunction function)
		{
			Throw.ForNull(function);
			if (function != this.function) {
				this.function = function;
				optDataSymDef.Associate(function.Sweep, function.Monitor);
				ResetAssignments();
			}
			return this;
		}
		/// <summary>
		/// Count is read on every iteration; each assignment writes its state back to its own port
		/// script.
		/// </summary>
		public void SyncPortScripts()
		{
			for (int i = 0 ; i < Count ; ++i) {
				this[i].SyncPortScript();
			}
		}
		/// <summary>
		/// Script-driven path: units come from the script context through AssignChannels(context),
		/// while SetUp uses the context-free AssignChannels.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			AssignChannels(context);
		}
		public override void SetUp()
		{
			AssignChannels();
		}

		// Overload for IIvSweepChannelDefinition.AddSmu()
		IIvSweepChannelAssignment IIvSweepChannelDefinition.AddSmu()
		{
			return AddSmu();
		}
		// Overload for IMultiChannelIvSweepChannelDefinition.AddSmu()
		ChnlAsnmtIntrfc IMultiChannelIvSweepChannelDefinition.AddSmu()
		{
			return AddSmu();
		}
		public MultiChannelIvSweepChannelAssignment AddSmu()
		{
			SmuDescriptorSet idle = GetIdleSmus(null);
			if (idle.Count == 0 || SmuCount >= GetConcreteSmus().Count) {
				throw new InvalidOperationException();
			}
			MultiChannelIvSweepSmuChannelAssignment assignment =
				new MultiChannelIvSweepSmuChannelAssignment(
				function.Port.Sequence.Add(AdjustIvName(idle[0])) as SmuPortScript);
			assignment.SetSmuQuery(
				new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
				GetConcreteSmus));
			assignments.Add(assignment);
			return assignment;
		}

		/// <summary>
		/// Unlike the parameterless overload, this performs no idle or count check and no name
		/// adjustment, so the caller chooses the unit, which may already be used by another
		/// channel.
		/// </summary>
		public MultiChannelIvSweepChannelAssignment AddSmu(SmuDescriptor smu)
		{
			MultiChannelIvSweepSmuChannelAssignment assignment =
				new MultiChannelIvSweepSmuChannelAssignment(
				function.Port.Sequence.Add(smu) as SmuPortScript);
			assignment.SetSmuQuery(
				new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
				GetConcreteSmus));
			assignments.Add(assignment);
			return assignment;
		}
		// Overload for IIvSweepChannelDefinition.AddSpgu()
		IIvSweepChannelAssignment IIvSweepChannelDefinition.AddSpgu()
		{
			return AddSpgu();
		}

		// Overload for IMultiChannelIvSweepChannelDefinition.AddSpgu()
		ChnlAsnmtIntrfc IMultiChannelIvSweepChannelDefinition.AddSpgu()
		{
			return AddSpgu();
		}

		public MultiChannelIvSweepChannelAssignment AddSpgu()
		{
			SpguDescriptorSet idle = GetIdleSpgus(null);
			if (idle.Count == 0 || SpguCount >= Context.Configuration.Map.SpguDescriptors.Count) {
				throw new InvalidOperationException();
			}
			MultiChannelIvSweepSpguChannelAssignment assignment =
				new MultiChannelIvSweepSpguChannelAssignment(
				function.Port.Sequence.Add(AdjustIvName(idle[0])) as SpguPortScript);
			assignment.SetSpguQuery(
				new MultiChannelIvSweepSpguChannelAssignment.SpguQuery(
				GetConcreteSpgus));
			assignments.Add(assignment);
			return assignment;
		}

		/// <summary>
		/// The as-cast turns an assignment of another kind into null, which Remove then ignores
		/// because IndexOf finds no match.
		/// </summary>
		void IIvSweepChannelDefinition.Remove(IIvSweepChannelAssignment assignment)
		{
			Remove(assignment as ChnlAsnmtIntrfc);
		}
		void IMultiChannelIvSweepChannelDefinition.Remove(ChnlAsnmtIntrfc assignment)
		{
			Remove(assignment);
		}
		/// <summary>
		/// An unknown assignment is ignored. A match is removed from the list and its port script
		/// from the function's port sequence, keeping the two aligned.
		/// </summary>
		public void Remove(ChnlAsnmtIntrfc assignment)
		{
			int n = assignments.IndexOf(assignment);
			if (n < 0) return;
			MultiChannelIvSweepChannelAssignment chnlUnit =
				(MultiChannelIvSweepChannelAssignment) assignments[n];
			assignments.RemoveAt(n);
			function.Port.Sequence.Remove(chnlUnit.Port);
		}

		int IIvSweepChannelDefinition.Move(IIvSweepChannelAssignment assignment, int step)
		{
			return Move(assignment as ChnlAsnmtIntrfc, step);
		}
		int IMultiChannelIvSweepChannelDefinition.Move(ChnlAsnmtIntrfc assignment, int step)
		{
			return Move(assignment, step);
		}
		/// <summary>
		/// Moves one assignment by step positions with wraparound and returns its new index; throws
		/// ArgumentException when it is not in the list. Example with 4 channels: index 3 and step
		/// +1 gives CirculateIndex(4) = 0, and index 0 and step -1 gives 3. Removing before
		/// inserting still works because the target is at most Count-1, which is a valid insert
		/// position in the shortened list. The port sequence is not reordered here;
		/// SecureSetupSequences does that during deployment.
		/// </summary>
		public int Move(ChnlAsnmtIntrfc assignment, int step)
		{
			int from = assignments.IndexOf(assignment);
			if (from < 0) throw new ArgumentException();
			int to = CirculateIndex(from + step);
			assignments.RemoveAt(from);
			assignments.Insert(to, assignment);
			return to;
		}

		/// <summary>
		/// The guards run before any setup is touched, so a rejected configuration throws without
		/// changes. AssignUnits must precede Deploy, because Deploy finds sweep, bias, pulse and
		/// monitor entries by the settled unit descriptors.
		/// </summary>
		public void AssignChannels()
		{
			ThrowForNoSmuAssignment();
			VerifyModeConsistency();
			VerifyOutputFunctionConsistency();
			AssignUnits();
			Deploy();
			AdjustForPulse();
		}
		/// <summary>
		/// Same sequence as AssignChannels(), but units are resolved through the script context and
		/// checked against the context's resource descriptors.
		/// </summary>
		public void AssignChannels(IScriptContext context)
		{
			ThrowForNoSmuAssignment();
			VerifyModeConsistency();
			VerifyOutputFunctionConsistency();
			AssignUnits(context);
			Deploy();
			AdjustForPulse();
		}

		/// <summary>
		/// For each index i, writes the unit type ("SMU" or "SPGU") under Channel.UnitType, then
		/// lets the assignment pack its own parameters under the same index; the symbol definition
		/// is packed last.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			for (int i = 0 ; i < assignments.Count ; ++i) {
				if (assignments[i] is MCIVSM) {
					package.AddParameter("Channel.UnitType", i, "SMU");
				}
				else if (assignments[i] is MCIVSP) {
					package.AddParameter("Channel.UnitType", i, "SPGU");
				}
				(assignments[i] as MultiChannelIvSweepChannelAssignment).Pack(package, i);
			}
			optDataSymDef.Pack(package);
		}

		/// <summary>
		/// Clears the port sequence and the list first, then rebuilds one channel for each index
		/// that Channel.Unit has in the package. Each channel starts from a virtual descriptor
		/// numbered i+1 (channel 0 gets virtual 1) before the assignment reads its parameters, and
		/// its query delegate is rebound to this instance.
		/// </summary>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			int[] ind = package.Parameters.IndicesOf("Channel.Unit");
			PortScriptSequence ps = function.Port.Sequence;
			ps.Clear();
			assignments.Clear();
			for (int i = 0 ; i < ind.Length ; ++i) {
				//Check for Unit Type
				string unit_type = string.Empty;
				// When Channel.UnitType is absent or holds anything other than "SMU" or "SPGU",
				// the final branch reads the channel as an SMU.
				Parameter p = package.Parameters["Channel.UnitType", i];
				if (p != null) {
					p.GetValue(ref unit_type);
				}
				if (unit_type == "SMU") {
					SmuPortScript port = (SmuPortScript) ps.Add(CreateSmuDescriptor(i));
					MultiChannelIvSweepSmuChannelAssignment assignment =
						new MultiChannelIvSweepSmuChannelAssignment(port).Unpack(package, i)
							as MultiChannelIvSweepSmuChannelAssignment;
					assignment.SetSmuQuery(
						new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
						GetConcreteSmus));
					assignments.Add(assignment);
				} else if (unit_type == "SPGU") {
					SpguPortScript cau_port = (SpguPortScript) ps.Add(CreateSpguDescriptor(i));
					MultiChannelIvSweepSpguChannelAssignment assignment =
						new MultiChannelIvSweepSpguChannelAssignment(cau_port).Unpack(package, i)
							as MultiChannelIvSweepSpguChannelAssignment;
					assignment.SetSpguQuery(
						new MultiChannelIvSweepSpguChannelAssignment.SpguQuery(
						GetConcreteSpgus));
					assignments.Add(assignment);
				} else {
					SmuPortScript port = (SmuPortScript)ps.Add(CreateSmuDescriptor(i));
					MultiChannelIvSweepSmuChannelAssignment assignment =
						new MultiChannelIvSweepSmuChannelAssignment(port).Unpack(package, i)
							as MultiChannelIvSweepSmuChannelAssignment;
					assignment.SetSmuQuery(
						new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
						GetConcreteSmus));
					assignments.Add(assignment);
				}
			}
			optDataSymDef.Unpack(package);
		}

		// ** Basic rules **
		private SmuDescriptor AdjustIvName(SmuDescriptor unit)
		{
			for (int i = 0 ; i < assignments.Count ; ++i) {
				MultiChannelIvSweepChannelAssignment assignment =
					(assignments)[i] as MultiChannelIvSweepChannelAssignment;
				if (assignment == null || assignment.Unit.Equals(unit)) continue;
				if (unit.IName == assignment.IName) unit.IName = null;
				if (unit.VName == assignment.VName) unit.VName = null;
			}
			return unit;
		}
		/// <summary>
		/// SPGU variant: only the V name is compared and cleared.
		/// </summary>
		private SpguDescriptor AdjustIvName(SpguDescriptor unit)
		{
			for (int i = 0 ; i < assignments.Count ; ++i) {
				MultiChannelIvSweepChannelAssignment assignment =
					(assignments)[i] as MultiChannelIvSweepChannelAssignment;
				if (assignment == null || assignment.Unit.Equals(unit)) continue;
				if (unit.VName == assignment.VName) unit.VName = null;
			}
			return unit;
		}

		/// <summary>
		/// Undoes EvaluateUnit on every channel; used when the post-evaluation assertions fail.
		/// </summary>
		private void RecallUnits()
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				assignment.RecallUnit();
			}
		}
		/// <summary>
		/// Order matters: bias sets Constant and a mode, then the secondary sweep and then the
		/// primary sweep overwrite function and mode for their units. A unit present in bias and
		/// the primary sweep therefore ends as PrimarySweep.
		/// </summary>
		private void ResetAssignments()
		{
			BuildAssignments();
			AssignBiasChannels();
			AssignSecondarySweepChannel();
			AssignPrimarySweepChannels();
		}

		/// <summary>
		/// One assignment per SMU or SPGU port script, in port order; port scripts of any other
		/// type produce no channel, so the list can be shorter than the port sequence.
		/// </summary>
		private void BuildAssignments()
		{
			assignments.Clear();
			PortSetupSequence port = function.Port.Sequence;
			for (int i = 0, n = port.Count ; i < n ; ++i) {
				SmuPortScript as_smu = port[i] as SmuPortScript;
				{
					MultiChannelIvSweepSmuChannelAssignment assignment;
					if (as_smu != null) {
						assignment = new MultiChannelIvSweepSmuChannelAssignment(as_smu);
						assignment.SetSmuQuery(
							new MultiChannelIvSweepSmuChannelAssignment.SmuQuery(
							GetConcreteSmus));
						assignments.Add(assignment);
					}
				}
				SpguPortScript as_spgu = port[i] as SpguPortScript;
				if (as_spgu != null) {
					MultiChannelIvSweepSpguChannelAssignment assignment =
						new MultiChannelIvSweepSpguChannelAssignment(as_spgu);
					assignment.SetSpguQuery(
						new MultiChannelIvSweepSpguChannelAssignment.SpguQuery(
						GetConcreteSpgus));
					assignments.Add(assignment);
				}
			}
		}
		/// <summary>
		/// For SMU biases: common mode takes precedence; otherwise the mode follows whichever of
		/// IBias or VBias is the active Bias, with the pulse variant when MultiChannelPulsed is
		/// set. For SPGU biases the mode follows PulseBias or AlwgBias. Biases whose unit has no
		/// assignment are skipped, and an active bias matching neither choice throws
		/// InvalidOperationException.
		/// </summary>
		private void AssignBiasChannels()
		{
			BiasSetupSequence bias = function.Bias.Sequence;
			for (int i = 0, n = bias.Count ; i < n ; ++i) {
				SmuIvBiasSetup ivBias = bias[i] as SmuIvBiasSetup;
				{
					MultiChannelIvSweepSmuChannelAssignment assignment;
					if (ivBias != null) {
						assignment = FindSmuAssignmentFor(ivBias.Bias.SmuDscr);
						if (assignment == null) continue;
						assignment.Function = MultiChannelIvSweepSmuChannelAssignment.OutputFunction.Constant;
						if (ivBias.InCommonMode) {
							assignment.Mode = MultiChannelIvSweepSmuChannelAssignment.OpMode.Common;
						} else if (ivBias.Bias == ivBias.IBias) {
							assignment.Mode = ivBias.IBias.MultiChannelPulsed ?
								MultiChannelIvSweepSmuChannelAssignment.OpMode.IPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.I;
						} else if (ivBias.Bias == ivBias.VBias) {
							assignment.Mode = ivBias.VBias.MultiChannelPulsed ?
								MultiChannelIvSweepSmuChannelAssignment.OpMode.VPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.V;
						} else {
							throw new InvalidOperationException();
						}
					}
				}
				SpguVBiasSetup vBias = bias[i] as SpguVBiasSetup;
				{
					MultiChannelIvSweepSpguChannelAssignment assignment;
					if (vBias != null) {
						assignment = FindSpguAssignmentFor(vBias.Bias.SpguDscr);
						if (assignment != null) {
							if (vBias.Bias == vBias.PulseBias) {
								assignment.Mode = MultiChannelIvSweepSpguChannelAssignment.OpMode.VPulse;
							} else if (vBias.Bias == vBias.AlwgBias) {
								assignment.Mode = MultiChannelIvSweepSpguChannelAssignment.OpMode.VAlwg;
							} else {
								throw new InvalidOperationException();
							}
						}
					}
				}
			}
		}
		private void AssignSecondarySweepChannel()
		{
			SecondaryIvSweepSetup secondary = function.Sweep.Secondary;
			if (!secondary.Sweep.Enabled) return;
			MultiChannelIvSweepSmuChannelAssignment assignment =
				FindSmuAssignmentFor(secondary.Sweep.SmuDscr);
			if (assignment == null) return;
			assignment.Function = MultiChannelIvSweepSmuChannelAssignment.OutputFunction.SecondarySweep;
			if (secondary.Sweep == secondary.ISweep) {
				assignment.Mode =
					secondary.ISweep.MultiChannelPulsed ?
					MultiChannelIvSweepSmuChannelAssignment.OpMode.IPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.I;
			} else if (secondary.Sweep == secondary.VSweep) {
				assignment.Mode =
					secondary.VSweep.MultiChannelPulsed ?
					MultiChannelIvSweepSmuChannelAssignment.OpMode.VPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.V;
			} else {
				throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// A null range or a range whose SMU has no channel ends the loop with return, so later
		/// ranges keep the function and mode set by the bias or secondary pass.
		/// </summary>
		private void AssignPrimarySweepChannels()
		{
			SmuIvSweepRangeSetupSequence primary = function.Sweep.Primary.Sequence;
			for (int i = 0, n = primary.Count ; i < n ; ++i) {
				SmuIvSweepRangeSetup range = primary[i];
				if (range == null) return;
				MultiChannelIvSweepSmuChannelAssignment assignment =
					FindSmuAssignmentFor(range.Sweep.SmuDscr);
				if (assignment == null) return;
				assignment.Function = MultiChannelIvSweepSmuChannelAssignment.OutputFunction.PrimarySweep;
				if (range.Sweep == range.ISweep) {
					assignment.Mode =
						range.ISweep.MultiChannelPulsed ?
						MultiChannelIvSweepSmuChannelAssignment.OpMode.IPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.I;
				} else if (range.Sweep == range.VSweep) {
					assignment.Mode =
						range.VSweep.MultiChannelPulsed ?
						MultiChannelIvSweepSmuChannelAssignment.OpMode.VPulse : MultiChannelIvSweepSmuChannelAssignment.OpMode.V;
				} else {
					throw new InvalidOperationException();
				}
			}
		}

		// ** Exception guards **
		private void ThrowForNoSmuAssignment()
		{
			// Passes on the first SMU-type channel; an empty list or one with only SPGU channels
			// throws NoSmuAssignedException.
			for (int i = 0 ; i < assignments.Count ; ++i) {
				MultiChannelIvSweepSmuChannelAssignment assignment =
					assignments[i] as MultiChannelIvSweepSmuChannelAssignment;
				if (assignment != null) return;
			}
			throw new NoSmuAssignedException();
		}
		private void VerifyModeConsistency()
		{
			VerifySpguChannelsModeConsistency();
		}
		/// <summary>
		/// The first SPGU channel's mode becomes the reference and every later SPGU must equal it,
		/// otherwise SpguModeInconsistencyException is thrown; zero or one SPGU channel always
		/// passes.
		/// </summary>
		private void VerifySpguChannelsModeConsistency()
		{
			IDescriptor mode = null;
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				MCIVSP cau = assignment as MCIVSP;
				if (cau != null) {
					if (mode == null)
						mode = cau.Mode;
					else if (!cau.Mode.Equals(mode))
						throw new SpguModeInconsistencyException();
				}
			}
		}
		/// <summary>
		/// Requires at least one PrimarySweep channel and at most one SecondarySweep channel.
		/// </summary>
		private void VerifyOutputFunctionConsistency()
		{
			VerifyPrimarySweepAssigned();
			VerifyOutputFunctionUniqueness(MultiChannelIvSweepSmuChannelAssignment.OutputFunction.SecondarySweep);
		}
		/// <summary>
		/// Only SMU-type channels count; without a PrimarySweep channel,
		/// MandatoryOutputFunctionException is thrown naming that function.
		/// </summary>
		private void VerifyPrimarySweepAssigned()
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				if (assignment is MCIVSM) {
					if (
						assignment.Function.Equals(
						MultiChannelIvSweepSmuChannelAssignment.OutputFunction.PrimarySweep))
						return;
				}
			}
			throw new MandatoryOutputFunctionException(
				MultiChannelIvSweepSmuChannelAssignment.OutputFunction.PrimarySweep);
		}
		/// <summary>
		/// Remembers the index of the first SMU channel with the given function; a second one
		/// throws SoleOutputFunctionException carrying the units of both channels.
		/// </summary>
		private void VerifyOutputFunctionUniqueness(IDescriptor function)
		{
			int n = -1;
			for (int i = 0 ; i < assignments.Count ; ++i) {
				MultiChannelIvSweepSmuChannelAssignment a = assignments[i] as MultiChannelIvSweepSmuChannelAssignment;
				if (a != null && a.Function.Equals(function)) {
					if (n < 0) n = i;
					else throw new SoleOutputFunctionException(function, ((MultiChannelIvSweepSmuChannelAssignment) assignments[n]).Unit, ((MultiChannelIvSweepSmuChannelAssignment) assignments[i]).Unit);
				}
			}
		}

		// ** Binding trial/commitment for units **
		private void AssignUnits()
		{
			// Each channel is verified and its unit symbolized before the assertions. Then every
			// port script is synced, and when syncing changes a port's resource descriptor the
			// pair is recorded, e.g. a port on SMU1 whose channel now names SMU3 records SMU1 to
			// SMU3. UpdateUnitAssignments then retargets the sweep, bias, pulse, monitor and SPGU
			// entries that still refer to SMU1. The Hashtable relies on the descriptors' Equals
			// and GetHashCode.
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				assignment.Verify();
				assignment.SymbolizeUnit();
			}
			AssertChannelUniqueness();
			AssertChannelConsistency();
			{
				Hashtable updates = new Hashtable();
				foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
					ResourceDescriptor formerUnit = assignment.Port.ResDscr;
					assignment.SyncPortScript();
					if (!assignment.Port.ResDscr.Equals(formerUnit)) {
						updates[formerUnit] = assignment.Port.ResDscr;
					}
				}
				UpdateUnitAssignments(updates);
			}
		}
		/// <summary>
		/// The first pass only tests each channel's unit against ResDscrsInCtxt, so an
		/// InvalidResourceDescriptorException leaves every unit as it was. Units are evaluated only
		/// after all tests pass. If a uniqueness or consistency assertion then throws an
		/// NlsException, RecallUnits restores the units and the same exception is rethrown;
		/// exceptions of other types are not caught here.
		/// </summary>
		private void AssignUnits(IScriptContext context)
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				assignment.Verify();
				ResourceDescriptor unit = assignment.TestUnit(context);
				if (ResDscrsInCtxt.IndexOf(unit) < 0) {
					throw new InvalidResourceDescriptorException(unit);
				}
			}
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				assignment.EvaluateUnit(context);
			}
			try {
				AssertChannelUniqueness();
				AssertChannelConsistency();
			} catch(NlsException) {
				RecallUnits();
				throw;
			}
			{
				Hashtable updates = new Hashtable();
				foreach(MultiChannelIvSweepChannelAssignment assignment in assignments) {
					ResourceDescriptor formerUnit = assignment.Port.ResDscr;
					assignment.SyncPortScript();
					if (!assignment.Port.ResDscr.Equals(formerUnit)) {
						updates[formerUnit] = assignment.Port.ResDscr;
					}
				}
				UpdateUnitAssignments(updates);
			}
		}
		/// <summary>
		/// Checks every pair once (l &gt; k): two channels on equal units throw
		/// DuplicateChannelUnitException with the earlier channel's unit name, and datum names are
		/// checked pairwise and against the optional data symbols. The last channel has no partner
		/// but is still checked against the symbols.
		/// </summary>
		private void AssertChannelUniqueness()
		{
			string[] syms = optDataSymDef.Verify();
			for (int k = 0 ; k < assignments.Count ; ++k) {
				MultiChannelIvSweepChannelAssignment x =
					(MultiChannelIvSweepChannelAssignment) assignments[k];
				for (int l = k + 1 ; l < assignments.Count ; ++l) {
					MultiChannelIvSweepChannelAssignment y =
						(MultiChannelIvSweepChannelAssignment) assignments[l];
					if (y.Unit.Equals(x.Unit))
						throw new DuplicateChannelUnitException(x.Unit.Name);
					x.AssertNoDatumNameConfliction(y);
				}
				x.AssertNoDatumNameConfliction(syms);
			}
		}
		/// <summary>
		/// Each channel checks its own settings; the first failure propagates.
		/// </summary>
		private void AssertChannelConsistency()
		{
			foreach (MultiChannelIvSweepChannelAssignment unit in assignments) {
				unit.VerifyConsistency();
			}
		}

		// ** Updating channel unit assignments after trial binding **
		private void UpdateUnitAssignments(Hashtable updates)
		{
			// Applies the same old-to-new unit map to every setup group; an empty map changes no
			// descriptors, but the duplicate-removal passes in each method still run.
			UpdateSweepUnitAssignments(updates);
			UpdateBiasUnitAssignments(updates);
			UpdatePulseUnitAssignments(updates);
			UpdateMonitorUnitAssignments(updates);
			UpdateSpguUnitAssignments(updates);
		}
		private void UpdateSweepUnitAssignments(Hashtable updates)
		{
			UpdatePrimarySweepUnitAssignments(updates);
			UpdateSecondarySweepUnitAssignments(updates);
		}
		/// <summary>
		/// First retargets each range whose SMU is in the map, then keeps only the first range for
		/// each SMU, removing later ranges that now name the same unit.
		/// </summary>
		private void UpdatePrimarySweepUnitAssignments(Hashtable updates)
		{
			SmuIvSweepRangeSetupSequence primary = function.Sweep.Primary.Sequence;
			for (int i = 0, n = primary.Count ; i < n ; ++i) {
				SmuIvSweepRangeSetup range = primary[i];
				if (updates.ContainsKey(range.SmuDscr))
					range.SmuDscr = updates[range.SmuDscr] as SmuDescriptor;
			}
			for (int i = 0 ; i < primary.Count ; ++i) {
				SmuIvSweepRangeSetup range = primary[i];
				for (int k = i + 1 ; k < primary.Count ; ++k) {
					SmuIvSweepRangeSetup dummy = primary[k];
					if (dummy.SmuDscr.Equals(range.SmuDscr)) {
						primary.Remove(dummy);
					}
				}
			}
		}
		private void UpdateSecondarySweepUnitAssignments(Hashtable updates)
		{
			SecondaryIvSweepSetup secondary = function.Sweep.Secondary;
			if (updates.ContainsKey(secondary.ISweep.SmuDscr))
				secondary.ISweep.SmuDscr = updates[secondary.ISweep.SmuDscr] as SmuDescriptor;
			if (updates.ContainsKey(secondary.VSweep.SmuDscr))
				secondary.VSweep.SmuDscr = updates[secondary.VSweep.SmuDscr] as SmuDescriptor;
		}
		/// <summary>
		/// Entries are looked up by ResDscr but updated through SmuDscr; null entries are skipped
		/// in both passes, and for each unit the first entry is kept.
		/// </summary>
		private void UpdatePulseUnitAssignments(Hashtable updates)
		{
			SmuIvPulseChannelSetupSequence pulse = function.Pulse.Sequence;
			//Unit Assignment
			for (int i = 0, n = pulse.Count ; i < n ; ++i) {
				SmuIvPulseChannelSetup p = pulse[i];
				if (p == null) continue;
				if (updates.ContainsKey(p.ResDscr))
					p.SmuDscr = updates[p.ResDscr] as SmuDescriptor;
			}
			for (int i = 0 ; i < pulse.Count ; ++i) {
				SmuIvPulseChannelSetup p = pulse[i];
				if (p == null) continue;
				for (int k = i + 1 ; k < pulse.Count ; ++k) {
					SmuIvPulseChannelSetup dummy = pulse[k];
					if (dummy != null && dummy.ResDscr.Equals(p.ResDscr)) {
						pulse.Remove(dummy);
					}
				}
			}
		}
		/// <summary>
		/// Uses the general ResDscr, so SMU and SPGU bias entries are both retargeted; the first
		/// entry for each unit wins.
		/// </summary>
		private void UpdateBiasUnitAssignments(Hashtable updates)
		{
			BiasSetupSequence bias = function.Bias.Sequence;
			//Unit Assignment
			for (int i = 0, n = bias.Count ; i < n ; ++i) {
				ChannelUnitBiasSetup p  = bias[i];
				if (p == null) continue;
				if (updates.ContainsKey(p.ResDscr))
					p.ResDscr = updates[p.ResDscr] as ResourceDescriptor;
			}
			for (int i = 0 ; i < bias.Count ; ++i) {
				ChannelUnitBiasSetup p = bias[i];
				if (p == null) continue;
				for (int k = i + 1 ; k < bias.Count ; ++k) {
					ChannelUnitBiasSetup dummy = bias[k];
					if (dummy != null && dummy.ResDscr.Equals(p.ResDscr)) {
						bias.Remove(dummy);
					}
				}
			}
		}
		/// <summary>
		/// Only SMU monitor entries are considered; other monitor entries are neither retargeted
		/// nor removed.
		/// </summary>
		private void UpdateMonitorUnitAssignments(Hashtable updates)
		{
			MonitorSetupSequence monitor = function.Monitor.Sequence;
			//Unit Assignment
			for (int i = 0, n = monitor.Count ; i < n ; ++i) {
				SmuIvMonitorSetup p = monitor[i] as SmuIvMonitorSetup;
				if (p == null) continue;
				if (updates.ContainsKey(p.SmuDscr))
					p.SmuDscr = updates[p.SmuDscr] as SmuDescriptor;
			}
			for (int i = 0 ; i < monitor.Count ; ++i) {
				SmuIvMonitorSetup p = monitor[i] as SmuIvMonitorSetup;
				if (p == null) continue;
				for (int k = i + 1 ; k < monitor.Count ; ++k) {
					SmuIvMonitorSetup dummy = monitor[k] as SmuIvMonitorSetup;
					if (dummy != null && dummy.SmuDscr.Equals(p.SmuDscr)) {
						monitor.Remove(dummy);
					}
				}
			}
		}
		/// <summary>
		/// Load and pulse entries follow the same retarget-then-deduplicate rule. The ALWG pattern
		/// list is then walked backwards: a channel being retargeted is renamed to its new unit,
		/// and an entry already held by the new unit is first removed unless that unit is itself
		/// being moved away. Example: with only SPGU1 to SPGU2 in the map, an existing SPGU2 entry
		/// is dropped and SPGU1's entry becomes SPGU2.
		/// </summary>
		private void UpdateSpguUnitAssignments(Hashtable updates)
		{
			SpguLoadSetupSequence spgu_load =  function.Spgu.Load.Sequence;
			//Unit Assignment
			for (int i = 0, n = spgu_load.Count ; i < n ; ++i) {
				SpguLoadSetup p = spgu_load[i];
				if (p == null) continue;
				if (updates.ContainsKey(p.SpguDscr))
					p.SpguDscr = updates[p.SpguDscr] as SpguDescriptor;
			}
			for (int i = 0 ; i < spgu_load.Count ; ++i) {
				SpguLoadSetup p = spgu_load[i];
				if (p == null) continue;
				for (int k = i + 1 ; k < spgu_load.Count ; ++k) {
					SpguLoadSetup dummy = spgu_load[k] as SpguLoadSetup;
					if (dummy != null && dummy.SpguDscr.Equals(p.SpguDscr)) {
						spgu_load.Remove(dummy);
					}
				}
			}
			SpguPulseSetupSequence spgu_pulse =  function.Spgu.Pulse.Sequence;
			//Unit Assignment
			for (int i = 0, n = spgu_pulse.Count ; i < n ; ++i) {
				SpguPulseSetup p = spgu_pulse[i];
				if (p == null) continue;
				if (updates.ContainsKey(p.SpguDscr))
					p.SpguDscr = updates[p.SpguDscr] as SpguDescriptor;
			}
			for (int i = 0 ; i < spgu_pulse.Count ; ++i) {
				SpguPulseSetup p = spgu_pulse[i];
				if (p == null) continue;
				for (int k = i + 1 ; k < spgu_pulse.Count ; ++k) {
					SpguPulseSetup dummy = spgu_pulse[k] as SpguPulseSetup;
					if (dummy != null && dummy.SpguDscr.Equals(p.SpguDscr)) {
						spgu_pulse.Remove(dummy);
					}
				}
			}
			Agilent.B1500.Test.Methods.ServiceInterface.IAlwgPatternSequenceList pattern_seq_list = function.Spgu.Alwg.Waveform.PatternSequenceList;
			for(int i = pattern_seq_list.Count - 1 ; i >= 0; --i) {
				IResourceDescriptor rd = pattern_seq_list[i].Channel;
				if (updates.ContainsKey(rd)) {
					SpguDescriptor new_rd = updates[rd] as SpguDescriptor;
					int index = pattern_seq_list.IndexOf(new_rd);
					if (index >= 0 && !updates.ContainsKey(new_rd)) {
						pattern_seq_list.RemoveAt(index);
					}
					pattern_seq_list.Rename(rd, new_rd);
				}
			}
		}

		// ** Composing the function **
		private void Deploy()
		{
			// SecureSetupSequences must run first so each channel has entries in the sequences
			// that the deploy steps look up; bias deployment runs last and only handles Constant
			// SMU channels and SPGU channels.
			SecureSetupSequences();
			DeployPrimarySweepChannels();
			DeploySecondarySweepChannel();
			DeployBiasChannels();
		}
		/// <summary>
		/// Forces the port and bias sequences to match the channel list position by position: a
		/// missing unit is inserted at i, a misplaced one is moved to i, and surplus tail entries
		/// are trimmed. Example: channels [SMU2, SMU1] and port [SMU1, SMU2, SMU3] give [SMU2,
		/// SMU1, SMU3] after moving SMU2 to 0, then [SMU2, SMU1] after trimming.
		/// </summary>
		private void SecureSetupSequences()
		{
			// Prepare setup for the primary sweep module
			SecurePrimarySweepSequence();
			// Primary sweep and pulse entries are secured before the port pass, so the deploy
			// steps can find a range or pulse entry for every PrimarySweep or pulsed SMU.
			SecurePulseSequence();
			{
				// Prepare setup for the port module to utilize
				PortSetupSequence port = function.Port.Sequence;
				// Monitor entries are handled differently: SMU channels lacking one get it
				// appended, and no reordering is done.
				BiasSetupSequence bias = function.Bias.Sequence;
				MonitorSetupSequence monitor = function.Monitor.Sequence;

				int i;
				for (i = 0 ; i < assignments.Count ; ++i) {

					MultiChannelIvSweepChannelAssignment assignment = (MultiChannelIvSweepChannelAssignment) assignments[i];
					ResourceDescriptor module = assignment.Unit;

					// For the port module
					int portind = port.IndexOf(module);
					// The port entry is made to match the channel at position i; the casts that
					// follow expect the port script at i to match the unit's SMU or SPGU type.
					if (portind < 0) {
						port.Insert(i, module);
					} else if (portind != i) {
						port.Move(portind, i);
					}
					if (module is SmuDescriptor) {
						(port[i] as SmuPortScript).SmuDscrScript = assignment.UnitScript;
					}
					if (module is SpguDescriptor) {
						(port[i] as SpguPortScript).SpguDscrScript = assignment.UnitScript;
					}
					// For the bias module
					int biasind = bias.IndexOf(module);
					if (biasind < 0) {
						bias.Insert(i, module);
					} else if (biasind != i) {
						bias.Move(biasind, i);
					}
					if (assignment is MCIVSM) {
						// For the monitor module
						int monitorind = monitor.IndexOf(module);
						if (monitorind < 0) {
							monitor.Add(module);
						}
					}
				}
				if (port.Count > assignments.Count) {
					port.RemoveRange(assignments.Count, port.Count - assignments.Count);
				}
				if (bias.Count > assignments.Count) {
					bias.RemoveRange(assignments.Count, bias.Count - assignments.Count);
				}
				// The index advances only when nothing is removed, so the entry shifted into
				// position i is checked next.
				for (i = 0 ; i < monitor.Count ;) {
					if (FindSmuAssignmentFor(monitor[i].ResDscr) == null) {
						monitor.RemoveAt(i);
					} else {
						++i;
					}
				}
			}
		}
		private void SecurePrimarySweepSequence()
		{
			// Prepare setup for the primary sweep module
			SmuDescriptorSet assg = GetPrimarySmus();

			//Arranging the setup sequence for primary sweep
			SmuIvSweepRangeSetupSequence primary = function.Sweep.Primary.Sequence;
			// Same insert, move and trim pattern as the port pass, using PrimarySweep SMUs in
			// channel order; afterwards the primary sequence holds exactly those units.
			for (int n = 0, i ; n < assg.Count ; ++n) {
				i = primary.IndexOf(assg[n]);
				if (i < 0) {
					primary.Insert(n, assg[n]);
				} else if (i != n) {
					primary.Move(i, n);
				}
			}
			if (primary.Count > assg.Count) {
				primary.RemoveRange(
					assg.Count, primary.Count - assg.Count);
			}
		}
		/// <summary>
		/// Pulse entries are kept for every SMU in IPulse or VPulse mode, whatever its output
		/// function, so pulsed sweeps and pulsed biases both find one.
		/// </summary>
		private void SecurePulseSequence() {
			// Prepare setup for the pulse module
			SmuDescriptorSet assg = GetPulseSmus();

			//Arranging the setup sequence for pulse
			SmuIvPulseChannelSetupSequence pulse = function.Pulse.Sequence;
			for (int n = 0, i ; n < assg.Count ; ++n) {
				i = pulse.IndexOf(assg[n]);
				if (i < 0) {
					pulse.Insert(n, assg[n]);
				} else if (i != n) {
					pulse.Move(i, n);
				}
			}
			if (pulse.Count > assg.Count) {
				pulse.RemoveRange(
					assg.Count, pulse.Count - assg.Count);
			}
		}

		/// <summary>
		/// For each PrimarySweep SMU channel with a range entry, the mode selects one of four
		/// deploy steps; a PrimarySweep channel in Common mode, or any other mode, throws
		/// InvalidOperationException.
		/// </summary>
		private void DeployPrimarySweepChannels()
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				if (assignment.Function.Equals(
						MultiChannelIvSweepSmuChannelAssignment.OutputFunction.PrimarySweep)) {
					MCIVSM ch = assignment as MCIVSM;
					if (ch == null) {
						continue;
					}

					SmuIvSweepRangeScript primary = FindPrimaryFor(ch.SmuUnit);
					if (primary == null) continue;
					if (assignment.Mode.Equals(MCIVSM.OpMode.I)) {
						DeployPrimaryISweepChannel(primary, ch.SmuUnit);
					} else if (assignment.Mode.Equals(MCIVSM.OpMode.IPulse)) {
						DeployPrimaryIPulseSweepChannel(primary, ch.SmuUnit);
					} else if (assignment.Mode.Equals(MCIVSM.OpMode.V)) {
						DeployPrimaryVSweepChannel(primary, ch.SmuUnit);
					} else if (assignment.Mode.Equals(MCIVSM.OpMode.VPulse)) {
						DeployPrimaryVPulseSweepChannel(primary, ch.SmuUnit);
					} else {
						throw new InvalidOperationException();
					}
				}
			}
		}
		/// <summary>
		/// Selects the current sweep as non-pulsed, binds it to the SMU, turns that SMU's bias into
		/// a dependent follower of the sweep and monitors it for voltage; V-mode channels do the
		/// reverse and monitor current.
		/// </summary>
		private void DeployPrimaryISweepChannel(
			SmuIvSweepRangeScript primary, SmuDescriptor smu)
		{
			primary.Sweep = primary.ISweep;
			primary.Sweep.MultiChannelPulsed = false;
			primary.SmuDscr = smu;
			AdjustBiasToPrimaryISweep(primary.ISweep);
			SwitchToVMonitor(smu);
		}
		private void DeployPrimaryIPulseSweepChannel(
			SmuIvSweepRangeScript primary, SmuDescriptor smu)
		{
			// The pulse entry exists because SecurePulseSequence added one for this pulsed SMU.
			// Both descriptors point at an unnumbered virtual descriptor while the sweep and pulse
			// are switched and associated; finally puts the real SMU back on both even if a step
			// throws.
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			primary.SmuDscr =
				pulse.IPulse.SmuDscr = CreateOmnipotent();
			try {
				primary.Sweep = primary.ISweep;
				primary.Sweep.MultiChannelPulsed = true;
				pulse.Pulse = pulse.IPulse;
				primary.ISweep.Associate(pulse.IPulse);
			} finally {
				primary.SmuDscr = pulse.IPulse.SmuDscr = smu;
			}
			AdjustBiasToPrimaryISweep(primary.ISweep);
			SwitchToVMonitor(smu);
		}
		private void DeployPrimaryVSweepChannel(
			SmuIvSweepRangeScript primary, SmuDescriptor smu)
		{
			primary.Sweep = primary.VSweep;
			primary.Sweep.MultiChannelPulsed = false;
			primary.SmuDscr = smu;
			AdjustBiasToPrimaryVSweep(primary.VSweep);
			SwitchToIMonitor(smu);
		}

		private void DeployPrimaryVPulseSweepChannel(
			SmuIvSweepRangeScript primary, SmuDescriptor smu)
		{
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			primary.SmuDscr =
				pulse.VPulse.SmuDscr = CreateOmnipotent();
			try {
				primary.Sweep = primary.VSweep;
				primary.Sweep.MultiChannelPulsed = true;
				pulse.Pulse = pulse.VPulse;
				primary.VSweep.Associate(pulse.VPulse);
			} finally {
				primary.SmuDscr = pulse.VPulse.SmuDscr = smu;
			}
			AdjustBiasToPrimaryVSweep(primary.VSweep);
			SwitchToIMonitor(smu);
		}

		/// <summary>
		/// When the sweep's SMU has a bias entry, that bias is made dependent, non-pulsed and out
		/// of common mode, its source and compliance scripts are cleared, and it is associated with
		/// the sweep. The same virtual-descriptor and finally pattern restores the sweep's SMU
		/// afterwards.
		/// </summary>
		private void AdjustBiasToPrimaryISweep(SmuISweepRangeScript sweep)
		{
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
		private void AdjustBiasToPrimaryVSweep(SmuVSweepRangeScript sweep)
		{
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

		/// <summary>
		/// Without a SecondarySweep channel the function's secondary sweep is disabled, undoing any
		/// earlier enablement; otherwise the channel's mode selects one of four deploy steps and an
		/// unlisted mode throws.
		/// </summary>
		private void DeploySecondarySweepChannel()
		{
			MultiChannelIvSweepSmuChannelAssignment assignment =
				FindSmuAssignmentForFunction(
					MultiChannelIvSweepSmuChannelAssignment.OutputFunction.SecondarySweep);
			if (assignment == null) {
				function.Sweep.Secondary.Disable();
				return;
			}
			SmuDescriptor smu = assignment.SmuUnit;
			if (assignment.Mode.Equals(MCIVSM.OpMode.I)) {
				DeploySecondaryIStaircaseSweepChannel(smu);
			} else if (assignment.Mode.Equals(MCIVSM.OpMode.IPulse)) {
				DeploySecondaryIPulseStaircaseSweepChannel(smu);
			} else if (assignment.Mode.Equals(MCIVSM.OpMode.V)) {
				DeploySecondaryVStaircaseSweepChannel(smu);
			} else if (assignment.Mode.Equals(MCIVSM.OpMode.VPulse)) {
				DeploySecondaryVPulseStaircaseSweepChannel(smu);
			} else {
				throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Enables and selects the secondary current sweep with both pulse flags off, ties its
		/// SMU's bias to it and switches that SMU to a voltage monitor.
		/// </summary>
		private void DeploySecondaryIStaircaseSweepChannel(
			SmuDescriptor smu)
		{
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			sec.ISweep.SmuDscr = CreateOmnipotent();
			try {
				sec.ISweep.Enabled = true;
				sec.Sweep = sec.ISweep;
				sec.ISweep.Pulsed = false;
				sec.ISweep.MultiChannelPulsed = false;
			} finally {
				sec.ISweep.SmuDscr = smu;
			}
			AdjustBiasToSecondaryISweep();
			SwitchToVMonitor(smu);
		}
		/// <summary>
		/// Pulsed variant: Pulsed stays false and MultiChannelPulsed is set, with the sweep
		/// associated to the SMU's IPulse entry; the descriptors are restored in finally as in the
		/// primary case.
		/// </summary>
		private void DeploySecondaryIPulseStaircaseSweepChannel(
			SmuDescriptor smu)
		{
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			sec.ISweep.SmuDscr =
				pulse.IPulse.SmuDscr = CreateOmnipotent();
			try {
				sec.ISweep.Enabled = true;
				sec.Sweep = sec.ISweep;
				sec.ISweep.Pulsed = false;
				sec.ISweep.MultiChannelPulsed = true;
				pulse.Pulse = pulse.IPulse;
				sec.ISweep.Associate(pulse.IPulse);
			} finally {
				sec.ISweep.SmuDscr = pulse.IPulse.SmuDscr = smu;
			}
			AdjustBiasToSecondaryISweep();
			SwitchToVMonitor(smu);
		}
		private void DeploySecondaryVStaircaseSweepChannel(
			SmuDescriptor smu)
		{
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			sec.VSweep.SmuDscr = CreateOmnipotent();
			try {
				sec.VSweep.Enabled = true;
				sec.Sweep = sec.VSweep;
				sec.VSweep.Pulsed = false;
				sec.VSweep.MultiChannelPulsed = false;
			} finally {
				sec.VSweep.SmuDscr = smu;
			}
			AdjustBiasToSecondaryVSweep();
			SwitchToIMonitor(smu);
		}
		private void DeploySecondaryVPulseStaircaseSweepChannel(
			SmuDescriptor smu)
		{
			SecondaryIvSweepScript sec = function.Sweep.Secondary;
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			sec.VSweep.SmuDscr =
				pulse.VPulse.SmuDscr = CreateOmnipotent();
			try {
				sec.VSweep.Enabled = true;
				sec.Sweep = sec.VSweep;
				sec.VSweep.Pulsed = false;
				sec.VSweep.MultiChannelPulsed = true;
				pulse.Pulse = pulse.VPulse;
				sec.VSweep.Associate(pulse.VPulse);
			} finally {
				sec.VSweep.SmuDscr =
					pulse.VPulse.SmuDscr = smu;
			}
			AdjustBiasToSecondaryVSweep();
			SwitchToIMonitor(smu);
		}
		private void AdjustBiasToSecondaryISweep()
		{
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
		private void AdjustBiasToSecondaryVSweep()
		{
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

		/// <summary>
		/// SMU channels whose function is not Constant are skipped, since sweep deployment already
		/// handled them, and channels without a bias entry are skipped too. SMU modes map to five
		/// deploy steps and SPGU modes to two; any other mode throws InvalidOperationException. The
		/// SPGU setup is aligned with the final bias setup after every channel is deployed.
		/// </summary>
		private void DeployBiasChannels()
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				{
					SmuDescriptor smu = assignment.Unit as SmuDescriptor;
					if (smu != null) {
						if (!assignment.Function.Equals(MultiChannelIvSweepSmuChannelAssignment.OutputFunction.Constant))
							continue;
						SmuIvBiasScript bias = FindBiasFor(smu);
						if (bias == null) continue;
						bias.SmuDscr = smu;
						if (assignment.Mode.Equals(MCIVSM.OpMode.I)) {
							DeployIStepBiasChannel(bias);
						} else if (assignment.Mode.Equals(MCIVSM.OpMode.IPulse)) {
							DeployIPulseBiasChannel(bias);
						} else if (assignment.Mode.Equals(MCIVSM.OpMode.V)) {
							DeployVStepBiasChannel(bias);
						} else if (assignment.Mode.Equals(MCIVSM.OpMode.VPulse)) {
							DeployVPulseBiasChannel(bias);
						} else if (assignment.Mode.Equals(MCIVSM.OpMode.Common)) {
							DeployCommonModeChannel(bias);
						} else {
							throw new InvalidOperationException();
						}
					}
				}
				{
					SpguDescriptor cau = assignment.Unit as SpguDescriptor;
					if (cau != null) {
						SpguVBiasScript bias = FindBiasFor(cau);
						if (bias != null) {
							bias.SpguDscr = cau;
							if (assignment.Mode.Equals(MCIVSP.OpMode.VPulse)) {
								DeployVPulseModeChannel(bias);
							} else if (assignment.Mode.Equals(MCIVSP.OpMode.VAlwg)) {
								DeployVAlwgModeChannel(bias);
							} else {
								throw new InvalidOperationException();
							}
						}
					}
				}
			}
			function.Spgu.Align(function.Bias);
		}
		/// <summary>
		/// Independent, non-pulsed current bias; the SMU is monitored for voltage.
		/// </summary>
		private void DeployIStepBiasChannel(SmuIvBiasSetup setup)
		{
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.IBias;
			setup.IBias.Pulsed = false;
			setup.IBias.MultiChannelPulsed = false;
			SwitchToVMonitor(setup.IBias.SmuDscr);
		}
		/// <summary>
		/// Like the step bias but with MultiChannelPulsed set, and the bias is associated with the
		/// SMU's IPulse entry, which SecurePulseSequence guarantees for IPulse channels.
		/// </summary>
		private void DeployIPulseBiasChannel(SmuIvBiasSetup setup)
		{
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.IBias;
			setup.IBias.Pulsed = false;
			setup.IBias.MultiChannelPulsed = true;
			SmuDescriptor smu = setup.IBias.SmuDscr;
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			pulse.IPulse.SmuDscr = smu;
			pulse.Pulse = pulse.IPulse;
			setup.IBias.Associate(pulse.IPulse);
			SwitchToVMonitor(smu);
		}
		/// <summary>
		/// Independent, non-pulsed voltage bias; the SMU is monitored for current.
		/// </summary>
		private void DeployVStepBiasChannel(SmuIvBiasSetup setup)
		{
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.VBias;
			setup.VBias.Pulsed = false;
			setup.VBias.MultiChannelPulsed = false;
			SwitchToIMonitor(setup.VBias.SmuDscr);
		}
		/// <summary>
		/// Pulsed voltage bias associated with the SMU's VPulse entry; monitored for current.
		/// </summary>
		private void DeployVPulseBiasChannel(SmuIvBiasSetup setup)
		{
			setup.Dependent = false;
			setup.InCommonMode = false;
			setup.Bias = setup.VBias;
			setup.VBias.Pulsed = false;
			setup.VBias.MultiChannelPulsed = true;
			SmuDescriptor smu = setup.VBias.SmuDscr;
			SmuIvPulseChannelScript pulse = FindPulseFor(smu);
			pulse.VPulse.SmuDscr = smu;
			pulse.Pulse = pulse.VPulse;
			setup.VBias.Associate(pulse.VPulse);
			SwitchToIMonitor(setup.VBias.SmuDscr);
		}
		/// <summary>
		/// Only the dependent and common-mode flags change; the active bias is not reselected, and
		/// the SMU is monitored for current using VBias's descriptor.
		/// </summary>
		private void DeployCommonModeChannel(SmuIvBiasSetup setup)
		{
			setup.Dependent = false;
			setup.InCommonMode = true;
			SwitchToIMonitor(setup.VBias.SmuDscr);
		}
		/// <summary>
		/// SPGU pulse mode: independent, PulseBias selected and its sampling turned off.
		/// </summary>
		private void DeployVPulseModeChannel(SpguVBiasSetup setup)
		{
			setup.Dependent = false;
			setup.Bias = setup.PulseBias;
			setup.PulseBias.Sampling =  false;
		}
		/// <summary>
		/// SPGU ALWG mode: independent, AlwgBias selected and its sampling turned off.
		/// </summary>
		private void DeployVAlwgModeChannel(SpguVBiasSetup setup)
		{
			setup.Dependent = false;
			setup.Bias = setup.AlwgBias;
			setup.AlwgBias.Sampling =  false;
		}
		/// <summary>
		/// An SMU without an SMU monitor entry is ignored; otherwise the entry is rebound to the
		/// SMU and set to the current monitor.
		/// </summary>
		private void SwitchToIMonitor(SmuDescriptor smu)
		{
			SmuIvMonitorSetup monitor = FindMonitorFor(smu);
			if (monitor != null) {
				monitor.SmuDscr = smu;
				monitor.Monitor = monitor.IMonitor;
			}
		}
		private void SwitchToVMonitor(SmuDescriptor smu)
		{
			SmuIvMonitorSetup monitor = FindMonitorFor(smu);
			if (monitor != null) {
				monitor.SmuDscr = smu;
				monitor.Monitor = monitor.VMonitor;
			}
		}

		/// <summary>
		/// When any SMU channel is pulsed, every monitor entry is marked pulsed, the
		/// high-resolution ADC is disabled and the high-speed ADC is set to Waveform; otherwise
		/// monitors are non-pulsed, the high-resolution ADC is enabled and the high-speed ADC is
		/// set to Spot.
		/// </summary>
		private void AdjustForPulse()
		{
			bool pulsed = IsPulseContained();
			MonitorSetupSequence monitor = function.Monitor.Sequence;
			for (int i = 0, n = monitor.Count ; i < n ; ++i) {
				SmuIvMonitorSetup cm = monitor[i] as SmuIvMonitorSetup;
				cm.Pulsed = pulsed;
			}
			if (pulsed) {
				function.Adc.DisableHrAdc();
			} else {
				function.Adc.EnableHrAdc();
			}
			function.Adc.HsAdc.Configure(
				pulsed ? HsAdcSetup.Configuration.Waveform :
				HsAdcSetup.Configuration.Spot
			);
		}

		// Current assignments contain pulsed operation
		private bool IsPulseContained()
		{
			// SPGU channels never count; the first SMU channel in IPulse or VPulse mode returns
			// true.
			for (int i = 0, n = assignments.Count ; i < n ; ++i) {
				MultiChannelIvSweepSmuChannelAssignment cu = assignments[i] as MultiChannelIvSweepSmuChannelAssignment;
				if (cu != null) {
					if (cu.Mode.Equals(
							MultiChannelIvSweepSmuChannelAssignment.OpMode.IPulse)
						||
						cu.Mode.Equals(
							MultiChannelIvSweepSmuChannelAssignment.OpMode.VPulse)
						) {
						return true;
					}
				}
			}
			return false;
		}
		// ** Undeployed unit assignment delegates **
		private SmuDescriptorSet GetConcreteSmus()
		{
			// Candidate SMUs are the map's SMUs plus its GNDU and null-SMU descriptors, filtered
			// against the modes allowed for multi-channel SMU channels. When the map returns no
			// SMU set, the extras are skipped and the filter receives null.
			SmuDescriptorSet realSmus = Context.Configuration.Map.GetSmuDescriptors();
			if(realSmus != null) {
				SmuDescriptorSet gnds =
					Context.Configuration.Map.GetGnduDescriptors();
				for (int i = 0; i < gnds.Count; i++) {
					realSmus.Add(gnds[i]);
				}
				SmuDescriptorSet nullSmus =
					Context.Configuration.Map.GetNullSmuDescriptors();
				for (int i = 0; i < nullSmus.Count; i++) {
					realSmus.Add(nullSmus[i]);
				}
			}
			return SmuOutputModeFilter.Filter(realSmus, MCIVSM.OpMode.Set);
		}
		/// <summary>
		/// Removes every assigned unit except the one equal to the given unit, so a channel keeps
		/// its own unit among the choices. With null, as AddSmu passes, all assigned units are
		/// removed: with SMU1..SMU4 and SMU1 and SMU3 assigned, idle is [SMU2, SMU4].
		/// </summary>
		private SmuDescriptorSet GetIdleSmus(SmuDescriptor unit)
		{
			SmuDescriptorSet smus = GetConcreteSmus();
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				if (!assignment.Unit.Equals(unit)) smus.Remove(assignment.Unit);
			}
			return smus;
		}

		/// <summary>
		/// Adds the given unit when it is not already listed and is not virtual, so a channel on a
		/// real unit outside the filtered set still sees its own unit as a candidate.
		/// </summary>
		private SmuDescriptorSet GetConcreteSmus(SmuDescriptor unit)
		{
			SmuDescriptorSet smus = GetConcreteSmus();
			if (unit != null && smus.IndexOf(unit) < 0 && !(unit.Qualifier is IVirtualSmuQualifier)) {
				smus.Add(unit);
			}
			return smus;
		}

		/// <summary>
		/// Same idle rule for SPGUs, starting from the map's unfiltered SPGU descriptors.
		/// </summary>
		private SpguDescriptorSet GetIdleSpgus(SpguDescriptor unit)
		{
			SpguDescriptorSet cau = Context.Configuration.Map.GetSpguDescriptors();
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				if (!assignment.Unit.Equals(unit)) cau.Remove(assignment.Unit);
			}
			return cau;
		}

		/// <summary>
		/// SPGU counterpart of GetConcreteSmus(unit): a real, unlisted unit is added to the
		/// returned set.
		/// </summary>
		private SpguDescriptorSet GetConcreteSpgus(SpguDescriptor unit)
		{
			SpguDescriptorSet smus = Context.Configuration.Map.GetSpguDescriptors();
			if (unit != null && smus.IndexOf(unit) < 0 && !(unit.Qualifier is IVirtualSpguQualifier)) {
				smus.Add(unit);
			}
			return smus;
		}

		/// <summary>
		/// PrimarySweep SMUs in channel order; this order becomes the primary sweep sequence order.
		/// </summary>
		private SmuDescriptorSet GetPrimarySmus()
		{
			SmuDescriptorSet primary = new SmuDescriptorSet();
			for (int i = 0, n = assignments.Count ; i < n ; ++i) {
				MultiChannelIvSweepSmuChannelAssignment a =
					assignments[i] as MultiChannelIvSweepSmuChannelAssignment;
				if (a != null && a.Function.Equals(MultiChannelIvSweepSmuChannelAssignment.OutputFunction.PrimarySweep)) {
					primary.Add(a.SmuUnit);
				}
			}
			return primary;
		}
		/// <summary>
		/// SMUs in IPulse or VPulse mode in channel order, whatever their output function.
		/// </summary>
		private SmuDescriptorSet GetPulseSmus()
		{
			SmuDescriptorSet pulse = new SmuDescriptorSet();
			for (int i = 0, n = assignments.Count ; i < n ; ++i) {
				MultiChannelIvSweepSmuChannelAssignment a =
					assignments[i] as MultiChannelIvSweepSmuChannelAssignment;
				if (a != null) {
					if (a.Mode.Equals(MultiChannelIvSweepSmuChannelAssignment.OpMode.IPulse)
						|| a.Mode.Equals(MultiChannelIvSweepSmuChannelAssignment.OpMode.VPulse)) {
						pulse.Add(a.SmuUnit);
					}
				}
			}
			return pulse;
		}
		// ** Miscellaneous **
		private int CirculateIndex(int index)
		{
			// Because C# remainder keeps the dividend's sign, a negative result is shifted up:
			// with 4 channels, -5 % 4 = -1 and 4 + -1 = 3. Move only calls this after finding the
			// assignment, so Count is at least 1 and no division by zero occurs.
			index %= assignments.Count;
			if (index >= 0) return index;
			return assignments.Count + index;
		}

		// ** Find subject script for the specified unit **
		private SmuIvSweepRangeScript FindPrimaryFor(SmuDescriptor smu)
		{
			// Lookups in the function's sequences are by descriptor; a missing unit or an entry of
			// another script type returns null.
			SmuIvSweepRangeSetupSequence primary = function.Sweep.Primary.Sequence;
			int n = primary.IndexOf(smu);
			if (n >= 0) return primary[n] as SmuIvSweepRangeScript;
			return null;
		}
		/// <summary>
		/// Only an SMU I/V bias script is returned; SPGU bias entries yield null here.
		/// </summary>
		private SmuIvBiasScript FindBiasFor(SmuDescriptor smu)
		{
			BiasSetupSequence bias = function.Bias.Sequence;
			int n = bias.IndexOf(smu);
			if (n >= 0) return bias[n] as SmuIvBiasScript;
			return null;
		}
		/// <summary>
		/// SPGU overload: returns the SPGU bias script for that unit, or null.
		/// </summary>
		private SpguVBiasScript FindBiasFor(SpguDescriptor spgu)
		{
			BiasSetupSequence bias = function.Bias.Sequence;
			int n = bias.IndexOf(spgu);
			if (n >= 0) return bias[n] as SpguVBiasScript;
			return null;
		}
		/// <summary>
		/// Returns null when the SMU has no pulse entry; callers reach this only for pulsed SMUs,
		/// which SecurePulseSequence provides for.
		/// </summary>
		private SmuIvPulseChannelScript FindPulseFor(SmuDescriptor smu)
		{
			SmuIvPulseChannelSetupSequence pulse = function.Pulse.Sequence;
			int n = pulse.IndexOf(smu);
			if (n >= 0) return pulse[n] as SmuIvPulseChannelScript;
			return null;
		}
		/// <summary>
		/// Returns null for units without an SMU monitor entry, which makes the monitor switches do
		/// nothing.
		/// </summary>
		private SmuIvMonitorSetup FindMonitorFor(SmuDescriptor smu)
		{
			MonitorSetupSequence monitor = function.Monitor.Sequence;
			int n = monitor.IndexOf(smu);
			if (n >= 0) return monitor[n] as SmuIvMonitorSetup;
			return null;
		}
		/// <summary>
		/// Returns the first SMU channel whose unit equals the descriptor; SPGU channels never
		/// match.
		/// </summary>
		private MultiChannelIvSweepSmuChannelAssignment FindSmuAssignmentFor(IResourceDescriptor unit)
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				MCIVSM cu = assignment as MCIVSM;
				if (cu != null && cu.Unit.Equals(unit))
					return cu;
			}
			return null;
		}
		/// <summary>
		/// SPGU counterpart: first SPGU channel on the descriptor, or null.
		/// </summary>
		private MultiChannelIvSweepSpguChannelAssignment FindSpguAssignmentFor(IResourceDescriptor unit)
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				MultiChannelIvSweepSpguChannelAssignment cau = assignment as MultiChannelIvSweepSpguChannelAssignment;
				if (cau != null && cau.Unit.Equals(unit)) {
					return cau;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the first SMU channel with the function; for SecondarySweep,
		/// VerifyOutputFunctionUniqueness has already ruled out a second one.
		/// </summary>
		private MultiChannelIvSweepSmuChannelAssignment FindSmuAssignmentForFunction(IDescriptor func)
		{
			foreach (MultiChannelIvSweepChannelAssignment assignment in assignments) {
				MCIVSM cu = assignment as MCIVSM;
				if (cu != null && cu.Function.Equals(func))
					return cu;
			}
			return null;
		}

		// ** Virtual unit creation **
		private static SmuDescriptor CreateSmuDescriptor(int index)
		{
			// Virtual SMUs are numbered from 1, so the channel at index 0 gets virtual descriptor
			// 1.
			return SmuDescriptor.CreateVirtual(index + 1);
		}
		/// <summary>
		/// Same numbering for SPGUs: index i gives virtual descriptor i+1.
		/// </summary>
		private static SpguDescriptor CreateSpguDescriptor(int index)
		{
			return SpguDescriptor.CreateVirtual(index + 1);
		}
		/// <summary>
		/// An unnumbered virtual SMU, used as a temporary descriptor while sweep, pulse and bias
		/// scripts are switched and associated.
		/// </summary>
		private static SmuDescriptor CreateOmnipotent()
		{
			return SmuDescriptor.CreateVirtual();
		}
	}
}
