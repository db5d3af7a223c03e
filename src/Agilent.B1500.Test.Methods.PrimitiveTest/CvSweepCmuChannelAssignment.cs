namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    /// <summary>
	/// Represents a channel assignment for a CMU.
	/// </summary>
	public class CvSweepCmuChannelAssignment : CvSweepChannelAssignment {
		#region Member Variables
		/// <summary>
		/// Stores the reference to the owner <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuPortScript"/>.
		/// </summary>
		private CmuPortScript port;

		/// <summary>
		/// Stores the output function.
		/// </summary>
		private Agilent.B1500.DataModels.IDescriptor function;

		/// <summary>
		/// Stores the CMU query.
		/// </summary>
		private CmuQuery queryCmus;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepCmuChannelAssignment"/> class.
		/// </summary>
		/// <param name="port">The <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CmuPortScript"/> to assign.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="port"/> is <see langword="null"/>.</exception>
		public CvSweepCmuChannelAssignment(CmuPortScript port) : base(port == null ? null : port.CmuDscr, port == null ? string.Empty : port.CmuDscrScript, string.Empty, port == null ? string.Empty : port.CmuDscr.VName, OpMode.Null) {
            // The base call guards every use of port against null, so a null argument gets here
            // and raises ArgumentNullException rather than a NullReferenceException inside the
            // base call.
            Throw.ForNull(port);
			this.port = port;
			// New assignments start with the Constant output function. Unpack switches to
			// PrimarySweep when no function parameter is stored.
			function = CvSweepChannelAssignment.OutputFunction.Constant;
            // Until SetCmuQuery is called, the only available unit is the current one.
            queryCmus = Fallback;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepCmuChannelAssignment"/> class.
		/// </summary>
		/// <param name="x">The source <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepCmuChannelAssignment"/>.</param>
		protected CvSweepCmuChannelAssignment(CvSweepCmuChannelAssignment x) : base(x) {
			// The port is cloned so the copy does not share its port with the source. Unit and
			// script are then re-read from that clone, overriding what the base copy set.
			port = (CmuPortScript)x.port.Clone();
			function = x.function;
			unit = port.CmuDscr;
			unitScript = port.CmuDscrScript;
            // A query set through SetCmuQuery is not carried over, so a clone always starts with
            // the single-unit fallback.
            queryCmus = new CmuQuery(Fallback);
		}

		#region [ IDefinedChannel Properties ]
        /// <summary>
		/// Gets the associated port.
		/// </summary>
		/// <value>
		/// The <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitPortSetup"/> of this assignment.
		/// </value>
		public override Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitPortSetup Port {
			get {
				return port;
			}
		}
		#endregion

		#region [ ICvSweepChannelAssignment Properties ]
		/// <summary>
		/// Gets or sets the current assigned <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> object.
		/// </summary>
		/// <value>
		/// The <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> object.
		/// </value>
		/// <exception cref="System.ArgumentNullException"><see cref="CvSweepChannelAssignment.Unit"/> is being set to <see langword="null"/>.</exception>
		public Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor CmuUnit {
			get {
				// The cast throws InvalidCastException if the unit held is not a CmuDescriptor.
				return (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor)unit;
			}
			set {
				// Assignment goes through the base Unit setter, so that setter's checks apply to
				// this property too.
				Unit = value;
			}
		}

		/// <summary>
		/// Gets the inventory of units available for this assignment.
		/// </summary>
		/// <value>
		/// A <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptorSet"/> object.
		/// </value>
		public override Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptorSet Units {
			get {
				// With the default fallback, this set holds only the current unit.
				return queryCmus((Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor)unit);
			}
		}

		/// <summary>
		/// Gets or sets the well-known name as an IV measurement monitor.
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/> that specifies the name.
		/// </value>
		/// <exception cref="System.ArgumentNullException"><see cref="IName"/> is being set to <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentException"><see cref="IName"/> is being set to a non-empty string.</exception>
		public override string IName {
			get {
				return string.Empty;
			}
			set {
				Throw.ForNull(value);
				if (value != string.Empty) {
					throw new System.ArgumentException();
				}
				// Only the empty string can be stored here, which keeps the field consistent with
				// the getter.
				iName = value;
			}
		}

		/// <summary>
		/// Gets or sets the well-known name as a VI measurement monitor.
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/> that specifies the name.
		/// </value>
		/// <exception cref="System.ArgumentException"><paramref name="value"/> is set to an invalid name.</exception>
		public override string VName {
			get {
				// An empty name is filled from the unit's own VName on first read and cached in
				// the field.
				return vName.Length > 0 ? vName : (vName = CmuUnit.VName);
			}
			set {
				// Null or blank input resets the name to the unit's VName. Any other value is
				// stored trimmed, after the label check.
				if (value == null || (value = value.Trim()) == string.Empty) {
					vName = CmuUnit.VName;
				} else {
					Agilent.B1500.Scripting.IdentifiableScriptObject.AssertLabelAsUserDefinedObject(value);
					vName = value;
				}
			}
		}

		/// <summary>
		/// Gets the collection of operation modes.
		/// </summary>
		/// <value>
		/// A <see cref="Agilent.B1500.DataModels.DescriptorSet"/> object.
		/// </value>
		public override Agilent.B1500.DataModels.IDescriptorSet Modes {
			get {
                // The only mode in this set is OpMode.Null.
                return OpMode.Set;
			}
		}

		/// <summary>
		/// Gets or sets the current function.
		/// </summary>
		/// <value>
		/// The <see cref="Agilent.B1500.DataModels.Descriptor"/> to which this assignment assigns.
		/// </value>
		/// <exception cref="System.ArgumentNullException"><see cref="Function"/> is being set to <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentException"><see cref="Function"/> is being set to invalid value.</exception>
		public override Agilent.B1500.DataModels.IDescriptor Function {
			get {
				return function;
			}
			set {
				SetFunction(value);
			}
		}

		/// <summary>
		/// Gets the collection of available functions.
		/// </summary>
		/// <value>
		/// A collection of functions of this assignment.
		/// </value>
		public override Agilent.B1500.DataModels.IDescriptorSet Functions {
			get {
				return OutputFunction.Set;
			}
		}
		#endregion

		#region [ ICvSweepChannelAssignment Methods ]
		/// <summary>
		/// Gets a value indicating whether this instance is removable
        /// from the collection of definitions contained in a <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/> object.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance is removable
        /// from the collection of definitions contained in a <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/> object;
		/// otherwise, <see langword="false"/>.
		/// </value>
		public override bool Removable {
			get {
				// The CMU channel is fixed, so it can never be removed from the definition.
				return false;
			}
		}

		/// <summary>
		/// Makes a copy of this object.
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public override object Clone() {
			return new CvSweepCmuChannelAssignment(this);
		}

        /// <summary>
        /// Overrides the default query
        /// for CMUs that are in combination of the selected <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelAssignment.Unit"/>.
        /// </summary>
        /// <param name="unitQuery">A <see cref="CvSweepCmuChannelAssignment.CmuQuery"/> as a replaceable method.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="unitQuery"/> is <see langword="null"/>.</exception>
        public void SetCmuQuery(CvSweepCmuChannelAssignment.CmuQuery unitQuery) {
            Throw.ForNull(unitQuery);
            queryCmus = unitQuery;
        }
		#endregion

		#region [ IAssignment Methods ]
		/// <summary>
		/// Verifies the values.
		/// </summary>
		public override void Verify() {
		}

		/// <summary>
		/// Verifies the consistency of the values.
		/// </summary>
		public override void VerifyConsistency() {
        }
        #endregion

		#region [ IChannelAssignment Methods ]
		/// <summary>
		/// Recalls the underlying units.
		/// </summary>
		public override void RecallUnit() {
			// The unit and its script are always re-read together, so the pair stays consistent
			// with the port.
			unit = port.CmuDscr;
			unitScript = port.CmuDscrScript;
		}

		/// <summary>
		/// Represents the current units as script.
		/// </summary>
		public override void SymbolizeUnit() {
			if (unitScript != null) {
				// A unit with a script is replaced by a virtual descriptor built from the current
				// unit and that script.
				unit = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor.CreateVirtual(CmuUnit, unitScript);
			}
			// This runs after the virtual descriptor is created, so the name override lands on the
			// descriptor now held in unit.
			OverwriteUnitIvName();
		}

		/// <summary>
		/// Synchronizes the script in the shared underlying port.
		/// </summary>
		public override void SyncPortScript() {
			// Both values are written, so the port keeps the same unit and script pair as this
			// assignment.
			port.CmuDscr = (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor)unit;
			port.CmuDscrScript = unitScript;
		}
		#endregion

		#region [IPackableItem Methods ]
        /// <summary>
		/// Packs all parameters.
		/// </summary>
		/// <param name="package">The <see cref="Agilent.B1500.Transport.IParameterPack"/> to which to add parameters.</param>
		/// <param name="index">The index to add parameters.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="package"/> is <see langword="null"/>.</exception>
		public override void Pack(Agilent.B1500.Transport.IParameterPack package, int index) {
			Throw.ForNull(package);
            package.AddParameter("Channel.Unit", index, port.CmuDscrScript == null ? port.CmuDscr.ToString() : port.CmuDscrScript);
			base.Pack(package, index);
			package.AddParameter("Channel.Func", index, function.ToString());
		}

		/// <summary>
		/// Unpacks all parameters.
		/// </summary>
		/// <param name="package">The <see cref="Agilent.B1500.Transport.IParameterPack"/> from which to get parameters.</param>
		/// <param name="index">The index to get parameters.</param>
		/// <returns>This instance.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="package"/> is <see langword="null"/>.</exception>
		public override CvSweepChannelAssignment Unpack(Agilent.B1500.Transport.IParameterPack package, int index) {
			Throw.ForNull(package);
			Agilent.B1500.Transport.Parameter p = package.Parameters["Channel.Unit", index];
			if (p != null) {
				string v = null;
				p.GetValue(ref v);
				// If parsing fails, unit keeps its previous value and the text is stored as the
				// script.
				ParseAsUnit(v);
                // Only the descriptor is copied to the port. After a failed parse, that is still
                // the previous unit.
                port.CmuDscr = CmuUnit;
			}
			base.Unpack(package, index);
			p = package.Parameters["Channel.Func", index];
			if (p != null) {
				string f = null;
				p.GetValue(ref f);
				// A stored function name that is not recognized leaves the current function
				// unchanged.
				Agilent.B1500.DataModels.IDescriptor function = OutputFunction.FindInSet(f);
				if (function != null) {
					SetFunction(function);
				}
			} else {
				// When no function parameter is stored at all, the default is PrimarySweep rather
				// than Constant.
				SetFunction(OutputFunction.PrimarySweep);
			}
			return this;
		}
		#endregion

		#region [ CvSweepChannelAssignment Methods ]
		/// <summary>
		/// Verifies the <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> object.
		/// </summary>
		/// <param name="value">The <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> object to verify.</param>
		/// <returns>
		/// The matching <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> among the available units.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="value"/> is not found.</exception>
		protected override Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor Verify(Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptor value) {
            Throw.ForNull(value);
            // The candidates are queried from the port's unit, not from the unit field.
            Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptorSet units = queryCmus(port.CmuDscr);
			int o = units.IndexOf((Agilent.B1500.DataModels.IDescriptor)value);
			if (o < 0) {
				throw new System.ArgumentException();
			}
			// The returned object is the set's own instance, not the argument, so callers always
			// hold a canonical descriptor.
			return units[o];
		}

		/// <summary>
		/// Sets the unit script.
		/// </summary>
		/// <param name="value">The string of the object to set.</param>
		protected override void SetUnitScript(string value) {
			try {
                // Text that parses as a CMU descriptor sets a concrete unit. Any other text is
                // kept as a script to be evaluated later.
                SetUnit(Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor.Parse(value));
			} catch (System.ArgumentException) {
				unitScript = value;
			}
		}

		/// <summary>
		/// Evaluates the unit script.
		/// </summary>
		/// <param name="context">The <see cref="Agilent.B1500.Scripting.IScriptContext"/>.</param>
		/// <returns>
		/// A new instance of the <see cref="Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor"/> class evaluated.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
		protected override Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor EvaluateUnitScript(IScriptContext context) {
            try {
                Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor cmu = base.EvaluateUnitScript(context) as Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor;
                if (cmu == null) {
                    // A script that evaluates to something other than a CMU is reported with the
                    // script text.
                    throw new Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.NonCmuDescriptorScriptException(unitScript);
                }
                return cmu;
            } catch (Agilent.B1500.Test.Methods.ServiceInterface.NonResourceDescriptorScriptException x) {
                // The general non-descriptor error is rethrown as the CMU-specific type, carrying
                // the same expression.
                throw new Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface.NonCmuDescriptorScriptException(x.Expression);
            }
		}

        /// <summary>
        /// Overwrites the CMU unit with IV name.
        /// </summary>
        protected override void OverwriteUnitIvName() {
            // An empty name leaves the unit's own VName untouched.
            if (vName.Length > 0) {
                CmuUnit.VName = vName;
            }
        }

		/// <summary>
		/// Parses the passed string as the underlying object.
		/// </summary>
		/// <param name="value">A <see cref="System.String"/> to contain.</param>
		protected override void ParseAsUnit(string value) {
            try {
                unit = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor.Parse(value);
                // The script is cleared so that the parsed concrete unit is used instead of a
                // stale script.
                unitScript = null;
            } catch (System.ArgumentException) {
                unitScript = value;
            }
        }

        /// <summary>
        /// Search the <see cref="OpMode.Set"/> for a valid <see cref="CvSweepCmuChannelAssignment.Mode"/>.
        /// </summary>
        /// <param name="mode">The <see cref="System.String"/> as a search criteria.</param>
        /// <returns>
        /// A <see cref="Agilent.B1500.DataModels.IDescriptor"/> object if
        /// the search has found a valid <see cref="CvSweepCmuChannelAssignment.Mode"/>.
        /// </returns>
        protected override Agilent.B1500.DataModels.IDescriptor ConvertModeStringToDescriptor(string mode) {
            // This returns null when the text matches no mode.
            return OpMode.FindInSet(mode);
        }
		#endregion

		#region [ Private Methods ]
		/// <summary>
		/// Sets the current function.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentException">The unit does not support the attempted function.</exception>
		private void SetFunction(Agilent.B1500.DataModels.IDescriptor value) {
			Throw.ForNull(value);
			// The stored value is the set's own instance, so later comparisons against set items
			// always match.
			int o = CvSweepChannelAssignment.OutputFunction.Set.IndexOf(value);
			if (o < 0) {
				throw new System.ArgumentException();
			}
			function = CvSweepChannelAssignment.OutputFunction.Set[o];
		}

		/// <summary>
		/// Fallbacks the with a single item collection.
		/// </summary>
		/// <param name="unit">The <see cref="Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor"/>.</param>
		/// <returns>
		/// A collection of units that contains the argument <paramref name="unit"/>.
		/// </returns>
		private static Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptorSet Fallback(Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor unit) {
            // If unit is null, the set holds a single null entry.
            return new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptorSet(new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor[] { unit });
		}
		#endregion

        #region [ Nested Types ]
        /// <summary>
        /// Provides for the cmu channels.
        /// </summary>
        public delegate Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptorSet CmuQuery(Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.CmuDescriptor unit);

        /// <summary>
        /// Provides for the operation modes of CMU CV Sweep.
        /// </summary>
        public class OpMode {

            #region [ Public Fields ]
            #region [ Null ]
            /// <summary>
            /// Stores the set of the mode.
            /// This object is to support legacy setup objects
            /// using flags to imply CAC mode, CAP mode, CAQ mode,
            /// and shall always have the empty name.
            /// </summary>
            public static readonly Agilent.B1500.DataModels.IDescriptor Null;
            #endregion

            #region [ Set ]
            /// <summary>
            /// Stores the set of the mode.
            /// </summary>
            public static readonly Agilent.B1500.DataModels.IDescriptorSet Set;
            #endregion
            #endregion

            #region [ Public Methods ]
            /// <summary>
            /// Search the <see cref="Set"/>.
            /// </summary>
            /// <param name="value">A <see cref="System.String"/> contained wihtin the item to search.</param>
            /// <returns>
            /// The <see cref="Agilent.B1500.DataModels.IDescriptor"/> if found.
            /// </returns>
            public static Agilent.B1500.DataModels.IDescriptor FindInSet(string value) {
                for (int i = 0; i < Set.Count; i++) {
                    // The match is an exact, case-sensitive comparison with each item's text.
                    if (Set[i].ToString() == value) {
                        return Set[i];
                    }
                }
                return null;
            }
            #endregion

            #region [ Static Constructor ]
            static OpMode() {
                Agilent.B1500.DataModels.DescriptorSet operations = new Agilent.B1500.DataModels.DescriptorSet();
                // Null is assigned inside Add, so the field and the set's only item are the same
                // instance.
                operations.Add(Null = new Agilent.B1500.DataModels.Descriptor(string.Empty));
                Set = operations;
            }
            #endregion
        }
        #endregion

	}
}
