using System;
using System.Xml.Serialization;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using System.Collections;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Represents a generic container of optional data items that might appear in the root of the measurement data.
    /// An optional data item represents a measurement or sampling data of a specific kind and its pertinent information.
    /// </summary>
    [XmlRoot("OptionalDataSymbolDefinitionBase", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public abstract class OptionalDataSymbolDefinitionBase
        : InterOpModels.AutoMarshalByRefObject
            , IOptionalDataSymbolDefinition
            , IPackable
            , ICloneable
    {
        /// <summary>
        /// Inherited by ancestors to store the index datum symbol.
        /// </summary>
        protected string indexDataSymbol;
        /// <summary>
        /// Inherited by ancestors to store the timestamp datum symbol.
        /// </summary>
        protected string timeStampSymbol;

        /// <summary>
        /// Makes a duplicated copy of the current instance.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Inherited by ancestors to set up the value to the pertinent setups.
        /// </summary>
        protected abstract void SetUpIndexDataSymbol(string value);
        /// <summary>
        /// Inherited by ancestors to set up the value to the pertinent setups.
        /// </summary>
        protected abstract void SetUpTimeStampSymbol(string value);

        /// <summary>
        /// Initializes a new OptionalDataSymbolDefinitionBase instance with the specified index datum symbol and the specified timestamp datum symbol.
        /// </summary>
        protected OptionalDataSymbolDefinitionBase(string indexDataSymbol, string timeStampSymbol)
        {
            // These values are stored as given, without VerifySymbol. Only the property setters
            // and Unpack trim and check them.
            this.indexDataSymbol = indexDataSymbol;
            this.timeStampSymbol = timeStampSymbol;
        }
        /// <summary>
        /// Initializes the clone.
        /// </summary>
        protected OptionalDataSymbolDefinitionBase(OptionalDataSymbolDefinitionBase x)
        {
            // Only the symbols are copied; each subclass decides which setup references a clone
            // keeps.
            indexDataSymbol = x.indexDataSymbol;
            timeStampSymbol = x.timeStampSymbol;
        }

        /// <summary>
        /// Gets if the setup instance has timestamp capability or not.
        /// </summary>
        public virtual bool TimeStampCapable
        {
            get
            {
                // Every definition reports timestamp capability unless a subclass overrides this.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the index datum symbol. 
        /// </summary>
        public string IndexDataSymbol
        {
            get
            {
                return indexDataSymbol;
            }
            set
            {
                // The field is assigned before the setup is updated. If VerifySymbol throws, both
                // the field and the setup keep their old values.
                SetUpIndexDataSymbol(indexDataSymbol = VerifySymbol(value));
            }
        }
        /// <summary>
        /// Gets or sets the timestamp datum symbol.
        /// </summary>
        public string TimeStampSymbol
        {
            get
            {
                return timeStampSymbol;
            }
            set
            {
                SetUpTimeStampSymbol(timeStampSymbol = VerifySymbol(value));
            }
        }

        /// <summary>
        /// Verifies the object.
        ///</summary>
        public string[] Verify()
        {
            // An empty symbol means the item is off and is left out of the result. For example,
            // index "" with time "T" returns ["T"].
            ArrayList symbols = new ArrayList();
            if (indexDataSymbol.Length > 0)
            {
                if (indexDataSymbol == timeStampSymbol)
                {
                    // Index and timestamp must differ when the index is set. "T" and "T" throws,
                    // while "" and "" returns an empty array.
                    throw new DuplicateChannelDataNameException(indexDataSymbol);
                }
                symbols.Add(indexDataSymbol);
            }
            if (timeStampSymbol.Length > 0)
            {
                symbols.Add(timeStampSymbol);
            }
            return (string[])symbols.ToArray(typeof(string));
        }

        /// <summary>
        /// Packs the parameters to the parameter package.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            // Both symbols are always packed at index 0, including empty ones, so Unpack can
            // restore a cleared symbol.
            Throw.ForNull(package);

            package.AddParameter("Channel.Index", 0, indexDataSymbol);
            package.AddParameter("Channel.Time", 0, timeStampSymbol);
        }

        /// <summary>
        /// Unpacks the parameters from the parameter package.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);

            // A missing parameter leaves that symbol and its setup unchanged. A present one is
            // verified and then pushed to the setup.
            Parameter index = package.Parameters["Channel.Index"];
            if (index != null)
            {
                string value = null;
                index.GetValue(ref value);
                SetUpIndexDataSymbol(indexDataSymbol = VerifySymbol(value));
            }

            Parameter timeStamp = package.Parameters["Channel.Time"];
            if (timeStamp != null)
            {
                string value = null;
                timeStamp.GetValue(ref value);
                SetUpTimeStampSymbol(timeStampSymbol = VerifySymbol(value));
            }
        }

        /// <summary>
        /// Verifies the symbol and converts it a valid value. 
        /// </summary>
        private static string VerifySymbol(string symbol)
        {
            // Whitespace is trimmed first, and null or blank input becomes empty. For example, "
            // Idx " gives "Idx".
            if ((symbol == null) || ((symbol = symbol.Trim()).Length == 0))
            {
                return string.Empty;
            }
            try
            {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(symbol);
            }
            catch (InvalidLabelAsUserDefinedObjectException ex)
            {
                // Label errors are rethrown as InvalidDatumNameException, with the original
                // exception as the inner one.
                throw new InvalidDatumNameException(symbol, ex);
            }
            return symbol;
        }
    }
}
