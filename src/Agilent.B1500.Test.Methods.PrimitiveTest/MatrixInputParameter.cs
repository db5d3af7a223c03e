/*
 * Holds the matrix input port for a test, either as a verified SWM input descriptor or as script
 * text that names one. Setting Input checks the descriptor against the configuration's input ports
 * and clears the script, while setting InputScript stores text unchecked. Evaluate resolves the
 * script, or the current port's name if no script is set, through the script context. It parses
 * the result into the port and turns failures into NonSwmDescriptorScriptException. Clones share
 * the MatrixScript context and copy the port and script.
 */
using System;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class MatrixInputParameter : MatrixScript, ServiceInterface.IMatrixInputParameter, ICloneable
    {
        #region private data
        private SwmInputDescriptor port;
        private string portScript;
        #endregion

        #region instantiation
        public MatrixInputParameter(IMatrixSetupContext context)
            : base(context)
        {
            port = new SwmInputDescriptor(1);
            // A null script means the chosen port descriptor is authoritative until Evaluate fills
            // the script in from it.
            portScript = null;
        }

        public MatrixInputParameter(MatrixInputParameter x)
            : base(x)
        {
            port = (SwmInputDescriptor)x.port.Clone();
            portScript = x.portScript;
        }
        #endregion

        #region public properties
		///<inheritdoc />
		public ISwmInputDescriptor Input
		{
			get
			{
				return port;
			}
			set
			{
                SetPort(Verify(value));
			}
		}

		///<inheritdoc />
		public string InputScript
		{
		    get
            {
                return portScript;
            }
		    set
		    {
		        portScript = value;
		    }
		}

		///<inheritdoc />
		public ISwmInputDescriptorSet Inputs
		{
			get
            {
                // Read from the configuration on each access, so the list follows the current set
                // of input ports.
                return context.Configuration.InputPorts.CurrentDscrs;
            }
		}
        #endregion

        #region public methods
        public override void Evaluate(IScriptContext context)
        {
            // Once filled in here, portScript stays set, so later evaluations parse this name text
            // again instead of reading port.
            if (portScript == null)
            {
                portScript = port.Name;
            }

            string buf = null;
            try
            {
                // The script is first evaluated as an expression. A ResourceDescriptor result
                // supplies its Name, while an NlsException or any other result leaves buf null, so
                // the raw script text is used as the port name.
                try
                {
                    ResourceDescriptor r = context.EvaluateAsDescriptor(portScript) as ResourceDescriptor;
                    if (r != null)
                    {
                        buf = r.Name;
                    }
                }
                catch (NlsException)
                {
                }
                if (buf == null)
                {
                    buf = portScript;
                }
                // An ArgumentException from Parse becomes NonSwmDescriptorScriptException carrying
                // the text that failed to parse.
                try
                {
                    this.port = this.context.Configuration.InputPorts.Parse(buf);
                }
                catch (ArgumentException)
                {
                    throw new NonSwmDescriptorScriptException(buf);
                }
            }
            catch (NonDescriptorScriptException)
            {
                throw new NonSwmDescriptorScriptException(buf);
            }
        }

		///<inheritdoc />
		public override object Clone()
		{
			return new MatrixInputParameter(this);
		}
        #endregion

        #region private methods
        /// <summary>
        /// Throw.ForNull rejects null before the configuration's VerifyDescriptor yields the
        /// descriptor that is stored.
        /// </summary>
        private SwmInputDescriptor Verify(ISwmInputDescriptor value)
		{
		    Throw.ForNull(value);
            var r = this.context.Configuration.InputPorts.VerifyDescriptor(value);
            return r;
		}

        /// <summary>
        /// Clearing the script keeps the next Evaluate from overriding the chosen port with old
        /// script text.
        /// </summary>
        private void SetPort(SwmInputDescriptor port)
		{
			this.port = port;
			portScript = null;
		}
		#endregion
	}
}
