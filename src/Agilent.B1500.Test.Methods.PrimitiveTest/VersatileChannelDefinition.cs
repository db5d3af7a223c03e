using System;
using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Provides channel units(SMU, SPGU and CMU) implementation. <br/>
	/// Thig class associate the channel units to a VersatileScriptFunction instance
	/// and enable the instance to be a content of a multi kind function test method.
	/// </summary>
	public class VersatileChannelDefinition : Setup, IVersatileChannelDefinition
	{
		/// <summary>
		/// Creates a new VersatileChannelDefinition instance.
		/// </summary>
		/// <param name="context">The context this instance is set-up within.</param>
		/// <param name="function">A VersatileSctiptFunction instance</param>
		public VersatileChannelDefinition(ISetupContext context,VersatileScriptFunction function):
			base(context)
		{
			Throw.ForNull(function);
			
			this.function = function;
			this.assignments = new ArrayList();
			// The definition starts without a monitor and is attached to the function's monitor
			// here.
			this.optDataSymDef = new VersatileOptionalDataSymbolDefinition(this.function.Monitor, null);
			// Assignments are built from the port scripts already in the function's sequence, and
			// the monitor is given a live query for the assigned units.
			this.ResetAssignments();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="x">An instance to be copied.</param>
		protected VersatileChannelDefinition(VersatileChannelDefinition x):
			base(x)
		{
			this.function = x.function;

			//clone assignment channels
			this.assignments = new ArrayList();
			for(int i=0;i<x.assignments.Count;++i)
			{
				// The clone's unit query is rebound to this instance's methods so the candidate
				// lists come from this instance's Context; any assignment that is not SMU or CMU
				// is cast to SPGU, and an assignment of another type would throw
				// InvalidCastException.
				VersatileChannelAssignment copy = (x.assignments[i] as VersatileChannelAssignment).Clone() as VersatileChannelAssignment;
                if(copy is VersatileSmuChannelAssignment)
                {
                    VersatileSmuChannelAssignment smu = (VersatileSmuChannelAssignment)copy;
                    smu.SetSmuQuery(new VersatileSmuChannelAssignment.SmuQuery(this.GetConcreteSmus));
                }
                else if(copy is VersatileCmuChannelAssignment)
                {
                    VersatileCmuChannelAssignment cmu = (VersatileCmuChannelAssignment)copy;
                    cmu.SetCmuQuery(new VersatileCmuChannelAssignment.CmuQuery(this.GetConcreteCmus));
                }
                else
                {
                    VersatileSpguChannelAssignment spgu = (VersatileSpguChannelAssignment)copy;
                    spgu.SetSpguQuery(new VersatileSpguChannelAssignment.SpguQuery(this.GetConcreteSpgus));
                }
				this.assignments.Add(copy);
			}

			//copy the optional data symbol definition
			this.optDataSymDef = x.optDataSymDef.Clone() as VersatileOptionalDataSymbolDefinition;
			// The cloned symbol definition is attached to the monitor of the shared function.
			this.optDataSymDef.Associate(this.function.Monitor);
		}

		/// <summary>
		/// Provides maximum manageable channel count of the context. <br/>
		/// For HRSMUs, replaced with its qualifier.
		/// </summary>
		public int SmuMaxCount
		{
			get{return this.Context.Configuration.Map.GetSmuDescriptors().Count;}
		}

		/// <summary>
		/// Provides maximum manageable CMU count of the context.
		/// </summary>
		public int CmuMaxCount
		{
			get{return this.Context.Configuration.Map.GetCmuDescriptors().Count;}
		}
		
		/// <summary>
		/// Provides maximum manageabe SPGU count of the context.
		/// </summary>
		public int SpguMaxCount
		{
			get{return this.Context.Configuration.Map.GetSpguDescriptors().Count;}
		}
		
		/// <summary>
		/// Provides maximum manageable channel count of the context.
		/// </summary>
		public int MaxCount
		{
			// The total is the sum of SMU, CMU and SPGU descriptors in the configuration map.
			get{return this.Context.Configuration.Map.GetCmuDescriptors().Count +
					  this.Context.Configuration.Map.GetSmuDescriptors().Count +
					  this.Context.Configuration.Map.GetSpguDescriptors().Count;}
		}
		
		/// <summary>
		/// Provides currently assigned SMU count.
		/// </summary>
		public int SmuCount
		{
			get
			{
				int count = 0;
				for(int i=0;i<assignments.Count;++i)
				{
					if(assignments[i] is VersatileSmuChannelAssignment)
						++count;
				}
				return count;
			}
		}

		/// <summary>
		/// Provides currently assigned CMU count.
		/// </summary>
		public int CmuCount
		{
			get
			{
				int count = 0;
				for(int i=0;i<assignments.Count;++i)
				{
					if(assignments[i] is VersatileCmuChannelAssignment)
						++count;
				}
				return count;
			}
		}
		
		/// <summary>
		/// Provides currently assigned SPGU count.
		/// </summary>
		public int SpguCount
		{
			get
			{
				int count = 0;
				for(int i=0;i<assignments.Count;++i)
				{
					if(assignments[i] is VersatileSpguChannelAssignment)
						++count;
				}
				return count;
			}
		}

		/// <summary>
		/// Provides currently assigned channel count.
		/// </summary>
		public int Count
		{
			get{return assignments.Count;}
		}

		/// <summary>
		/// Gets or sets the VersatileOptionalDataSymbolDefinition instance which represents
		/// the optional data symbol that this instance has.
		/// </summary>
		public VersatileOptionalDataSymbolDefinition OptDataSymDef
		{
			get{return this.optDataSymDef;}
			set
			{
				// A null value is rejected, and the new definition is attached to the current
				// function's monitor.
				Throw.ForNull(value);
				(this.optDataSymDef = value).Associate(this.function.Monitor);
			}
		}

		/// <summary>
		/// Provides a VersatileChannelAssignment instance at the index.
		/// </summary>
		IVersatileChannelAssignment IVersatileChannelDefinition.this[int index]
		{
			get{return this[index];}
		}

		/// <summary>
		/// Provides a VersatileChannelAssignment instance at the index.
		/// </summary>
		public VersatileChannelAssignment this[int index]
		{
			get{return this.assignments[index] as VersatileChannelAssignment;}
		}

		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		public override object Clone()
		{
			return new VersatileChannelDefinition(this);
		}
		
		/// <summary>
		/// Defines the stimuls surface.
		/// </summary>
		/// <param name="function">An instance of a type implementing ScriptFunction.</param>
		/// <returns>This instance after defined.</returns>
		public VersatileChannelDefinition Define(VersatileScriptFunction function)
		{
			Throw.ForNull(function);
			
			// Assignments are rebuilt only for a different function; defining with the same
			// function keeps the current assignments.
			if(this.function != function)
			{
				this.function = function;
				// The symbol definition is moved to the new function's monitor before the
				// assignments are rebuilt from that function's sequence.
				this.optDataSymDef.Associate(this.function.Monitor);
				this.ResetAssignments();
			}
            return this;
		}

		/// <summary>
		/// Synchronizes a conveyer belt of channnel units and its channel assignment instances.
		/// </summary>
		public void SyncPortScripts()
		{
			for(int i=0;i<this.Count;++i)
				this[i].SyncPortScript();
		}

		/// <summary>
		/// Evaluates the current conditions of all the context.
		/// If all the conditions required are satisfied, the definition package is established.
		/// </summary>
		/// <param name="context"></param>
		public void Evaluate(IScriptContext context)
		{
			this.AssignChannels(context);
		}
		
		
		/// <summary>
		/// This method is called when test module createc a setup hierarchy.
		/// </summary>
		public override void SetUp()
		{
			//Makes up port script sequence.
			this.AssignChannels();
		}
		
		/// <summary>
		/// Adds a SMU assignment to this instance.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the operation fails.</exception>
		public IVersatileChannelAssignment AddSmu()
		{
			//Add a port script to the sequence referring a free SMU
			SmuDescriptorSet descriptors = this.GetIdleSmus(null);
			// A null unit means no assignment is exempt, so every assigned unit is removed and
			// only free SMUs remain; the count cap is checked as well, and either condition
			// throws.
			if(descriptors.Count==0 || this.SmuCount>=this.SmuMaxCount)
				throw new InvalidOperationException();

			// The first free descriptor is used; the port script is added to the function's
			// sequence together with the assignment so both lists grow by one.
			VersatileSmuChannelAssignment assignment = new VersatileSmuChannelAssignment(this.function.Port.Sequence.Add(AdjustIvName(descriptors[0])) as SmuPortScript);
			assignment.SetSmuQuery(new VersatileSmuChannelAssignment.SmuQuery(this.GetConcreteSmus));
			this.assignments.Add(assignment);
			return assignment;
		}
		
		/// <summary>
		/// Adds a CMU assignment to this instance.
		/// </summary>
		public IVersatileChannelAssignment AddCmu()
		{
			//Add a port script to the sequence referring a free CMU
			CmuDescriptorSet descriptors = this.GetIdleCmus(null);
			if(descriptors.Count==0 || this.CmuCount>=this.CmuMaxCount)
				throw new InvalidOperationException();

			VersatileCmuChannelAssignment assignment = new VersatileCmuChannelAssignment(this.function.Port.Sequence.Add(AdjustIvName(descriptors[0])) as CmuPortScript);
			assignment.SetCmuQuery(new VersatileCmuChannelAssignment.CmuQuery(this.GetConcreteCmus));
			this.assignments.Add(assignment);
			return assignment;
		}
		
		/// <summary>
		/// Adds a SPGU assignment to this instance.
		/// </summary>
		public IVersatileChannelAssignment AddSpgu()
		{
			//Add a port script to the sequence referring a free SPGU
			SpguDescriptorSet descriptors = this.GetIdleSpgus(null);
			if(descriptors.Count==0 || this.SpguCount>=this.SpguMaxCount)
				throw new InvalidOperationException();					
            
			VersatileSpguChannelAssignment assignment = new VersatileSpguChannelAssignment(this.function.Port.Sequence.Add(AdjustIvName(descriptors[0])) as SpguPortScript);
			assignment.SetSpguQuery(new VersatileSpguChannelAssignment.SpguQuery(this.GetConcreteSpgus));
			this.assignments.Add(assignment);
			return assignment;
		}

		/// <summary>
		/// Removes the assignment from this instance.
		/// </summary>
		/// <param name="assignment">The assignment to remove.</param>
		public void Remove(IVersatileChannelAssignment assignment)
		{
			int index = this.assignments.IndexOf(assignment);
			// An assignment not in this instance is ignored here, whereas Move throws for the same
			// case.
			if(index<0)
				return;

			VersatileChannelAssignment item = this.assignments[index] as VersatileChannelAssignment;
			this.assignments.RemoveAt(index);
			// The port script is removed as well, so the sequence and the list stay parallel.
			this.function.Port.Sequence.Remove(item.Port);
		}
		
		/// <summary>
		/// Moves the location of the assignment in this instance.
		/// </summary>
		/// <param name="assignment">The movement target.</param>
		/// <param name="step">The count how many the target moves.
		/// For example, 0 does nothing, 1 moves the target downward by 1 and -3 moves it upward by 3. </param>
		/// <returns>The renewed index of the moved target.</returns>
		public int Move(IVersatileChannelAssignment assignment,int step)
		{
			int index = this.assignments.IndexOf(assignment);
			if(index<0)
				throw new ArgumentException();
            
			// The target index is wrapped over the full count before removal, so moving past
			// either end wraps around: with 4 items, index 3 and step 1 gives 0, index 0 and step
			// -3 gives 1.
			int step_index = CirculateIndex(index+step);
			// Only the assignment list is reordered here; the port script sequence is brought back
			// into the same order by SecureSetupSequences during the next Deploy.
			this.assignments.RemoveAt(index);
			this.assignments.Insert(step_index,assignment);
			return step_index;
		}

		/// <summary>
		/// Assigns all the channels(HRSMU/SMU/CMU/SPGU) to the function and reconstruct the port script sequence.
		/// </summary>
		public void AssignChannels()
		{
			// Units must be assigned before Deploy, because Deploy reads each assignment's Unit
			// and UnitScript.
			this.AssignUnits();
			this.Deploy();
		}
		
		/// <summary>
		/// Assigns all the channels(HRSMU/SMU/CMU/SPGU) to the function and reconstruct the port script sequence.
		/// </summary>
		public void AssignChannels(IScriptContext context)
		{
			// Units must be assigned before Deploy, because Deploy reads each assignment's Unit
			// and UnitScript.
			this.AssignUnits(context);
			this.Deploy();
		}
		
		/// <summary>
		/// Packs the data by the parameter package.
		/// </summary>
		/// <param name="package">A parameter package.</param>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);

			// Each channel is written under its list position, which Unpack uses to restore the
			// same order.
			for(int i=0;i<assignments.Count;++i)
			{
				if(assignments[i] is VersatileSmuChannelAssignment)
					package.AddParameter("Channel.UnitType",i,"SMU");
				else if(assignments[i] is VersatileCmuChannelAssignment)
					package.AddParameter("Channel.UnitType",i,"CMU");
				else if(assignments[i] is VersatileSpguChannelAssignment)
					package.AddParameter("Channel.UnitType",i,"SPGU");
					
				(assignments[i] as VersatileChannelAssignment).Pack(package,i);
			}

			this.optDataSymDef.Pack(package);
		}

		/// <summary>
		/// Unpacks the data from the parameter package.
		/// </summary>
		/// <param name="package">A parameter package.</param>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);
			// The loop position i, not the stored parameter index, is the channel index handed to
			// each assignment's Unpack, matching the i used by Pack.
			int[] indices = package.Parameters.IndicesOf("Channel.UnitType");

			PortScriptSequence sequence = this.function.Port.Sequence;
			// The sequence and the list are both cleared so that they are rebuilt in step, one
			// port script per restored assignment.
			sequence.Clear();
			this.assignments.Clear();

			for(int i=0;i<indices.Length;++i)
			{
				string unittype = string.Empty;
				package.Parameters[indices[i]].GetValue(ref unittype);
				// A unit type other than SMU, CMU or SPGU adds nothing but still uses up its
				// position i.
				if(unittype=="SMU")
				{
					// A virtual descriptor numbered from the channel position stands in until
					// units are assigned; channel 0 gets virtual number 1.
					SmuPortScript pscript = (SmuPortScript)sequence.Add(CreateSmuDescriptor(i));
					VersatileSmuChannelAssignment assignment = new VersatileSmuChannelAssignment(pscript);
					assignment.Unpack(package,i);
					assignment.SetSmuQuery(new VersatileSmuChannelAssignment.SmuQuery(this.GetConcreteSmus));
					this.assignments.Add(assignment);
				}
				else if(unittype=="CMU")
				{
					CmuPortScript pscript = (CmuPortScript)sequence.Add(CreateCmuDescriptor(i));
					VersatileCmuChannelAssignment assignment = new VersatileCmuChannelAssignment(pscript);
					assignment.Unpack(package,i);
					assignment.SetCmuQuery(new VersatileCmuChannelAssignment.CmuQuery(this.GetConcreteCmus));
					this.assignments.Add(assignment);
				}
				else if(unittype=="SPGU")
				{
					SpguPortScript pscript = (SpguPortScript)sequence.Add(CreateSpguDescriptor(i));
					VersatileSpguChannelAssignment assignment = new VersatileSpguChannelAssignment(pscript);
					assignment.Unpack(package,i);
					assignment.SetSpguQuery(new VersatileSpguChannelAssignment.SpguQuery(this.GetConcreteSpgus));
					this.assignments.Add(assignment);
				}
			}

			this.optDataSymDef.Unpack(package);
		}

		/// <summary>
		/// Reconstructs assignment list for the functional surface.
		/// </summary>
		private void ResetAssignments()
		{
			this.BuildAssignments();

			// The monitor gets a delegate rather than a snapshot, so its candidates follow later
			// additions and removals.
			this.function.Monitor.SetCandidatesQuery(new VersatileMonitorSetup.CandidatesQuery(this.GetCurrentAssignedUnits));
		}
		
		/// <summary>
		/// Proceeds assignment for all channel units. </para>
		/// This method shall:</para>
		/// 1. check SMU channel's validity(lack or miss of definitions),</para>
		/// 2. check step voltages of entire SMU channels can be generated,</para>
		/// 3. check SMU channel's value.
		/// 
		/// </summary>
		/// <exception cref="Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.DuplicateChannelUnitException">Throw if the target has one or more duplicated channel units.</exception>
		/// <exception cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.InvalidResourceDescriptorException">Throw if the target has one or more invalid channel units.</exception>
		private void AssignUnits()
		{
			//Confirm observable setups validition.
			this.function.Monitor.AssertObservablesValidity();

			//Symbolizes units in this context
			foreach (VersatileChannelAssignment channelAssignment in this.assignments)
			{
				// Units are symbolized before the uniqueness check because that check compares
				// each assignment's Unit.
				channelAssignment.Verify();
                channelAssignment.SymbolizeUnit();
			}

			//Confirms SMU/CMU assignment uniqueness
			this.AssertChannelUniqueness();
            //Confirms the exclusive access at the select.
            this.AssertExclusiveAccessToScuuResources();
			//The table of resources that are to be updated.
			Hashtable updates = new Hashtable();
			foreach (VersatileChannelAssignment channelAssignment in this.assignments)
			{
				// The descriptor is captured before syncing so that a changed unit can be recorded
				// as an old-to-new pair.
				ResourceDescriptor prv = channelAssignment.Port.ResDscr;
				channelAssignment.SyncPortScript();
				// Only changed units are recorded; the table is keyed by the old descriptor and is
				// used to redirect monitor observables that still refer to it.
				if(!channelAssignment.Port.ResDscr.Equals(prv))
					updates[prv] = channelAssignment.Port.ResDscr;
			}

			this.UpdateUnitAssignments(updates);
		}

		/// <summary>
		/// Proceeds assignment for all channel units. </para>
		/// This method shall:</para>
		/// 1. evaluate SMU channel's condition and validity with a provided script context, </para>
		/// 2. check SMU channel's assignment uniqueness,</para>
		/// 3. check step voltages of entire SMU channels can be generated,</para>
		/// 4. check SMU channel's value.
		/// 
		/// </summary>
		/// <param name="context"></param>
		/// <exception cref="Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.DuplicateChannelUnitException">Throw if the target has one or more duplicated channel units.</exception>
		/// <exception cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.InvalidResourceDescriptorException">Throw if the target has one or more invalid channel units.</exception>
		private void AssignUnits(IScriptContext context)
		{
			this.function.Monitor.AssertObservablesValidity();
			// Every assignment is verified and its tested unit checked against the context before
			// any is evaluated, so a bad unit stops the run before any assignment has been
			// changed.
			foreach(VersatileChannelAssignment assignment in this.assignments)
			{
				assignment.Verify();

				//A unit which got not to be in available list.
				ResourceDescriptor prv = assignment.TestUnit(context);
				if(this.ResDscrsInCtxt.IndexOf(prv)<0)
					throw new InvalidResourceDescriptorException(prv);
			}

			foreach(VersatileChannelAssignment assignment in this.assignments)
			{
				assignment.EvaluateUnit(context);
			}

			// Units have already been evaluated against the context at this point; on an
			// NlsException the assignments are recalled so no unit is left half-changed, and the
			// bare rethrow keeps the original stack.
			try
			{
				//Confirms SMU/CMU assignment uniqueness
				this.AssertChannelUniqueness();
                //Confirms the exclusive access at the select.
                this.AssertExclusiveAccessToScuuResources();
			}
			catch(NlsException)
			{
				//Recall all prvUnits because of the round transaction
				this.RecallUnits();
				throw;
			}

			Hashtable updates = new Hashtable();
			foreach(VersatileChannelAssignment assignment in this.assignments)
			{
				// The descriptor is captured before syncing so that a changed unit can be recorded
				// as an old-to-new pair.
				ResourceDescriptor prv = assignment.Port.ResDscr;
				assignment.SyncPortScript();
				if(!assignment.Port.ResDscr.Equals(prv))
					updates[prv] = assignment.Port.ResDscr;
			}

			this.UpdateUnitAssignments(updates);
		}

		/// <summary>
		/// Builds port script seguence according from current channel settings.
		/// </summary>
		private void BuildAssignments()
		{
			this.assignments.Clear();

			PortScriptSequence sequence = this.function.Port.Sequence;
			for(int i=0;i<sequence.Count;++i)
			{
				if(sequence[i] is SmuPortScript)
				{
					SmuPortScript pscr = sequence[i] as SmuPortScript;
					VersatileSmuChannelAssignment assignment = new VersatileSmuChannelAssignment(pscr);
					assignment.SetSmuQuery(new VersatileSmuChannelAssignment.SmuQuery(this.GetConcreteSmus));
					this.assignments.Add(assignment);
				}
				else if(sequence[i] is CmuPortScript)
				{
					CmuPortScript pscr = sequence[i] as CmuPortScript;
					VersatileCmuChannelAssignment assignment = new VersatileCmuChannelAssignment(pscr);
					assignment.SetCmuQuery(new VersatileCmuChannelAssignment.CmuQuery(this.GetConcreteCmus));
					this.assignments.Add(assignment);
				}
				else if(sequence[i] is SpguPortScript)
				{
					SpguPortScript pscr = sequence[i] as SpguPortScript;
					VersatileSpguChannelAssignment assignment = new VersatileSpguChannelAssignment(pscr);
					assignment.SetSpguQuery(new VersatileSpguChannelAssignment.SpguQuery(this.GetConcreteSpgus));
					this.assignments.Add(assignment);
				}
			}
		}
		
		/// <summary>
		/// Recalls the channel unit to undo the last test run.
		/// </summary>
		private void RecallUnits()
		{
			foreach (VersatileChannelAssignment channelAssignment in this.assignments)
				channelAssignment.RecallUnit();
		}
		
		/// <summary>
		/// Deploys the setups.
		/// </summary>
		private void Deploy()
		{
			this.SecureSetupSequences();
		}
		
		/// <summary>
		/// Renews the sequence in finishing connection test,
		/// </summary>
		private void SecureSetupSequences()
		{
			//Make up port script sequence
			PortScriptSequence sequence =this.function.Port.Sequence;
			for(int i=0;i<assignments.Count;++i)
			{
				VersatileChannelAssignment assignment = (VersatileChannelAssignment)assignments[i];
				ResourceDescriptor resdscr = assignment.Unit;

				//Adds and inserts similar resource descriptor from the map.
				int index = sequence.IndexOf(resdscr);
				if(index<0)
					sequence.Insert(i,resdscr);
				else if(index!=i)
					((SetupSequence)sequence).Move(index,i);

				// The port script at position i is cast by descriptor kind, and anything that is
				// neither SMU nor CMU is treated as SPGU.
				if(resdscr is SmuDescriptor)
					(sequence[i] as SmuPortScript).SmuDscrScript = assignment.UnitScript;
				else if(resdscr is CmuDescriptor)
					(sequence[i] as CmuPortScript).CmuDscrScript = assignment.UnitScript;
				else //SpguDescriptor
					(sequence[i] as SpguPortScript).SpguDscrScript = assignment.UnitScript;
			}

			// Port scripts beyond the assignment count have no assignment left, so they are
			// trimmed to keep both lengths equal.
			if(sequence.Count>this.assignments.Count)
				((SetupSequence)sequence).RemoveRange(this.assignments.Count,sequence.Count-this.assignments.Count);
		}
		
		/// <summary>
		/// Confirms whether SMU/CMU define table has non-duplicated units.
		/// </summary>
		/// <exception cref="DuplicateChannelUnitException">Thrown if more than two channel definitions uses a same unit concerned.</exception>
		private void AssertChannelUniqueness()
		{
			// The option names are collected once and each assignment is checked against them,
			// while every pair of assignments is compared for equal units and clashing datum
			// names.
			string[] optnames = this.optDataSymDef.Verify();

			for(int index=0; index<this.assignments.Count; ++index)
			{
				VersatileChannelAssignment basis = (VersatileChannelAssignment)this.assignments[index];
				for(int target=index+1; target<this.assignments.Count; ++target)
				{
					VersatileChannelAssignment comp = (VersatileChannelAssignment)this.assignments[target];
					// The first duplicate pair found throws, and the message carries the name of
					// the earlier assignment's unit.
					if(comp.Unit.Equals(basis.Unit))
						throw new Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.DuplicateChannelUnitException(basis.Unit.Name);
					basis.AssertNoDatumNameConfliction(comp);
				}
				basis.AssertNoDatumNameConfliction(optnames);
			}
		}
		
        /// <summary>
        /// Confirming that exclusive access is executed to the resource.
        /// </summary>
        private void AssertExclusiveAccessToScuuResources()
        {
            // The SCUU rule applies only when some assignment uses a unit qualified as ScuuMfCmu;
            // in that case every SMU assignment must use a descriptor from the SCUU-independent
            // set.
            if(!ContainsScuuMfCmu(this.assignments))
                return;

            SmuDescriptorSet smus = this.Context.Configuration.Map.GetScuuIndependentSmuDescriptors();
            foreach(VersatileChannelAssignment assignment in this.assignments)
            {
                if(assignment is VersatileSmuChannelAssignment)
                {
                    SmuDescriptor desc = (SmuDescriptor)assignment.Unit;
                    // A single SMU outside the SCUU-independent set rejects the whole definition.
                    if(!smus.Contains(desc))
                        throw new SimultaneousUseOfScuuResourcesException(desc.Name);
                }
            }
        }
        
        /// <summary>
		/// Deals with positions of definitions re-arranged according to element setups in a channel sequence. <br/>
		/// The target element setup in observation setup and symbol definition has to consistent with the definition in the channel sequence. <br/>
		/// This methd takes care for it." is different from the actual order and to confirm the symbol concerned.
		/// </summary>
		/// <param name="updates"></param>
        private void UpdateUnitAssignments(Hashtable updates)
		{
            UpdateMonitorUnitAssignments(updates);
		}
		
		/// <summary>
		/// Deals with positions of definitions re-arranged according to element setups in a channel sequence. <br/>
		/// The target element setup in observation setup and symbol definition has to consistent with the definition in the channel sequence. <br/>
		/// This methd takes care for it." is different from the actual order and to confirm the symbol concerned.
		/// </summary>
		/// <param name="updates"></param>
		private void UpdateMonitorUnitAssignments(Hashtable updates)
		{
			VersatileObservableSetupSequnece sequence = this.function.Monitor.Sequence;
			for(int i=0;i<sequence.Count;++i)
			{
				VersatileObservableSetup observable = sequence[i];
                if( observable != null)
                {
                    // Observables whose unit is not a key in the update table keep their unit, and
                    // null entries in the monitor sequence are skipped.
                    if(updates.ContainsKey(observable.Unit))
                        observable.Unit = updates[observable.Unit] as ResourceDescriptor;
                }
			}
		}
		
		/// <summary>
		/// descriptors provider requiring SMU.
		/// </summary>
		private SmuDescriptorSet GetConcreteSmus(SmuDescriptor unit)
		{
			SmuDescriptorSet descriptors = this.Context.Configuration.Map.GetSmuDescriptors();
			// The assignment's current unit is appended when the map lacks it, so a non-virtual
			// unit stays selectable; virtual units are never added.
			if(unit!=null && descriptors.IndexOf(unit)<0 &&
                !(unit.Qualifier is IVirtualSmuQualifier))
				descriptors.Add(unit);

			return descriptors;
		}
		
		/// <summary>
		/// descriptors provider requiring CMU.
		/// </summary>
		private CmuDescriptorSet GetConcreteCmus(CmuDescriptor unit)
		{
			CmuDescriptorSet descriptors = this.Context.Configuration.Map.GetCmuDescriptors();
			if(unit!=null && descriptors.IndexOf(unit)<0 &&
                !(unit.Qualifier is IVirtualCmuQualifier))
				descriptors.Add(unit);
			
			return descriptors;
		}
		
		/// <summary>
		/// descriptors provider requiring SPGU.
		/// </summary>
		private SpguDescriptorSet GetConcreteSpgus(SpguDescriptor unit)
		{
			SpguDescriptorSet descriptors = this.Context.Configuration.Map.GetSpguDescriptors();
			if(unit!=null && descriptors.IndexOf(unit)<0 &&
                !(unit.Qualifier is IVirtualSpguQualifier))
				descriptors.Add(unit);

			return descriptors;
		}
		
		/// <summary>
		/// descriptors provider for SMU excluding ones already assigned.
		/// </summary>
		private SmuDescriptorSet GetIdleSmus(SmuDescriptor unit)
		{
			SmuDescriptorSet descriptors = this.Context.Configuration.Map.GetSmuDescriptors();
			foreach (VersatileChannelAssignment assignment in this.assignments)
			{
				// Passing a unit keeps that unit available even though it is assigned, so an
				// assignment can see its own unit among the idle ones.
				if(!assignment.Unit.Equals(unit)) 
					descriptors.Remove(assignment.Unit);
			}
			return descriptors;
		}
		
		/// <summary>
		/// descriptors provider for CMU excluding ones already assigned.
		/// </summary>
		private CmuDescriptorSet GetIdleCmus(CmuDescriptor unit)
		{
			CmuDescriptorSet descriptors = this.Context.Configuration.Map.GetCmuDescriptors();
			foreach (VersatileChannelAssignment assignment in this.assignments)
			{
				if(!assignment.Unit.Equals(unit))
					descriptors.Remove(assignment.Unit);
			}
			return descriptors;
		}
		
		/// <summary>
		/// descriptors provider for SPGU excluding ones already assigned.
		/// </summary>
		private SpguDescriptorSet GetIdleSpgus(SpguDescriptor unit)
		{
			SpguDescriptorSet descriptors = this.Context.Configuration.Map.GetSpguDescriptors();
			foreach (VersatileChannelAssignment assignment in this.assignments)
			{
				if(!assignment.Unit.Equals(unit))
					descriptors.Remove(assignment.Unit);
			}
			return descriptors;
		}
		
		/// <summary>
		/// Converts to a circulated index.
		/// </summary>
		/// <param name="index">A raw index to convert.</param>
		/// <returns>The converted index.</returns>
		private int CirculateIndex(int index)
		{
			// C# remainder keeps the sign of the dividend, so a negative result is shifted by
			// Count; with 4 assignments, -3 gives 1 and 5 gives 1. Count is never zero here
			// because Move calls this only after finding the assignment.
			index %= assignments.Count;
			return (index>=0)? index:assignments.Count+index;
		}
		
		/// <summary>
		/// Adjusts HV name according to argument unit descriptor.
		/// </summary>
		private SmuDescriptor AdjustIvName(SmuDescriptor unit)
		{
			for(int i=0;i<assignments.Count;++i)
			{
				VersatileChannelAssignment assignment = assignments[i] as VersatileChannelAssignment;
				if(assignment==null) continue;
				if(!assignment.Unit.Equals(unit))
				{
					if(((SpaSmuDescriptor)unit).IName==assignment.IName)
						((SpaSmuDescriptor)unit).IName=null;
					if(((SpaSmuDescriptor)unit).VName==assignment.VName)
						((SpaSmuDescriptor)unit).VName=null;
				}
			}

			return unit;
		}
		
		/// <summary>
		/// Adjusts VName according to argument unit descriptor.
		/// </summary>
		private CmuDescriptor AdjustIvName(CmuDescriptor unit)
		{
			//SpaCmuDescriptor does not have IName
			//just reset this because other assignment do not have IName yet
			unit.VName = null;

			return unit;
		}
		
		/// <summary>
		/// Adjusts VName according to argument unit descriptor.
		/// </summary>
		private SpguDescriptor AdjustIvName(SpguDescriptor unit)
		{
			//SpaSpgDescriptor does not have IName
			//just reset this because other assignment do not have IName yet
			unit.VName = null;

			return unit;
		}

		/// <summary>
		/// Collects current assigned units and returns.
		/// </summary>
		/// <returns>A collection the assigned units by all SMU assignment.</returns>
		private ResourceDescriptorSet GetCurrentAssignedUnits()
		{
			ResourceDescriptorSet descriptors = new ResourceDescriptorSet();
			for(int i=0;i<assignments.Count;++i)
			{
				try
				{
					// The result is handed to the monitor as its candidate units.
					descriptors.Add((assignments[i] as VersatileChannelAssignment).Unit);
				}
                catch(ArgumentException){/*Duplicate descriptors assigned is just skipped*/}
			}

			return descriptors;
		}
        
        /// <summary>
        /// Confirms that SCUU ScuuMfCmu is included in the list.
        /// </summary>
        /// <param name="assignments"></param>
        /// <returns></returns>
        private static bool ContainsScuuMfCmu(ArrayList assignments)
        {
            foreach(VersatileChannelAssignment assignment in assignments)
            {
                // A single assignment is enough to return true.
                if(assignment.Unit.Qualifier is ScuuMfCmuQualifier)
                    return true;
            }
            return false;
        }
        
		/// <summary>
		/// Gets a resource descriptor by using an index.
		/// </summary>
		/// <param name="index">The index by which the descriptor is created.</param> 
		/// <returns>A create descriptor.</returns>
		private static SmuDescriptor CreateSmuDescriptor(int index)
		{
			// Virtual numbers start at 1, so index 0 gives 1 and index 2 gives 3.
			return SmuDescriptor.CreateVirtual(index+1);
		}
		
		/// <summary>
		/// Gets a resource descriptor by using an index.
		/// </summary>
		/// <param name="index">The index by which the descriptor is created.</param> 
		/// <returns>A create descriptor.</returns>
		private static CmuDescriptor CreateCmuDescriptor(int index)
		{
			return CmuDescriptor.CreateVirtual(index+1);
		}
		
		/// <summary>
		/// Gets a resource descriptor by using an index.
		/// </summary>
		/// <param name="index">The index by which the descriptor is created.</param> 
		/// <returns>A create descriptor.</returns>
		private static SpguDescriptor CreateSpguDescriptor(int index)
		{
			return SpguDescriptor.CreateVirtual(index+1);
		}
		
		private VersatileScriptFunction function;
		private ArrayList assignments;
		private VersatileOptionalDataSymbolDefinition optDataSymDef;
	}
}
