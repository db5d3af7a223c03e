/*
 * Gives each channel that has no unit script a temporary explicit script, runs AssignChannels, and
 * records how the original unit texts map to the units actually assigned. If assignment fails, the
 * constructor writes back the recorded unit texts and rethrows. Dispose restores those texts as
 * scripts and assigns again.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class SpguControlChannelUnitBypass : IDisposable
    {
        private readonly SpguControlChannelDefinition definition;
        private readonly ResourceDescriptor[] concretes;
        private readonly Translation translation;

        public SpguControlChannelUnitBypass(SpguControlChannelDefinition definition)
        {
            Throw.ForNull(definition);

            this.definition = definition;

            this.concretes = AvoidConcretes(this.definition);
            try
            {
                this.definition.AssignChannels();
            }
            catch
            {
                Restore(this.definition, this.concretes);
                throw;
            }
            this.translation = Map(this.concretes, this.definition);
        }

        public ITranslation Translation
        {
            get { return this.translation; }
        }

        public void Dispose()
        {
            Restore(this.definition, this.concretes);
            this.definition.AssignChannels();
        }

        /// <summary>
        /// Records the Unit of each assignment whose UnitScript is null and sets its script to the
        /// channel count followed by the unit's text; with two channels, for example, the script is
        /// "2" followed by that text. Entries left null mark channels that already had a script.
        /// </summary>
        private static ResourceDescriptor[] AvoidConcretes(SpguControlChannelDefinition definition)
        {
            ResourceDescriptor[] dscrs = new ResourceDescriptor[definition.Count];
            for (int i = 0; i < definition.Count; i++)
            {
                SpguControlChannelAssignment a = definition[i];
                if (a.UnitScript == null)
                {
                    dscrs[i] = a.Unit;
                    a.UnitScript = string.Concat(dscrs.Length, dscrs[i]);
                }
            }

            return dscrs;
        }

        private static void Restore(SpguControlChannelDefinition definition, ResourceDescriptor[] units)
        {
            for (int i = 0; (i < definition.Count) && (i < units.Length); i++)
            {
                if (units[i] != null)
                {
                    definition[i].UnitScript = units[i].ToString();
                }
            }
        }

        /// <summary>
        /// Maps each recorded unit text to the text of the unit now assigned at the same position;
        /// a repeated source text keeps its first entry.
        /// </summary>
        private static Translation Map(ResourceDescriptor[] units, SpguControlChannelDefinition definition)
        {
            Translation translation = new Translation();
            for (int i = 0; (i < definition.Count) && (i < units.Length); i++)
            {
                ResourceDescriptor dscr = units[i];
                if ((dscr != null) && !translation.ContainsEntry(dscr.ToString()))
                {
                    translation.Enter(dscr.ToString(), definition[i].Unit.ToString());
                }
            }

            return translation;
        }
    }
}
