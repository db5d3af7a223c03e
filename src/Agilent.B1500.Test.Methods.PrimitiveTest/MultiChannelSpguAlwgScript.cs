/*
 * Script form of the SPGU arbitrary linear waveform setup, holding the waveform either as concrete
 * AlwgData or as script text that is evaluated later. Evaluate turns whichever form is current
 * into an AlwgBinaryGenerator. SetupWaveform then reads patterns, pulse-switch state and the
 * sequence from that generator to write Alw, Odsw and Als commands. Assigning Waveform clears the
 * script, and a clone shares the script text but has no generator until Evaluate runs, so Evaluate
 * must come before SetupWaveform. Align keeps the pattern list in step with the bias setup, and
 * Pack and Unpack move either form through a parameter pack.
 */
using System;

using System.Xml.Serialization;

using Agilent.B1500.DataModels;

using Agilent.B1500.Transport;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using IMp = Agilent.B1500.Test.Methods.ServiceInterface;
using Ispi = Agilent.B1500.Instrumentation.Models.Spa;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class MultiChannelSpguAlwgScript
        : MultiChannelSpguAlwgSetup,
        IMultiChannelSpguAlwgScript
    {
        public MultiChannelSpguAlwgScript( )
            : this(new NullSetupContext( ))
        {
        }

        /// <summary>
        /// A fresh instance has an empty waveform, no script, and a generator built at once, so a
        /// generator exists before any Evaluate call.
        /// </summary>
        public MultiChannelSpguAlwgScript(ISetupContext context)
            : base(context)
        {
            waveform       = new AlwgData( );

            waveformScript = null;
            generator      = new AlwgBinaryGenerator(waveform);
        }

        /// <summary>
        /// The waveform is deep-copied and the script string is shared; the generator is left null
        /// until Evaluate rebuilds it.
        /// </summary>
        protected MultiChannelSpguAlwgScript(MultiChannelSpguAlwgScript x)
            : base(x)
        {
            waveform       = (AlwgData)x.waveform.Clone( );
            waveformScript = x.waveformScript;
            generator      = null;
        }

        #region Sequence related method/properties

        /// <summary>
        /// The channel count comes from the waveform's pattern sequences, not from a base sequence.
        /// </summary>
        public override int Count
        {
            get
            {
                return waveform.PatternSequenceList.Count;
            }
        }

        #endregion

        #region ALWG data related properties

        IMp.IAlwgData IMultiChannelSpguAlwgScript.Waveform
        {
            get
            {
                return Waveform;
            }
            set
            {
                Waveform = value as AlwgData;
            }
        }

        public AlwgData Waveform
        {
            get
            {
                return waveform;
            }
            // Replacing the data drops any script, so the new waveform is what Evaluate and Pack
            // use.
            set
            {
                Throw.ForNull(value);

                waveform       = value;
                waveformScript = null;
            }
        }

        public string WaveformScript
        {
            get
            {
                return waveformScript;
            }
            set
            {
                waveformScript = value;
            }
        }

        #endregion

        #region IMultiChannelSpguAlwgSetup members

        /// <summary>
        /// Each SpguVBiasSetup whose Bias equals its AlwgBias claims the next slot, unitindex, in
        /// the pattern list. Its descriptor is moved into that slot, or a clone is appended and
        /// moved there if it is missing. Entries after the last claimed slot are then removed.
        /// Example: bias setups A (ALWG), B (not ALWG) and C (ALWG) with pattern list [C, X]: A is
        /// added and moved to 0, giving [A, C, X]; C already sits at 1; X at index 2 is removed,
        /// leaving [A, C].
        /// </summary>
        public override void Align(MultiChannelBiasSetup bias)
        {
            IMp.IAlwgPatternSequenceList sequenceList   = waveform.PatternSequenceList;
            BiasSetupSequence            biasSetupList  = bias.Sequence;
            
            int    unitindex;

            for (int index = unitindex = 0; index < biasSetupList.Count; ++index)
            {
                SpguVBiasSetup setup = biasSetupList[index] as SpguVBiasSetup;
                
                if (setup != null && setup.Bias == setup.AlwgBias)
                {
                    int sequenceIndex = sequenceList.IndexOf(setup.SpguDscr);

                    if (sequenceIndex < 0)
                    {
                        sequenceList.Add(setup.SpguDscr.Clone( ));
                        sequenceList.MoveTo(sequenceList.Count - 1, unitindex);
                    }
                    else if (sequenceIndex != unitindex)
                    {
                        sequenceList.MoveTo(sequenceIndex, unitindex);
                    }

                    unitindex++;
                }
            }

            if (sequenceList.Count > unitindex)
            {
                // Removing from the back keeps the indices still to be visited valid while
                // trimming.
                for (int index = sequenceList.Count - 1; index >= unitindex; --index)
                {
                    sequenceList.RemoveAt(index);
                }
            }

        }

        public override void Inspect()
        {
            base.Inspect();
        }
        #endregion

        #region ICloneable Members

        public override object Clone( )
        {
            return new MultiChannelSpguAlwgScript(this);
        }

        #endregion

        #region IScript Members

        /// <summary>
        /// Without a script, the generator is rebuilt from the stored waveform. With a script, the
        /// evaluated AlwgData is cloned and its channel names are resolved on the clone, so the
        /// stored waveform and script stay unchanged. A NonAlwgDataScriptException reaches the
        /// caller.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            if (waveformScript == null)
            {
                generator = new AlwgBinaryGenerator(waveform);
                return;
            }

            try
            {
                AlwgData source    = (AlwgData)(context.EvaluateAsAlwgData(waveformScript) as AlwgData).Clone( );

                Evaluate(context, source);

                generator = new AlwgBinaryGenerator(source);
            }
            catch (IMp.NonAlwgDataScriptException)
            {
                throw;
            }
        }

        #endregion
        
        #region IPackable Members

        /// <summary>
        /// Only one form is written: the script text at index 0 under SourceScript, or otherwise
        /// the waveform under the Source key.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            if (waveformScript != null)
            {
                package.AddParameter("Measurement.Spgu.Alwg.SourceScript", 0, WaveformScript);
            }
            else
            {
                waveform.TransportTraits = new AlwgDataTransportTraits("Measurement.Spgu.Alwg.Source");
                waveform.Pack(package);
            }
        }

        /// <summary>
        /// The script is read first when present. The waveform is then unpacked into the existing
        /// object through the field, so the script just read is not cleared, as assigning Waveform
        /// would do. Finally the channel keys are turned back into parsed descriptors.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            Parameter scriptValue = package.Parameters["Measurement.Spgu.Alwg.SourceScript"];

            if (scriptValue != null)
            {
                string value = null;
                scriptValue.GetValue(ref value);
                WaveformScript = value;
            }

            waveform.TransportTraits = new AlwgDataTransportTraits("Measurement.Spgu.Alwg.Source");
            waveform.Unpack(package);

            FixUpSpguDescriptors(waveform);
        }

        #endregion

        #region MultiChannelSpuSetup members

        /// <summary>
        /// For each pattern entry, the SPGU channel is secured and an Alw with that unit's patterns
        /// is written, followed by an Odsw. The output switch is on only when the generator asks
        /// for a pulse switch on that unit. A single Als carrying the whole sequence is written
        /// after all channels, using the generator that Evaluate built.
        /// </summary>
        protected override void SetupWaveform( )
        {
            for (int i = 0; i < waveform.PatternSequenceList.Count; ++i)
            {
                SpguDescriptor unit   = waveform.PatternSequenceList[i].Channel as SpguDescriptor;
                Channel        target = SecureSpgu(unit).Channel;

                Alw            alw   = new Alw( );
                Odsw           odsw  = new Odsw( );

                alw.Channel = target;
                alw.Patterns = generator.GetPatters(unit);
                
                odsw.Channel = target;
                odsw.Enabled = Switch.Off;

                if (generator.EnablePulseSwitchFor(unit))
                {
                    odsw.Enabled = Switch.On;
                }

                Context.Cuio.Write(alw);
                Context.Cuio.Write(odsw);
            }
            Als als = new Als( );

            als.Sequence = generator.GetSequence( );

            Context.Cuio.Write(als);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Resolves each entry's channel text into a descriptor and renames the entry to it. If the
        /// resolved descriptor already names an entry in the list, DuplicateAlwgSequenceException
        /// is thrown with its text.
        /// </summary>
        private static void Evaluate(IScriptContext context, AlwgData waveform)
        {
            IMp.IAlwgPatternSequenceList sequenceList = waveform.PatternSequenceList;

            for (int index = 0; index < sequenceList.Count; ++index)
            {
                string         script = sequenceList[index].Channel.ToString( );
                SpguDescriptor uDscr  = EvaluateUnitScript(context, script);

                int            cindex = sequenceList.IndexOf(uDscr);
                if (cindex >= 0)
                {
                    throw new DuplicateAlwgSequenceException(uDscr.ToString( ));
                }

                sequenceList.Rename(sequenceList[index].Channel, uDscr);
            }
        }

        /// <summary>
        /// Resolution order is a literal descriptor parse, then evaluation as a descriptor script,
        /// and as a last resort a virtual descriptor built from the text, so an unresolved name
        /// still yields a descriptor.
        /// </summary>
        private static SpguDescriptor EvaluateUnitScript(IScriptContext context, string script)
        {
            try
            {
                return SpguDescriptor.Parse(script);
            }
            catch (ArgumentException)
            {
                // NOP
            }
            try
            {
                return context.EvaluateAsDescriptor(script) as SpguDescriptor;
            }
            catch (IMp.NonDescriptorScriptException)
            {
                // NOP
            }

            return SpguDescriptor.CreateVirtual(script);
        }

        /// <summary>
        /// Unpacked channel keys are parsed again into SpguDescriptor values; any text that does
        /// not parse ends in InvalidOperationException.
        /// </summary>
        private static void FixUpSpguDescriptors(AlwgData waveform)
        {
            IMp.IAlwgPatternSequenceList sequenceList = waveform.PatternSequenceList;

            for (int index = 0; index < sequenceList.Count; ++index)
            {
                string   script = sequenceList[index].Channel.ToString( );
                SpguDescriptor uDscr  = null;

                try
                {
                    uDscr = SpguDescriptor.Parse(script);
                }
                catch (ArgumentException)
                {
                    throw new InvalidOperationException( );
                }
                
                if (uDscr != null)
                {
                    sequenceList.Rename(sequenceList[index].Channel, uDscr);
                }
            }
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Concrete waveform data; the Waveform setter rejects null.
        /// </summary>
        private AlwgData           waveform;

        /// <summary>
        /// Script text for the waveform; null means the concrete waveform is used.
        /// </summary>
        private string             waveformScript;
        /// <summary>
        /// Built by the public constructors and by Evaluate, and read by SetupWaveform.
        /// </summary>
        private AlwgBinaryGenerator generator;

        #endregion
    }
}
