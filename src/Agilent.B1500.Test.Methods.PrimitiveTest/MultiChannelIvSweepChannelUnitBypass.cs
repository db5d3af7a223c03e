namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;

    using LanguageSpecific = Agilent.B1500.Library;

    using TargetResource = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using LanguageAbstract = Agilent.B1500.Scripting.ServiceInterface;
    using Transport = Agilent.B1500.Transport;

    /// <summary>
    /// A structure allowing to bypass regular UnitModel-bound channels and to use the specified Unit instead.
    /// </summary>
    public class MultiChannelIvSweepChannelUnitBypass : IDisposable
    {
        private readonly MultiChannelIvSweepChannelDefinition definition;
        private readonly TargetResource.ResourceDescriptor[] concretes;
        private readonly Transport.Translation translation;

        #region Construction / Destruction

        public MultiChannelIvSweepChannelUnitBypass(MultiChannelIvSweepChannelDefinition definition)
        {
            LanguageSpecific.Throw.ForNull(definition);
            this.definition = definition;

            // Captured before AssignChannels so the original units stay known, both for rollback
            // in the catch and for building the translation afterwards.
            this.concretes = AvoidConcretes(this.definition);

            try
            {
                this.definition.AssignChannels();
            }
            catch
            {
                // Puts the original units back as unit scripts before rethrowing, so a failed
                // assignment does not leave the substitute scripts in the definition.
                Restore(this.definition, this.concretes);
                throw;
            }

            // Runs after AssignChannels, so definition[index].Unit is already the newly assigned
            // unit; each entry maps the original unit text to that unit's text.
            this.translation = Map(concretes, this.definition);
        }

        #endregion

        /// <summary>
        /// Gets the translation to handle parameter packages.
        /// </summary>
        public Transport.ITranslation Translation
        {
            get
            {
                return this.translation;
            }
        }

        /// <summary>
        /// Performs the destruction of a temporary construct after its use.
        /// </summary>
        public void Dispose()
        {
            // Reverses the constructor: the original units go back into the unit scripts, then the
            // channels are assigned from them again.
            Restore(this.definition, this.concretes);
            this.definition.AssignChannels();
        }

        /// <summary>
        /// Avoids concrete sweep initialization in conjunction with the virtual assignments to the unit script of each channel.
        /// </summary>
        /// <param name="definition">The definition.</param>
        private static TargetResource.ResourceDescriptor[] AvoidConcretes(MultiChannelIvSweepChannelDefinition definition)
        {
            TargetResource.ResourceDescriptor[] restore = new TargetResource.ResourceDescriptor[definition.Count];

            for (int index = 0; index < definition.Count; index++)
            {
                MultiChannelIvSweepChannelAssignment channel = definition[index];

                // Channels that already carry a UnitScript keep a null slot, which both Restore
                // and Map skip.
                if (channel.UnitScript == null)
                {
                    restore[index] = channel.Unit;                    
                    channel.UnitScript = restore.Length.ToString() + restore[index];
                }
            }

            return restore;
        }

        /// <summary>
        /// Restores the unit assignment to the provided resource descriptors.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <param name="units">The units.</param>
        private static void Restore(MultiChannelIvSweepChannelDefinition definition, TargetResource.ResourceDescriptor[] units)
        {
            // Bounded by both lengths, so a definition whose count changed since the units were
            // captured causes no index error.
            for (int index = 0; index < definition.Count && index < units.Length; index++)
            {
                if (units[index] != null)
                {
                    definition[index].UnitScript = units[index].ToString();
                }
            }
        }

        /// <summary>
        /// Maps the specified concrete units to their non-concrete substitutes.
        /// </summary>
        /// <param name="units">The units.</param>
        /// <param name="definition">The assignment definition.</param>
        /// <returns>The translation</returns>
        private static Transport.Translation Map(TargetResource.ResourceDescriptor[] units, MultiChannelIvSweepChannelDefinition definition)
        {
            Transport.Translation translation = new Transport.Translation();

            for (int index = 0; index < definition.Count && index < units.Length; index++)
            {
                TargetResource.ResourceDescriptor unit = units[index];

                // When two channels shared one original unit, the first channel's new unit is the
                // one kept.
                if (unit != null && !translation.ContainsEntry(unit.ToString()))
                {
                    translation.Enter(unit.ToString(), definition[index].Unit.ToString());
                }
            }

            return translation;
        }
    }
}
