/*
 * Base class for one channel's assignment in a multi-channel IV sweep. It holds a unit descriptor,
 * which is given either directly or through a unit script, along with current and voltage data
 * names and a mode. Subclasses supply the valid units, modes and functions, plus the verification
 * and parsing steps. This class fixes the shared rules: setting Unit verifies the value and clears
 * the script, and evaluating the script must yield a resource descriptor. A mode is stored only if
 * it is found in Modes, and Pack and Unpack carry the names and mode under a parameter index.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using BM = Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using TOS = Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using UTS = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public abstract class MultiChannelIvSweepChannelAssignment : AutoMarshalByRefObject, UTS.IMultiChannelIvSweepChannelAssignment {
		public delegate void EventHandler(MultiChannelIvSweepChannelAssignment sender, EventArgs args);

		protected ResourceDescriptor unit;
		protected string unitScript;
		protected string iName;
		protected string vName;
		/// <summary>
		/// The constructor stores the mode unchecked. SetMode, used by Mode and Unpack, stores the
		/// matching element of Modes instead.
		/// </summary>
		BM.IDescriptor mode;

		public abstract ChannelUnitPortSetup Port { get; }
		public abstract IResourceDescriptorSet Units { get; }
		public abstract string IName { get; set;}
		public abstract string VName { get; set;}
		public abstract BM.IDescriptorSet Modes {get;}
		public abstract BM.IDescriptor Function { get; set;}
		public abstract BM.IDescriptorSet Functions { get; }

		public abstract object Clone();
		public abstract void Verify();
		public abstract void VerifyConsistency();
		public abstract void SymbolizeUnit();
		public abstract void RecallUnit();
		public abstract void SyncPortScript();

		protected abstract ResourceDescriptor Verify(IResourceDescriptor value);
		protected abstract void SetUnitScript(string value);
		protected abstract void OverwriteUnitIvName();
		protected abstract void ParseAsUnit(string value);
		protected abstract BM.IDescriptor ConvertModeStringToDescriptor(string mode);

		public MultiChannelIvSweepChannelAssignment(ResourceDescriptor unit, string unitScript, string iName, string vName, BM.IDescriptor mode) {

			Throw.ForNull(unit);
			this.unit = unit;
			this.unitScript = unitScript;
			this.iName = iName;
			this.vName = vName;
			this.mode = mode;
		}

		protected MultiChannelIvSweepChannelAssignment(MultiChannelIvSweepChannelAssignment x) {

			unit = x.unit;
			unitScript = x.unitScript;
			iName = x.iName;
			vName = x.vName;
			mode = x.mode;
		}

		IResourceDescriptor UTS.IIvSweepChannelAssignment.Unit {
			get { return unit; }
			// Verify checks the value, and SetUnit then drops any unit script, so a directly
			// assigned unit replaces a scripted one.
			set { this.SetUnit(this.Verify(value)); }
		}

		public ResourceDescriptor Unit {
			get { return unit; }
			set { this.SetUnit(this.Verify(value)); }
		}

		public string UnitScript {
			get { return unitScript; }
			set { this.SetUnitScript(value); }
		}

		IResourceDescriptorSet UTS.IIvSweepChannelAssignment.Units {
			get { return this.Units; }
		}

		public BM.IDescriptor Mode {
			get { return mode; }
			set { this.SetMode(value); }
		}

		public void AssertNoDatumNameConfliction(MultiChannelIvSweepChannelAssignment x) {

			if (x == null) throw new ArgumentNullException();
			// Empty names never conflict. A non-empty IName equal to either of x's names throws;
			// for example, IName "I1" against x with VName "I1" throws with "I1".
			if (this.IName == x.IName && this.IName != String.Empty || this.IName == x.VName && this.IName != String.Empty) {
				throw new UTS.DuplicateChannelDataNameException(this.IName);
			}
			if (this.VName == x.IName && this.VName != String.Empty || this.VName == x.VName && this.VName != String.Empty) {
				throw new UTS.DuplicateChannelDataNameException(this.VName);
			}
		}

		public void AssertNoDatumNameConfliction(params String[] opts) {

			if (opts == null) {
				return;
			}
			// Each non-empty entry is compared against both names, and the first match throws with
			// that entry.
			foreach (String x in opts) {
				if ((this.IName == x && x != String.Empty) || (this.VName == x && x != String.Empty)) {
					throw new UTS.DuplicateChannelDataNameException(x);
				}
			}
		}

		public ResourceDescriptor TestUnit(IScriptContext context) {

			Throw.ForNull(context);
			// Without a script, the stored unit is returned. With a script, it is evaluated but
			// the stored unit is left unchanged, unlike EvaluateUnit.
			if (unitScript == null) return unit;
			
			return this.EvaluateUnitScript(context);
		}

		public void EvaluateUnit(IScriptContext context) {

			Throw.ForNull(context);
			if (unitScript != null) {
				// The script result overwrites the stored unit, but the script is kept, so later
				// evaluations run it again.
				unit = this.EvaluateUnitScript(context);
			}
			this.OverwriteUnitIvName();
		}

		public virtual void Pack(IParameterPack package, int index) {

			// Names are written as stored and the mode as its string form, all under the given
			// index; Unpack reads back the same three keys.
			Throw.ForNull(package);
			package.AddParameter("Channel.IName", index, iName);
			package.AddParameter("Channel.VName", index, vName);
			package.AddParameter("Channel.Mode", index, mode.ToString());
		}

		void IPackableItem.Unpack(IParameterPack package, int index) {
			this.Unpack(package, index);
		}

		public virtual MultiChannelIvSweepChannelAssignment Unpack(IParameterPack package, int index) {

			Throw.ForNull(package);
			Parameter parameter;

			// A missing parameter leaves the current value in place; a present one replaces it,
			// even with null.
			parameter = package.Parameters["Channel.IName", index];
			if (parameter != null) {
				string param = null;
				parameter.GetValue(ref param);
				iName = param;
			}

			parameter = package.Parameters["Channel.VName", index];
			if (parameter != null) {
				string param = null;
				parameter.GetValue(ref param);
				vName = param;
			}

			parameter = package.Parameters["Channel.Mode", index];
			if (parameter != null) {
				string param = null;
				parameter.GetValue(ref param);
				BM.IDescriptor mode = this.ConvertModeStringToDescriptor(param);
				// A mode string that does not convert to a descriptor is ignored. A converted mode
				// that is not in Modes makes SetMode throw ArgumentException.
				if (mode != null) this.SetMode(mode);
			}
			// Returns this for the typed caller; the explicit interface version discards the
			// result.
			return this;
		}

		public void PoolResourceLabel(ResourceLabelTable labels) {

			Throw.ForNull(labels);
			// Only a fixed unit gets a label; when a unit script is set, nothing is added. With
			// VName "V1" and IName "I1" the label is "V1/I1", with only IName "I1" it is "I1", and
			// with both names empty nothing is added.
			if (this.unitScript == null) {
				string v = this.VName, i = this.IName;
				if (v.Length > 0) {
					labels.Add(this.unit, i.Length > 0 ? v + '/' + i : v);
				} else if (i.Length > 0) {
					labels.Add(this.unit, i);
				}
			}
		}

		protected virtual ResourceDescriptor EvaluateUnitScript(IScriptContext context) {

			try {
				// A descriptor of another type and a script that yields no descriptor both end as
				// NonResourceDescriptorScriptException carrying the script text.
				var desc = context.EvaluateAsDescriptor(this.unitScript) as ResourceDescriptor;
				if (desc == null) throw new NonResourceDescriptorScriptException(unitScript);
				return desc;
			} catch (NonDescriptorScriptException) {
				throw new NonResourceDescriptorScriptException(unitScript);
			}
		}

		protected void SetUnit(ResourceDescriptor unit) {
			this.unit = unit;
			// Clearing the script makes TestUnit, EvaluateUnit and PoolResourceLabel use the given
			// unit.
			unitScript = null;
		}

		protected void SetMode(BM.IDescriptor value) {

			Throw.ForNull(value);
			// The element found in Modes at that index is stored, not the argument itself.
			int index = this.Modes.IndexOf(value);
			if (index < 0) throw new ArgumentException();
			this.mode = this.Modes[index];
		}
	}
}
