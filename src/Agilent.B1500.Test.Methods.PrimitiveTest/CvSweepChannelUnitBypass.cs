namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    /// <summary>
    /// Temporarily replaces the concrete channel units with script placeholders.
    /// </summary>
    public class CvSweepChannelUnitBypass : System.IDisposable {
        #region Member Variables
        /// <summary>
        /// Stores the reference to the owner <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/>.
        /// </summary>
        private readonly CvSweepChannelDefinition definition;

        /// <summary>
        /// Stores the concrete <see cref="ResourceDescriptor"/>s of the units.
        /// </summary>
        private readonly Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[] concretes;

        /// <summary>
        /// Stores the created translation.
        /// </summary>
        private readonly Agilent.B1500.Transport.Translation translation;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelUnitBypass"/> class.
        /// </summary>
        /// <param name="definition">The owner <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/>.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="definition"/> is <see langword="null"/>.</exception>
        public CvSweepChannelUnitBypass(CvSweepChannelDefinition definition) {
            // The check comes first, so a null definition fails before any channel script is
            // touched.
            Throw.ForNull(definition);
            this.definition = definition;
            // This must run before AssignChannels, because the placeholders it writes are what
            // AssignChannels then sees in place of the concrete units.
            concretes = AvoidConcretes(this.definition);
            // If assignment fails, the original unit scripts are put back before rethrowing, so
            // the definition is not left holding placeholders.
            try {
                this.definition.AssignChannels();
            } catch {
                Restore(this.definition, concretes);
                throw;
            }
            // The map is built only after AssignChannels, because its targets are the units each
            // channel holds after assignment.
            translation = Map(concretes, this.definition);
        }

        #region [ Public Properties ]
        /// <summary>
        /// Gets the resolved <see cref="Agilent.B1500.Transport.Translation"/>.
        /// </summary>
        /// <value>
        /// An <see cref="Agilent.B1500.Transport.ITranslation"/> object with the resolutions.
        /// </value>
        public Agilent.B1500.Transport.ITranslation Translation {
            get {
                return translation;
            }
        }
        #endregion

        #region [ IDisposable Methods ]
        /// <summary>
        /// Releases the resources.
        /// </summary>
        public void Dispose() {
            // Scripts must be restored before reassigning, or AssignChannels would resolve the
            // placeholders again. Channels that already had a script on entry are left as they
            // are.
            Restore(definition, concretes);
            definition.AssignChannels();
        }
        #endregion

        #region [ Private Methods ]
        /// <summary>
        /// Avoids the script for all concretes.
        /// </summary>
        /// <param name="definition">The owner <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/>.</param>
        /// <returns>
        /// An array of <see cref="ResourceDescriptor"/>.
        /// </returns>
        private static Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[] AvoidConcretes(CvSweepChannelDefinition definition) {
            // Slots stay null for channels that already had a script. Restore and Map skip those
            // slots, so only channels that had no script are bypassed.
            Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[] concretes = new Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[definition.Count];
            for (int index = 0; index < definition.Count; index++) {
                CvSweepChannelAssignment channel = definition[index];
                if (channel.UnitScript == null) {
                    concretes[index] = channel.Unit;
                    // The placeholder is the channel count followed by the unit text. For example,
                    // with 3 channels it is "3" followed by the unit's ToString output.
                    channel.UnitScript = concretes.Length.ToString() + concretes[index];
                }
            }
            return concretes;
        }

        /// <summary>
        /// Restores the unit.
        /// </summary>
        /// <param name="definition">The <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/>.</param>
        /// <param name="units">An array of <see cref="ResourceDescriptor"/>s.</param>
        private static void Restore(CvSweepChannelDefinition definition, Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[] units) {
            // Both bounds are checked, so a definition whose count has changed since the array was
            // built cannot index past either side.
            for (int index = 0; index < definition.Count && index < units.Length; index++) {
                if (units[index] != null) {
                    definition[index].UnitScript = units[index].ToString();
                }
            }
        }

        /// <summary>
        /// Maps the translation between the virtual and concretes.
        /// </summary>
        /// <param name="units">An array of <see cref="ResourceDescriptor"/>s.</param>
        /// <param name="definition">The owner <see cref="Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepChannelDefinition"/>.</param>
        /// <returns>
        /// A newly created <see cref="Agilent.B1500.Transport.Translation"/> object.
        /// </returns>
        private static Agilent.B1500.Transport.Translation Map(Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor[] units, CvSweepChannelDefinition definition) {
            Agilent.B1500.Transport.Translation translation = new Agilent.B1500.Transport.Translation();
            for (int index = 0; index < definition.Count && index < units.Length; index++) {
                Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptor unit = units[index];
                // The key is the concrete unit text and the value is the unit assigned in its
                // place. When several channels share one concrete unit, the first channel's
                // mapping is the one kept.
                if (unit != null && !translation.ContainsEntry(unit.ToString())) {
                    translation.Enter(unit.ToString(), definition[index].Unit.ToString());
                }
            }
            return translation;
        }
        #endregion
    }
}
