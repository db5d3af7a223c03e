/*
 * Holds one SPGU control channel: the unit that drives it, its data name (VName) and its operation
 * mode. The unit comes from the wrapped SpguPortScript and is held either as a concrete
 * SpguDescriptor or as script text in unitScript; null unitScript means the descriptor is current.
 * Unit setters accept only members of the set returned by the querySpgus delegate, which defaults
 * to the port's own unit until SetSpguQuery replaces it. EvaluateUnit or SymbolizeUnit resolve the
 * script, SyncPortScript copies the result to the port, and Pack/Unpack use indexed "Channel."
 * parameters.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using Agilent.B1500;
	using Agilent.B1500.Scripting;
	using System;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.InterOpModels;
	using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
	using Agilent.B1500.Nls;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Test.Methods.ServiceInterface;
	using Agilent.B1500.Transport;
	public class SpguControlChannelAssignment : AutoMarshalByRefObject, ISpguControlChannelAssignment
	{
		/// <summary>
		/// Fixed set of two modes whose descriptor text is what Pack writes and FindInSet looks up.
		/// </summary>
		public class OpMode
		{
			public static readonly IDescriptor
				VPulse;
			public static readonly IDescriptor
				VAlwg;
			public static readonly IDescriptorSet
				Set;
			static OpMode() {
				DescriptorSet
					descriptorSet = new DescriptorSet();
				descriptorSet.Add(VPulse = new Descriptor("VPULSE"));
				descriptorSet.Add(VAlwg = new Descriptor("ALWG"));
				Set = descriptorSet;
			}
			/// <summary>
			/// Linear search by text; an unknown value returns null, which Unpack treats as leaving
			/// the mode unchanged.
			/// </summary>
			public static IDescriptor FindInSet(string value) {
				for (int i=0; i<Set.Count; i++) {
					if (Set[i]
						.ToString () == value) {
						return Set[i];
					}
				}
				return null;
			}
		}
		public delegate void EventHandler(SpguControlChannelAssignment sender,
		                                  EventArgs args);
		public delegate SpguDescriptorSet SpguQuery(SpguDescriptor unit);
		private SpguPortScript
			port;
		private SpguDescriptor
			unit;
		private string
			unitScript;
		private string
			vName;
		private IDescriptor
			mode;
		private SpguQuery
			querySpgus;
		public SpguControlChannelAssignment(SpguPortScript port) {
			Throw.ForNull(port);
			this.port = port;
			unit = this.port.SpguDscr;
			unitScript = this.port.SpguDscrScript;
			vName = this.port.SpguDscr.VName;
			mode = OpMode.VPulse;
			querySpgus = new SpguQuery (Fallback);
		}
		/// <summary>
		/// The port is cloned and the unit is read from the clone; querySpgus is reset to Fallback,
		/// so a copy needs SetSpguQuery again before units other than the port's own pass Verify.
		/// </summary>
		protected SpguControlChannelAssignment(SpguControlChannelAssignment x) {
			this.port = (SpguPortScript)((Agilent.B1500.ObjectModels.
			                              VolatileObject
			                              )x.port)
				.Clone();
			unit = port.SpguDscr;
			unitScript = port.SpguDscrScript;
			vName = x.vName;
			mode = x.mode;
			querySpgus = new SpguQuery (Fallback);
		}
		public SpguPortScript Port {
			get {
				return port;
			}
		}
		IResourceDescriptor  ISpguControlChannelAssignment.Unit{
			get {
				return unit;
			}
			set {
				SetUnit(Verify(value));
			}
		}
		public SpguDescriptor  Unit{
			get {
				return unit;
			}
			set {
				SetUnit(Verify((IResourceDescriptor)value));
			}
		}
		public string UnitScript
		{
			get {
				return unitScript;
			}
			set {
				// Text that parses as a descriptor becomes the unit and clears the script; any
				// other text is stored as script for later evaluation.
				try {
					SetUnit(SpguDescriptor.Parse(value));
				}
				catch (ArgumentException
				) {
					unitScript = value;
				}
			}
		}
		IResourceDescriptorSet  ISpguControlChannelAssignment.Units {
			get {
				return querySpgus(unit);
			}
		}
		public ISpguDescriptorSet Units {
			get {
				return (ISpguDescriptorSet)querySpgus(unit);
			}
		}
		public string VName
		{
			get {
				// An empty name falls back to the unit's VName, and that value is cached in vName.
				if (vName.Length <= 0) {
					return vName = unit.VName;
				}
				return vName;
			}
			set {
				SetVName(value);
			}
		}
		public IDescriptor Mode
		{
			get {
				return mode;
			}
			set {
				SetMode(value);
			}
		}
		public IDescriptorSet Modes {
			get {
				return OpMode.Set;
			}
		}
		public object Clone() {
			return new SpguControlChannelAssignment(this);
		}
		public void SetSpguQuery(SpguQuery unitQuery) {
			Throw.ForNull(unitQuery);
			querySpgus = unitQuery;
		}
		public void Verify() {
		}
		public void AssertNoDatumNameConfliction(SpguControlChannelAssignment x) {
			if (((object)x)==null) {
				throw new ArgumentNullException ();
			}
			// Plain string equality, so names that differ only in case do not conflict.
			if (VName == x.VName) {
				throw new DuplicateChannelDataNameException (VName);
			}
		}
		public void AssertNoDatumNameConfliction(params string[] opts) {
			if (opts == null) {
				return;
			}
			{
				foreach (string i in opts) {
					if (VName == i) {
						throw new DuplicateChannelDataNameException (i);
					}
				}
			}
		}
		/// <summary>
		/// Discards local unit changes by re-reading both values from the port.
		/// </summary>
		public void RecallUnit() {
			unit = port.SpguDscr;
			unitScript = port.SpguDscrScript;
		}
		public void SymbolizeUnit() {
			if (unitScript != null) {
				// A scripted unit is replaced by a virtual descriptor built from the current unit
				// and the script text.
				unit = SpguDescriptor.CreateVirtual(unit, unitScript);
			}
			OverwriteUnitIvName();
		}
		/// <summary>
		/// Resolves the unit without storing it, unlike EvaluateUnit.
		/// </summary>
		public SpguDescriptor TestUnit(IScriptContext context) {
			Throw.ForNull(context);
			if (unitScript == null) {
				return unit;
			}
			return EvaluateUnitScript(context);
		}
		public void EvaluateUnit(IScriptContext context) {
			Throw.ForNull(context);
			if (unitScript != null) {
				unit = EvaluateUnitScript(context);
			}
			OverwriteUnitIvName();
		}
		public void SyncPortScript() {
			port.SpguDscr = unit;
			port.SpguDscrScript = unitScript;
		}
		/// <summary>
		/// Writes the port's unit or script, not this object's fields, so local unit changes reach
		/// the pack only after SyncPortScript. The raw vName field is written, not the VName
		/// getter.
		/// </summary>
		public void Pack(IParameterPack package, int index) {
			Throw.ForNull(package);
			package.AddParameter("Channel.Unit", index,
			                     port.SpguDscrScript == null?
			                     port.SpguDscr.ToString()
			                     : port.SpguDscrScript);
			package.AddParameter("Channel.VName", index, vName);
			package.AddParameter("Channel.Mode", index,
			                     mode.ToString());
		}
		void  IPackableItem.Unpack(IParameterPack package, int index) {
			Unpack(package, index);
		}
		public SpguControlChannelAssignment Unpack(IParameterPack package, int index) {
			Throw.ForNull(package);
			Parameter
				parameter = package.Parameters["Channel.Unit", index];
			if (parameter != null) {
				string
					unitScript = null;
				parameter.GetValue(ref  unitScript);
				ParseAsUnit(unitScript);
				port.SpguDscr = unit;
			}
			parameter = package.Parameters["Channel.VName", index];
			if (parameter != null) {
				string
					v = null;
				parameter.GetValue(ref  v);
				SetVName(v);
			}
			parameter = package.Parameters["Channel.Mode", index];
			if (parameter != null) {
				string
					m = null;
				parameter.GetValue(ref  m);
				IDescriptor
					descriptor = OpMode.FindInSet(m);
				if (descriptor != null) {
					SetMode(descriptor);
				}
			}
			return this;
		}
		/// <summary>
		/// Only concrete units are labelled, because a scripted unit has no fixed descriptor yet.
		/// </summary>
		public void PoolResourceLabel(ResourceLabelTable labels) {
			Throw.ForNull(labels);
			if (unitScript == null) {
				labels.Add(unit, vName);
			}
		}
		/// <summary>
		/// Returns the matching element of the queried set rather than the argument; a unit not in
		/// the set throws ArgumentException.
		/// </summary>
		private SpguDescriptor Verify(IResourceDescriptor value) {
			Throw.ForNull(value);
			SpguDescriptorSet
				r = querySpgus(port.SpguDscr);
			int	idx	=  r.IndexOf ((IDescriptor)value);
			if (idx < 0) {
				throw new ArgumentException ();
			}
			return r[idx];
		}
		/// <summary>
		/// Both a non-descriptor result and a descriptor of another kind are reported as
		/// NonSpguDescriptorScriptException with the script text.
		/// </summary>
		private SpguDescriptor EvaluateUnitScript(IScriptContext context) {
			SpguDescriptor
				u = null;
			try {
				u = context.EvaluateAsDescriptor(unitScript) as SpguDescriptor;
				if (u == null) {
					throw new NonSpguDescriptorScriptException(unitScript);
				}
				return u;
			}
			catch (NonDescriptorScriptException) {
				throw new NonSpguDescriptorScriptException(unitScript);
			}
		}
		private void SetUnit(SpguDescriptor unit) {
			this.unit = unit;
			unitScript = null;
		}
		/// <summary>
		/// A user-set name overrides the descriptor's VName only when it is non-empty.
		/// </summary>
		private void OverwriteUnitIvName() {
			if (vName.Length > 0) {
				unit.VName = vName;
			}
		}
		private void ParseAsUnit(string value) {
			try {
				unit = SpguDescriptor.Parse(value);
				unitScript = null;
			}
			catch (ArgumentException
			) {
				unitScript = value;
			}
		}
		private void SetVName(string value) {
			// Null or blank input falls back to the unit's VName; "  Vp1 " is trimmed to "Vp1" and
			// then checked as a user label.
			if ((value == null)||
			    (value = value.Trim()).Length == 0) {
				vName = unit.VName;
				return;
			}
			IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
			vName = value;
		}
		private void SetMode(IDescriptor value) {
			Throw.ForNull(value);
			// Only members of OpMode.Set are accepted, and the set's own instance is stored.
			int idx = OpMode.Set.IndexOf(value);
			if (idx < 0) {
				throw new ArgumentException ();
			}
			mode = OpMode.Set[idx];
		}
		/// <summary>
		/// A one-element set, so with this default Verify accepts only the port's current unit.
		/// </summary>
		private static SpguDescriptorSet Fallback(SpguDescriptor unit) {
			return new SpguDescriptorSet(new SpguDescriptor[] {unit});
		}
	}
}
