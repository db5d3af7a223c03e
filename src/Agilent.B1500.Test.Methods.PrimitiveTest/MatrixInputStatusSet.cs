/*
 * Keeps one MatrixInputStatus per matrix input port and edits which outputs each input closes.
 * Each edit keeps each output on a single input, handles Kelvin master/slave pairs and opens
 * inputs that share a path on the same output board. Edits through SwitchOutput, CloseAll and
 * OpenAll change only the in-memory pattern. Setup validates that pattern and then sends it to the
 * instrument, Read rebuilds it from the instrument's closed-switch query, and
 * CreateDataForMatrixTestSetup turns it into saved instruction data. Port labels come from a
 * cached ResourceLabelTable, which is replaced only when Refresh runs the delegate set by
 * SetQueryResourceLabelsDelegate.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.DataModels.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("MatrixInputStatusSet", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public partial class MatrixInputStatusSet : AutoMarshalByRefObject, ICloneable, IMatrixInputStatusSet
    {
        //------------------------------------------------
        //
        // Public Constructors
        //
        //------------------------------------------------

        public MatrixInputStatusSet()
            : this(GlobalContext.Context.Matrix)
        {
        }

        public MatrixInputStatusSet(IMatrixSetupContext context)
        {
            Throw.ForNull(context);

            this.context = context;
            // Port objects are built from the context's input-port count, and array index i holds
            // port number i + 1. GetStatus, Index2Dscr and Read all rely on this mapping.
            this.ports = CreatePorts(this.context);

            // Each port reads its label through this set's QueryLabel, so a port's label follows
            // whatever resourceTableCache holds after the latest Refresh.
            MatrixInputStatus.QueryLabel query = new MatrixInputStatus.QueryLabel(this.QueryLabel);
            foreach (MatrixInputStatus port in this.ports)
            {
                port.SetQueryLabel(query);
            }

            // Until a delegate is supplied, labels come from a freshly constructed
            // ResourceLabelTable.
            this.queryLabels = new QueryResourceLabelsDelegate(Fallback);
            this.resourceTableCache = Fallback();
        }

        //------------------------------------------------
        //
        // Protected Constructors
        //
        //------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="x">A reference of the object being copied.</param>
        protected MatrixInputStatusSet(MatrixInputStatusSet x)
        {
            // The context is shared by reference with the source, while each port is cloned into a
            // new array, so toggling outputs on the copy works on its own port objects.
            this.context = x.context;
            this.ports = new MatrixInputStatus[x.ports.Length];
            for (int i = 0; i < this.ports.Length; i++)
            {
                this.ports[i] = (MatrixInputStatus)x.ports[i].Clone();
            }

            // Cloned ports are bound again so that they read labels from this instance's cache
            // rather than the source's.
            MatrixInputStatus.QueryLabel query = new MatrixInputStatus.QueryLabel(this.QueryLabel);
            foreach (MatrixInputStatus port in this.ports)
            {
                port.SetQueryLabel(query);
            }

            // A label delegate set on the source is not carried over; the copy starts with the
            // fallback until SetQueryResourceLabelsDelegate is called.
            this.queryLabels = new QueryResourceLabelsDelegate(Fallback);
            this.resourceTableCache = Fallback();
        }

        //------------------------------------------------
        //
        // Public Properties
        //
        //------------------------------------------------

        [XmlIgnore]
        public int Count
        {
            get { return this.ports.Length; }
        }

        [XmlIgnore]
        IMatrixInputStatus IMatrixInputStatusSet.this[int index]
        {
            get { return this[index]; }
        }

        [XmlIgnore]
        public MatrixInputStatus this[int index]
        {
            get { return this.ports[index]; }
        }

        [XmlIgnore]
        public int MaxOutputCount
        {
            get { return this.context.Configuration.Traits.MaxOutputPortCount; }
        }

        [XmlIgnore]
        public int OutputCount
        {
            get { return this.context.Configuration.OutputPorts.Count; }
        }

        public MatrixInputStatus[] Ports
        {
            get { return this.ports; }
            // A null value is ignored, and the existing port array is kept. Switch states are
            // copied into it only over the overlapping ports and outputs, so the port objects and
            // their label callbacks stay in place.
            set { if (value == null) { return; } this.Copy(value, this.ports); }
        }

        //------------------------------------------------
        //
        // Public Methods
        //
        //------------------------------------------------

        public void Preset(IMatrixSetupContext context)
        {
            Throw.ForNull(context);
            // Only the context is swapped. The ports array is not rebuilt, so the port count stays
            // as it was when the set was constructed.
            this.context = context;
        }

        public void SwitchOutput(IMatrixInputStatus item, int output)
        {
            // An output that the configuration rejects is ignored silently.
            if (!this.IsValidOutput(output)) { return; }

            // The item is found by reference in ports, and index i becomes port i + 1. The output
            // is then normalised for Kelvin pairs, for example output 4 on a master becomes 3 and
            // output 3 on a slave becomes 4.
            SwmInputDescriptor input = AjustInput(Index2Dscr(Array.IndexOf<IMatrixInputStatus>(this.ports, item)));
            output = AjustOutput(input, output);
            // Toggles the switch: a closed crosspoint is opened, and an open one is closed with
            // its Kelvin and exclusivity rules.
            if (IsClosed(input, output))
            {
                this.Open(input, output);
            }
            else
            {
                this.Close(input, output);
            }
        }

        public void CloseAll(IMatrixInputStatus item)
        {
            this.CloseAll(Index2Dscr(Array.IndexOf<IMatrixInputStatus>(this.ports, item)));
        }

        public void OpenAll(IMatrixInputStatus item)
        {
            this.OpenAll(Index2Dscr(Array.IndexOf<IMatrixInputStatus>(this.ports, item)));
        }

        public void OpenAll()
        {
            // Clears every port's states directly, without the Kelvin or shared-path handling used
            // by the per-input OpenAll.
            foreach (MatrixInputStatus port in this.ports)
            {
                port.Clear();
            }
        }

        public void Setup()
        {
            // The pattern is validated before anything is dispatched, so an invalid pattern never
            // reaches the instrument.
            this.AssertValidConnectionPattern();

            // Collects every (input, output) pair that must be closed so they can all be
            // dispatched in a single step after the reset.
            PrimitiveCloseSetup close = new PrimitiveCloseSetup(this.context.Configuration.Mcio);

            foreach (MatrixInputStatus port in this.ports)
            {
                // Kelvin slave ports do not add pairs of their own.
                if (!this.IsKelvinSlave(port.Dscr))
                {
                    new SwitchSetupSetup(this.context, port.Dscr, port.Outputs, SequenceRule.BBM);

                    foreach (int output in port.Outputs)
                    {
                        close.Add(new SwitchPair(port.Dscr, output));
                    }
                }
            }

            try
            {
                // Order matters: the display is turned off, default conditions are applied and all
                // switches are opened before the collected pairs are closed, so the result never
                // mixes with earlier closures.
                new DisplayOffSetup(this.context).Dispatch();
                new DefaultConditionSetup(this.context).Dispatch();
                new OpenAllSetup(this.context).Dispatch();
                close.Dispatch();
            }
            catch (ArgumentException) { throw; }
            catch (NlsException) { throw; }
            finally
            {
                // The display is always turned back on, and the code waits for that step to
                // complete. If this step throws, its exception replaces any exception coming from
                // the try block.
                DisplayOnSetup display = new DisplayOnSetup(this.context);
                display.Dispatch();
                display.WaitForCompletion();
                display.ThrowOnError();
            }
        }

        public void Read()
        {
            SwitchPairCollection closed;
            try
            {
                // The query returns the pairs that are closed on the instrument right now.
                QueryStatusSetup query = new QueryStatusSetup(this.context.Configuration.Mcio);
                query.Dispatch();
                closed = query.Result;
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the query is reported to callers as a failure to read
                // the switch setup.
                throw new FailToReadSwitchSetupException();
            }

            // Reflects the latest state.

            MatrixInputStatus[] states = CreatePorts(this.context);
            for (int i = 0; i < closed.Count; i++)
            {
                int port = closed[i].Input.PortNumber;
                int output = closed[i].Output;
                states[port - 1][output - 1] = true;
            }
            // A read-back pattern that puts one output on more than one input throws before any
            // port is changed.
            AssertSingleInputConnection(states);

            // Only the overlapping ports are updated in case the context's port count differs from
            // this array's length.
            for (int i = 0; i < Math.Min(this.ports.Length, states.Length); i++)
            {
                this.ports[i].States = states[i].States;
            }
        }

        public void Refresh()
        {
            // Labels change only here; constructing the set or setting a delegate does not refresh
            // the cache.
            this.resourceTableCache = this.queryLabels.Invoke();
        }

        public void SetQueryResourceLabelsDelegate(QueryResourceLabelsDelegate value)
        {
            // Passing null restores the fallback table source.
            this.queryLabels = value == null ? new QueryResourceLabelsDelegate(Fallback) : value;
        }

        /// <summary>
        /// Create an instruction sequence that reproduces the current setting.
        /// </summary>
        public MatrixInstructionSequenceData CreateDataForMatrixTestSetup()
        {
            MatrixInstructionSequenceData data = new MatrixInstructionSequenceData();
            // The sequence begins with open-all so that replaying it starts from an all-open
            // matrix, just as Setup does.
            data.Add(new MatrixOpenAllData());
            foreach (MatrixInputStatus port in this.ports)
            {
                // Kelvin slaves are skipped here, the same way Setup skips them.
                if (!this.IsKelvinSlave(port.Dscr))
                {
                    // Note that max outputs is upto 4.

                    MatrixSwitchSetupData switchdata = new MatrixSwitchSetupData();
                    switchdata.Input = port.Dscr.Name;
                    switchdata.Rule = SequenceRule.BBM.Name;

                    // Outputs are split into groups of at most four per MatrixSwitchSetupData. For
                    // example, six outputs give one entry with four outputs and one with two.
                    int[] outputs = port.Outputs;
                    System.Collections.ArrayList temp = new System.Collections.ArrayList();
                    foreach (int output in outputs)
                    {
                        temp.Add(output.ToString());
                        if (temp.Count == 4)
                        {
                            MatrixSwitchSetupData setup = (MatrixSwitchSetupData)switchdata.Clone();
                            // The list is cloned because temp is cleared and reused for the next
                            // group.
                            setup.Outputs = (System.Collections.ArrayList)temp.Clone();
                            data.Add(setup);
                            temp.Clear();
                        }
                    }

                    if (temp.Count != 0)
                    {
                        MatrixSwitchSetupData setup = (MatrixSwitchSetupData)switchdata.Clone();
                        // The last partial group can take temp itself, because temp is recreated
                        // for each port.
                        setup.Outputs = temp;
                        data.Add(setup);
                    }
                }
            }

            return data;
        }

        public object Clone()
        {
            return new MatrixInputStatusSet(this);
        }

        //------------------------------------------------
        //
        // Private Methods
        //
        //------------------------------------------------

        private void Close(SwmInputDescriptor dscr, int output)
        {
            // Normalises the input first, so the Kelvin handling below works on the master's odd
            // output.
            dscr = AjustInput(dscr);
            output = AjustOutput(dscr, output);

            this.GetStatus(dscr).Close(output);

            // For a Kelvin pair, closing master output 3 leaves master 3 closed, opens master 4
            // and slave 3, and closes slave 4.
            SwmInputDescriptor slave = this.GetKelvinSlave(dscr);
            if (slave != null)
            {
                this.GetStatus(dscr).Open(output + 1);
                this.GetStatus(slave).Open(output);
                this.GetStatus(slave).Close(output + 1);
            }

            // Next, every other input is opened on this output so only one input drives it, and
            // then inputs that share a path with this one are opened across the whole board.
            this.OpenExclusivePath(dscr, output);
            this.OpenSharedPaths(dscr, output);
        }

        private void Open(SwmInputDescriptor dscr, int output)
        {
            dscr = AjustInput(dscr);
            output = AjustOutput(dscr, output);

            this.GetStatus(dscr).Open(output);

            SwmInputDescriptor slave = this.GetKelvinSlave(dscr);
            // For a Kelvin pair at output 3, the slave's adjusted output is 4 and the master's is
            // 3. As a result, master 3 and 4 and slave 3 and 4 all open.
            if (slave != null)
            {
                this.GetStatus(dscr).Open(AjustOutput(slave, output));
                this.GetStatus(slave).Open(AjustOutput(slave, output));
                this.GetStatus(slave).Open(AjustOutput(dscr, output));
            }
        }

        private void CloseAll(SwmInputDescriptor dscr)
        {
            dscr = AjustInput(dscr);

            // Walks upward from output 1 and stops at the first output the configuration rejects,
            // so outputs beyond a gap are not visited.
            for (int output = 1; this.IsValidOutput(output); output++)
            {
                // Each Close also opens other inputs on that output, so closing all outputs of one
                // input clears them from every other input.
                this.Close(dscr, output);
            }
        }

        private void OpenAll(SwmInputDescriptor dscr)
        {
            dscr = AjustInput(dscr);

            for (int output = 1; this.IsValidOutput(output); output++)
            {
                this.Open(dscr, output);
            }
        }

        private void OpenExclusivePath(SwmInputDescriptor closed, int output)
        {
            closed = AjustInput(closed);
            output = AjustOutput(closed, output);

            foreach (MatrixInputStatus port in this.ports)
            {
                // Inputs that normalise to the same port number as the closed input are left
                // alone, and every other input is opened on this output.
                if (AjustInput(port.Dscr).PortNumber != closed.PortNumber)
                {
                    this.Open(port.Dscr, output);
                }
            }

            SwmInputDescriptor slave = this.GetKelvinSlave(closed);
            // When the closed input has a Kelvin slave, the slave's leg on output + 1 is also
            // cleared from the other inputs.
            if (slave != null)
            {
                foreach (MatrixInputStatus port in this.ports)
                {
                    if (AjustInput(port.Dscr).PortNumber != closed.PortNumber)
                    {
                        this.Open(port.Dscr, output + 1);
                    }
                }
            }
        }

        private void OpenSharedPaths(SwmInputDescriptor closed, int output)
        {
            SwmInputDescriptorSet shared = this.GetSharedPaths(closed);

            int index;
            int block;

            #region From the very beginning of this application till today, SMU paths are fixed.
            // Outputs are grouped by board. With 12 outputs per board, output 14 gives n = 1, so
            // index = 13 and block = 24, and shared inputs are opened on outputs 13 through 24.
            int m = this.context.Configuration.Traits.OutputCountPerBoard;
            int n = (output - 1) / m;
            index = (m * n) + 1;
            block = index + m - 1;
            #endregion

            for (int i = 0; i < shared.Count; i++)
            {
                for (int j = index; j <= block; j++)
                {
                    Open(shared[i], j);
                }
            }

            // The slave's shared inputs are opened across the same board block.
            SwmInputDescriptor slave = GetKelvinSlave(closed);
            if (slave != null)
            {
                shared = GetSharedPaths(slave);
                for (int i = 0; i < shared.Count; i++)
                {
                    for (int j = index; j <= block; j++)
                    {
                        Open(shared[i], j);
                    }
                }
            }
        }

        private MatrixInputStatus GetStatus(SwmInputDescriptor dscr)
        {
            // Port numbers are 1-based, while the array is 0-based.
            return this.ports[dscr.PortNumber - 1];
        }

        private SwmInputDescriptorSet GetSharedPaths(SwmInputDescriptor dscr)
        {
            return this.context.Configuration.InputPorts.GetSharedPaths(dscr);
        }

        private bool IsClosed(SwmInputDescriptor dscr, int output)
        {
            // The output number is 1-based, while the status indexer is 0-based.
            return this.GetStatus(dscr)[output - 1];
        }

        private bool IsClosed(int index, int output)
        {
            return this.ports[index][output - 1];
        }

        private void ValidateIndex(int index)
        {
            if (index < 0 || index >= this.ports.Length)
            {
                throw new ArgumentException();
            }
        }

        private bool IsValidOutput(int output)
        {
            return this.context.Configuration.OutputPorts.IsValidOutput(output);
        }

        private bool IsKelvinMaster(SwmInputDescriptor dscr)
        {
            return this.context.Configuration.InputPorts.IsMaster(dscr);
        }

        private bool IsKelvinSlave(SwmInputDescriptor dscr)
        {
            return this.context.Configuration.InputPorts.IsSlave(dscr);
        }

        private int AjustOutput(SwmInputDescriptor dscr, int output)
        {
            // A master always maps to an odd output and a slave to the even one above it. For
            // example, a master at 6 becomes 5, and a slave at 5 becomes 6.
            if (this.IsKelvinMaster(dscr)) { return output % 2 == 1 ? output : output - 1; }
            if (this.IsKelvinSlave(dscr)) { return output % 2 == 0 ? output : output + 1; }
            return output;
        }

        private IInputPort Convert(SwmInputDescriptor dscr)
        {
            return this.context.Configuration.InputPorts[dscr];
        }

        private string QueryLabel(SwmInputDescriptor dscr)
        {
            string label = string.Empty;
            try
            {
                // The port number is mapped to a module before the cached table is looked up. An
                // NlsException from that path gives an empty label instead of propagating.
                label = this.resourceTableCache[this.context.Configuration.SwmToModule(dscr.PortNumber)];
            }
            catch (NlsException)
            {
                label = string.Empty;
            }
            return label;
        }

        private string QueryLabel(int portNumber)
        {
            return this.QueryLabel(new SwmInputDescriptor(portNumber));
        }

        private void AssertValidConnectionPattern()
        {
            // Checks run in this order: one input per output, then shared-path conflicts, then
            // Kelvin patterns.
            AssertSingleInputConnection(this.ports);
            AssertValidSharedInputPath();
            AssertValidKelvinPortPattern();
        }

        private void AssertValidSharedInputPath()
        {
            foreach (MatrixInputStatus port in this.ports)
            {
                // Ports with no closed outputs cannot conflict, so they are skipped.
                if (port.Outputs.Length == 0) { continue; }

                SwmInputDescriptorSet shared = this.GetSharedPaths(port.Dscr);

                #region From the very beginning of this application till today, SMU paths are fixed.

                for (int i = 0; i < this.context.Configuration.OutputPorts.CardCount; i++)
                {
                    int m = this.context.Configuration.Traits.OutputCountPerBoard;
                    // For each card, [n, l) is that card's 0-based output range. With 12 outputs
                    // per board, card 1 covers indexes 12 to 23, which are outputs 13 to 24.
                    int n = i * m;
                    int l = n + m;

                    bool isClosed = false;
                    for (int j = n; j < l; j++)
                    {
                        isClosed |= this.GetStatus(port.Dscr)[j];
                    }

                    if (isClosed == false) { continue; }

                    // If this port closes anything on the card and any input sharing its path also
                    // closes an output on that card, the error lists all the sharing ports.
                    for (int j = 0; j < shared.Count; j++)
                    {
                        for (int k = n; k < l; k++)
                        {
                            if (GetStatus(shared[j])[k])
                            {
                                string[] names = GetListOfSharedPaths(port.Dscr);
                                throw new SimultaneousUseOfSharedInputPathException(
                                    string.Join(", ", names));
                            }
                        }
                    }
                }

                #endregion
            }
        }

        private string[] GetListOfSharedPaths(SwmInputDescriptor dscr)
        {
            SwmInputDescriptorSet shared = this.GetSharedPaths(dscr);
            // The port itself is placed at the front of the list, and the whole list is then
            // sorted by name before it is used in the exception message.
            string[] names = new string[shared.Count + 1];
            names[0] = dscr.Name;
            for (int i = 0; i < shared.Count; i++)
            {
                names[i + 1] = shared[i].Name;
            }
            Array.Sort(names);
            return names;
        }

        private static void AssertSingleInputConnection(MatrixInputStatus[] ports)
        {
            if (ports == null) { return; }
            // A single port cannot conflict with anything, so that case returns early.
            if (ports.Length == 1) { return; }

            // The output count is taken from the first port, so every port is expected to have the
            // same width.
            for (int i = 0; i < ports[0].Count; i++) // Perform checking over total pins.
            {
                int pathCount = 0;
                for (int j = 0; j < ports.Length; j++)
                {
                    if (ports[j][i]) { pathCount++; }
                }

                // Any output closed by two or more inputs throws FailToReadSwitchSetupException,
                // both here and when Setup validates the pattern.
                if (pathCount > 1)
                {
                    throw new FailToReadSwitchSetupException();
                }
            }
        }

        private static SwmInputDescriptor Index2Dscr(int index)
        {
            // Index 0 maps to port number 1.
            return new SwmInputDescriptor(index + 1);
        }

        private void Copy(MatrixInputStatus[] src, MatrixInputStatus[] dest)
        {
            // Only the overlapping ports and outputs are copied, and extra entries on either side
            // are left unchanged.
            for (int i = 0; i < Math.Min(src.Length, dest.Length); i++)
            {
                for (int j = 0; j < Math.Min(src[i].Count, dest[i].Count); j++)
                {
                    dest[i][j] = src[i][j];
                }
            }
        }

        #region Fallback

        private static ResourceLabelTable Fallback()
        {
            return new ResourceLabelTable();
        }

        #endregion

        #region Ports Creator

        private static MatrixInputStatus[] CreatePorts(IMatrixSetupContext context)
        {
            // One status object is created for each configured input port, numbered from 1.
            MatrixInputStatus[] ports = new MatrixInputStatus[context.Configuration.InputPorts.Count];

            for (int i = 0; i < ports.Length; i++)
            {
                ports[i] = new MatrixInputStatus(context, i + 1);
            }

            return ports;
        }

        #endregion

        //------------------------------------------------
        //
        // Private Members
        //
        //------------------------------------------------

        private IMatrixSetupContext context;
        /// <summary>
        /// The ports are owned by this set and keep their identity for its lifetime, except for the
        /// copy constructor, which builds its own array.
        /// </summary>
        private MatrixInputStatus[] ports;
        private QueryResourceLabelsDelegate queryLabels;
        /// <summary>
        /// The cache is read by every port's label callback and replaced only by Refresh or the
        /// constructors.
        /// </summary>
        private ResourceLabelTable resourceTableCache;

        /// <summary>
        /// Supplies the label table that Refresh stores as the cache.
        /// </summary>
        public delegate ResourceLabelTable QueryResourceLabelsDelegate();
    }
}
