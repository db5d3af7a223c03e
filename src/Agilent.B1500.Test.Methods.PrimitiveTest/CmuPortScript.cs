/*
 * Lets a CMU port setup name its unit either by a concrete descriptor or by text resolved later
 * through the script context. Text given to CmuDscrScript is trimmed and parsed at once; if it
 * parses, it becomes the concrete descriptor and no script is kept, otherwise it is stored for
 * Evaluate. Evaluate writes the resolved descriptor through base.CmuDscr so the script text
 * remains for later evaluations. A result that is not a CMU descriptor is reported as
 * NonCmuDescriptorScriptException carrying the script text.
 */
using System;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
#pragma warning disable 1591
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    [XmlRoot(Namespace = ScriptNamespace.PrimitiveTest)]
    public class CmuPortScript : CmuPortSetup, ICmuPortScript
    {
        /// <summary>
        /// The parameterless constructor, needed for XML, starts from CreateMf(0) with a
        /// NullSetupContext.
        /// </summary>
        public CmuPortScript() : this(new NullSetupContext(), CmuDescriptor.CreateMf(0))
        {
        }

        public CmuPortScript(ISetupContext context, CmuDescriptor cmuDscr) : base(context, cmuDscr)
        {
            cmuDscrScript = null;
        }

        protected CmuPortScript(CmuPortScript x) : base(x)
        {
            cmuDscrScript = x.cmuDscrScript;
        }

        /// <summary>
        /// Hidden from XML, leaving CmuDscrScript as the serialized member; a direct assignment
        /// clears the pending script.
        /// </summary>
        [XmlIgnore]
        public override CmuDescriptor CmuDscr
        {
            get
            {
                return base.CmuDscr;
            }
            set
            {
                base.CmuDscr = value;
                cmuDscrScript = null;
            }
        }

        public string CmuDscrScript
        {
            get
            {
                return cmuDscrScript;
            }
            set
            {
                // Null or whitespace-only text clears the script and leaves the current descriptor
                // unchanged.
                if (value == null || (value = value.Trim()).Length == 0)
                {
                    cmuDscrScript = null;
                }
                else
                {
                    try
                    {
                        // The CmuDscr setter clears the script, so after a successful parse the
                        // getter returns null; when Parse throws ArgumentException, the trimmed
                        // text is kept as a script instead.
                        CmuDscr = CmuDescriptor.Parse(value);
                    }
                    catch (ArgumentException)
                    {
                        cmuDscrScript = value;
                    }
                }
            }
        }

        #region ICloneable メンバ

        public override object Clone()
        {
            return (new CmuPortScript(this));
        }

        #endregion

        #region IScript メンバ

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            EvaluateCmuDscrScript(context);
        }

        #endregion

        private void EvaluateCmuDscrScript(IScriptContext context)
        {
            if (cmuDscrScript != null)
            {
                try
                {
                    // A script result that is not a descriptor, or one that fails the cast to
                    // CmuDescriptor, is turned into the same exception type naming the script.
                    base.CmuDscr = (CmuDescriptor)context.EvaluateAsDescriptor(cmuDscrScript);
                }
                catch (NonDescriptorScriptException)
                {
                    throw new NonCmuDescriptorScriptException(cmuDscrScript);
                }
                catch (InvalidCastException)
                {
                    throw new NonCmuDescriptorScriptException(cmuDscrScript);
                }
            }
        }

        private string cmuDscrScript;
    }

    /// <summary>
    /// Makes the port setup factory produce scriptable instances in place of plain setups.
    /// </summary>
    public class CmuPortScriptProvider : CmuPortSetupProvider
    {
        protected override ChannelUnitPortSetup Create(ISetupContext context, CmuDescriptor cmuDscr)
        {
            return (new CmuPortScript(context, cmuDscr));
        }
    }
}
