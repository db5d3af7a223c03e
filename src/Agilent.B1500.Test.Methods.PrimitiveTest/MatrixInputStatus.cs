/*
 * Records which output ports are connected to one matrix input port. states holds one flag per
 * output, with true meaning closed, and is indexed from zero, while Open, Close and Outputs use
 * output numbers that start at 1. Its default size is the configuration's output port count, and
 * assigning null to States rebuilds that all-open default. Labels come from a replaceable
 * QueryLabel callback that defaults to an empty string, and the input name is looked up in the
 * configuration's input ports. XML serialization covers PortNumber and States, and the
 * parameterless constructor supplies a new default context and port 1.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot("MatrixInputStatus", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MatrixInputStatus : AutoMarshalByRefObject, IMatrixInputStatus, ICloneable
    {
        #region public sytem data
        public delegate string QueryLabel(int portNumber);
        #endregion

        #region private data
        private const bool OPEN_STATE = false;
        private const bool CLOSED_STATE = true;
        private IMatrixSetupContext context;
        private int portNumber;
        /// <summary>
        /// The length matches the output count only when built here. The States setter accepts any
        /// array, so Count, the indexer and Outputs follow whatever was assigned.
        /// </summary>
        private bool[] states;
        private QueryLabel queryLabel;
        #endregion

        #region instantiation
        public MatrixInputStatus()
            : this(new MatrixSetupContext(new MatrixConfiguration()), 1)
        {
        }

        public MatrixInputStatus(IMatrixSetupContext context, int portNumber)
        {
            Throw.ForNull(context);
            this.context = context;
            this.portNumber = portNumber;
            this.states = CreateDefaultStates(context);
            queryLabel = new QueryLabel(Fallback);
        }

        /// <summary>
        /// constructs from the given x.
        /// </summary>
        /// <param name="x"></param>
        protected MatrixInputStatus(MatrixInputStatus x)
        {
            this.context = x.context;
            this.portNumber = x.portNumber;
            this.states = (bool[])x.states.Clone();
            // The label callback is not copied, so a clone returns empty labels until
            // SetQueryLabel is called on it.
            queryLabel = new QueryLabel(Fallback);
        }
        #endregion

        #region public properties
        ///<inheritdoc />
        public int PortNumber
        {
            set
            {
                portNumber = value;
            }
            get
            {
                return portNumber;
            }
        }

        ///<inheritdoc />
        public bool[] States
        {
            set
            {
                // Null restores an all-open array sized from the current context, and any other
                // array is kept as given, not copied.
                states = value == null ? CreateDefaultStates(context) : value;
            }
            get
            {
                return states;
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public int Count
        {
            get
            {
                return states.Length;
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public bool this[int index]
        {
            get
            {
                // The index starts at zero, unlike Open and Close, so index 0 is output 1.
                return states[index];
            }
            set
            {
                states[index] = value;
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public SwmInputDescriptor Dscr
        {
            get
            {
                // A new descriptor is built on each access from the current portNumber.
                return new SwmInputDescriptor(portNumber);
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public string InputName
        {
            get
            {
                return QueryInputName(portNumber);
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public string Label
        {
            get
            {
                return queryLabel(portNumber);
            }
        }

        ///<inheritdoc />
        [XmlIgnore()]
        public int[] Outputs
        {
            get
            {
                // Closed entries are reported as 1-based output numbers. For example, states
                // {false, true, false, true} gives {2, 4}, and all-open gives an empty array.
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                for (int i = 0; i < states.Length; i++)
                {
                    if (states[i])
                    {
                        list.Add(i + 1);
                    }
                }
                return (int[])list.ToArray(typeof(int));
            }
        }
        #endregion

        #region public methods
        ///<inheritdoc />
        public void SetQueryLabel(QueryLabel value)
        {
            // Null reinstalls Fallback, so Label never calls a null delegate.
            queryLabel = value == null ? new QueryLabel(Fallback) : value;
        }

        ///<inheritdoc />
        public void Preset(IMatrixSetupContext context)
        {
            Throw.ForNull(context);
            // Only the context changes, and states is not resized, so Count can differ from the
            // new configuration's output count.
            this.context = context;
        }

        ///<inheritdoc />
        public void Clear()
        {
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = OPEN_STATE;
            }
        }

        ///<inheritdoc />
        public void Open(int output)
        {
            // Output 1 maps to states[0]. Output 0, or a number above Count, indexes outside the
            // array and throws IndexOutOfRangeException.
            states[output - 1] = OPEN_STATE;
        }

        ///<inheritdoc />
        public void Close(int output)
        {
            states[output - 1] = CLOSED_STATE;
        }

        ///<inheritdoc />
        public object Clone()
        {
            return new MatrixInputStatus(this);
        }
        #endregion

        #region private methods
        private string QueryInputName(int portNumber)
        {
            string name = string.Empty;
            try
            {
                // Port numbers start at 1 here too. Only an ArgumentException is turned into an
                // empty name, and other exceptions propagate.
                name = context.Configuration.InputPorts[portNumber - 1].NameWithAssignedResouce;
            }
            catch (ArgumentException)
            {
                name = string.Empty;
            }
            return name;
        }

        private static bool[] CreateDefaultStates(IMatrixSetupContext context)
        {
            // The new array is already all false, and the loop assigns OPEN_STATE explicitly.
            bool[] states = new bool[context.Configuration.OutputPorts.Count];
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = OPEN_STATE;
            }
            return states;
        }

        private static string Fallback(int portNumber)
        {
            return string.Empty;
        }
        #endregion
    }
}
