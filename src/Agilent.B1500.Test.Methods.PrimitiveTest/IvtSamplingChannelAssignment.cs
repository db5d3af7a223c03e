/*
 * Abstract base for one sampling channel assignment that holds a unit, a current data name, a
 * voltage data name and a mode. The unit is either a fixed descriptor or a unit script that is
 * evaluated later against a script context. Assigning a unit directly clears the script, and
 * EvaluateUnit resolves the script and then lets the subclass overwrite its names. Pack and Unpack
 * move the names and mode through an indexed parameter pack. Subclasses supply unit and mode
 * validation, the mode set, script handling and cloning.
 */
using System;

using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public abstract class IvtSamplingChannelAssignment
		: AutoMarshalByRefObject, IIvtSamplingChannelAssignment, ICloneable, IPackableItem {

		public delegate void EventHandler(IvtSamplingChannelAssignment sender, EventArgs args);

		protected ResourceDescriptor unit;

		/// <summary>
		/// When non-null, the unit comes from this script and the unit field is only a fallback or
		/// the last evaluated result.
		/// </summary>
		protected string unitScript;

		protected string iName;

		protected string vName;

		private IDescriptor mode;

		public abstract ChannelUnitPortSetup Port { get; }

		public abstract IResourceDescriptorSet Units { get; }

		public abstract string IName { get; set; }

		public abstract string VName { get; set; }

		public abstract IDescriptorSet Modes { get; }

		IResourceDescriptor IIvtSamplingChannelAssignment.Unit {
			get { return unit; }
			// Verify lets the subclass validate and convert the value, and SetUnit then discards
			// any pending unit script.
			set { SetUnit(Verify(value)); }
		}

		public ResourceDescriptor Unit {
			get { return unit; }
			set { SetUnit(Verify((IResourceDescriptor)value)); }
		}

		public string UnitScript {
			get { return unitScript; }
			set { SetUnitScript(value); }
		}

		IResourceDescriptorSet IIvtSamplingChannelAssignment.Units {
			get { return Units; }
		}

		public IDescriptor Mode {
			get { return mode; }
			set { SetMode(value); }
		}

		public IvtSamplingChannelAssignment(
			ResourceDescriptor unit, string unitScript,
			string iName, string vName, IDescriptor mode
		) {
			this.unit = unit;
			this.unitScript = unitScript;
			this.iName = iName;
			this.vName = vName;
			this.mode = mode;
		}

		/// <summary>
		/// Copies all five fields; the referenced descriptors are shared with x rather than
		/// duplicated.
		/// </summary>
		protected IvtSamplingChannelAssignment(IvtSamplingChannelAssignment x) {
			unit = x.unit;
			unitScript = x.unitScript;
			iName = x.iName;
			vName = x.vName;
			mode = x.mode;
		}

		public abstract object Clone();

		public void AssertNoDatumNameConfliction(IvtSamplingChannelAssignment x) {
			if (x == null) {
				throw new ArgumentNullException();
			}
			// Because && binds tighter than ||, an empty name never counts as a conflict. For
			// example, IName "I1" and x.VName "I1" throws with "I1".
			if (IName == x.IName && IName != string.Empty || IName == x.VName && IName != string.Empty) {
				throw new DuplicateChannelDataNameException(IName);
			}
			if (VName == x.IName && VName != string.Empty || VName == x.VName && VName != string.Empty) {
				throw new DuplicateChannelDataNameException(VName);
			}
		}

		public void AssertNoDatumNameConfliction(params string[] opts) {
			// A null array means there is nothing to check, so it is not treated as an error.
			if (opts == null) {
				return;
			}
			foreach (string opt in opts) {
				if (IName == opt && opt != string.Empty || VName == opt && opt != string.Empty) {
					throw new DuplicateChannelDataNameException(opt);
				}
			}
		}

		public abstract void Verify();

		public abstract void VerifyConsistency();

		public ResourceDescriptor TestUnit(IScriptContext context) {
			Throw.ForNull(context);
			// Evaluating here leaves the stored unit and script unchanged, unlike EvaluateUnit.
			return (unitScript == null) ? unit : EvaluateUnitScript(context);
		}

		public void EvaluateUnit(IScriptContext context) {
			Throw.ForNull(context);
			if (unitScript != null) {
				// The script is kept, so later calls evaluate it again.
				unit = EvaluateUnitScript(context);
			}
			// Runs even when no script exists, so the names are refreshed for a fixed unit too.
			OverwriteUnitIvName();
		}

		public abstract void SymbolizeUnit();

		public abstract void RecallUnit();

		public abstract void SyncPortScript();

		public virtual void Pack(IParameterPack package, int index) {
			// The keys must match those read in Unpack, and the mode text must be readable by
			// ConvertModeStringToDescriptor.
			Throw.ForNull(package);
			package.AddParameter("Channel.IName", index, iName);
			package.AddParameter("Channel.VName", index, vName);
			package.AddParameter("Channel.Mode", index, mode.ToString());
		}

		void IPackableItem.Unpack(IParameterPack package, int index) {
			Unpack(package, index);
		}

		/// <summary>
		/// A missing parameter leaves its field unchanged. The method returns this object.
		/// </summary>
		public virtual IvtSamplingChannelAssignment Unpack(IParameterPack package, int index) {
			Throw.ForNull(package);
			string value;
			Parameter param;
			param = package.Parameters["Channel.IName", index];
			if (param != null) {
				value = null;
				param.GetValue(ref value);
				iName = value;
			}
			param = package.Parameters["Channel.VName", index];
			if (param != null) {
				value = null;
				param.GetValue(ref value);
				vName = value;
			}
			param = package.Parameters["Channel.Mode", index];
			if (param != null) {
				value = null;
				param.GetValue(ref value);
				IDescriptor descriptor = ConvertModeStringToDescriptor(value);
				// Mode text that the subclass cannot convert keeps the current mode, while a
				// converted mode must still be in Modes.
				if (descriptor != null) {
					SetMode(descriptor);
				}
			}
			return this;
		}

		public void PoolResourceLabel(ResourceLabelTable labels) {
			Throw.ForNull(labels);
			// Only fixed units get labels. For example, VName "V1" and IName "I1" give "V1/I1", a
			// single non-empty name is used alone, and two empty names add nothing.
			if (unitScript == null) {
				string lName = VName;
				string dName = IName;
				if (lName.Length > 0) {
					labels.Add((IResourceDescriptor)unit, (dName.Length > 0) ? lName + '/' + dName : lName);
				}
				else if (dName.Length > 0) {
					labels.Add((IResourceDescriptor)unit, dName);
				}
			}
		}

		protected virtual ResourceDescriptor EvaluateUnitScript(IScriptContext context) {
			try {
				// A script result that is not a ResourceDescriptor, or a
				// NonDescriptorScriptException, is reported as
				// NonResourceDescriptorScriptException with the script text.
				ResourceDescriptor descriptor = context.EvaluateAsDescriptor(unitScript) as ResourceDescriptor;
				if (descriptor == null) {
					throw new NonResourceDescriptorScriptException(unitScript);
				}
				return descriptor;
			}
			catch (NonDescriptorScriptException) {
				throw new NonResourceDescriptorScriptException(unitScript);
			}
		}

		protected abstract ResourceDescriptor Verify(IResourceDescriptor value);

		protected void SetUnit(ResourceDescriptor unit) {
			this.unit = unit;
			unitScript = null;
		}

		protected abstract void SetUnitScript(string value);

		protected abstract void OverwriteUnitIvName();

		protected abstract void ParseAsUnit(string value);

		protected abstract IDescriptor ConvertModeStringToDescriptor(string mode);

		protected void SetMode(IDescriptor value) {
			Throw.ForNull(value);
			int i = Modes.IndexOf(value);
			if (i < 0) {
				throw new ArgumentException();
			}
			// Stores the set's own element rather than the argument, and rejects values that are
			// not in Modes with ArgumentException.
			mode = Modes[i];
		}
	}
}
