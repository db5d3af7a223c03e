/*
 * Observable setup whose name must be a valid user-defined script label. It moves through an
 * IParameterPack as unit, type code and name entries under one index. Without an explicit unit, it
 * starts on a virtual SMU descriptor. Unpack accepts either an SMU or a CMU unit string and either
 * a type name or a type code. It applies the entries that are present and keeps current values for
 * the rest.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    [XmlRoot("VersatileObservableScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class VersatileObservableScript :
        VersatileObservableSetup, IVersatileObservableScript {

        public VersatileObservableScript()
            : this(new NullSetupContext()) {
        }

        /// <summary>
        /// Defaults the unit to a virtual SMU descriptor.
        /// </summary>
        public VersatileObservableScript(ISetupContext context)
            : this(context, SmuDescriptor.CreateVirtual()) {
        }

        public VersatileObservableScript(ResourceDescriptor unit)
            : this(new NullSetupContext(), unit) {
        }

        public VersatileObservableScript(ISetupContext context, ResourceDescriptor unit)
            : base(context, unit) {
        }

        public VersatileObservableScript(VersatileObservableScript x)
            : base(x) {
        }

        [XmlIgnore]
        public override string Name {
            get {
                return base.Name;
            }
            set {
                // Every assignment, including Unpack's, goes through VerifySymbol.
                base.Name = VerifySymbol(value);
            }
        }

        public override object Clone() {
            return new VersatileObservableScript(this);
        }

        public void Evaluate(IScriptContext context) {
        }

        public void Pack(IParameterPack package, int index) {
            // Only the type code is written, although Unpack also understands a type name entry.
            Throw.ForNull(package);
            package.AddParameter("Observable.Unit", index, Unit.ToString());
            package.AddParameter("Observable.TypeCode", index, Type.Code);
            package.AddParameter("Observable.Name", index, this.Name.ToString());
        }

        public void Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);
            Parameter p;
            string v;

            p = package.Parameters["Observable.Unit", index];
            if (p != null) {
                v = null;
                p.GetValue(ref v);
                // Both parses run, and a failed one leaves Unit as it was. A string accepted by
                // both ends up as the CMU descriptor, since that assignment comes last.
                try {
                    Unit = SmuDescriptor.Parse(v);
                }
                catch (ArgumentException) {
                }
                try {
                    Unit = CmuDescriptor.Parse(v);
                }
                catch (ArgumentException) {
                }
            }
            // The name lookup is applied first and the code lookup second, so when both entries
            // exist the code wins. An unknown name or code keeps the current type.
            p = package.Parameters["Observable.Type", index];
            if (p != null) {
                v = null;
                p.GetValue(ref v);
                VersatileObservableType t = VersatileObservableType.FindInSet(v);
                if (t != null)
                    Type = t;
            }
            p = package.Parameters["Observable.TypeCode", index];
            if (p != null) {
                int c = -1;
                p.GetValue(ref c);
                VersatileObservableType t = VersatileObservableType.FindInSet(c);
                if (t != null)
                    Type = t;
            }
            p = package.Parameters["Observable.Name", index];
            if (p != null) {
                string value = null;
                p.GetValue(ref value);
                // A null value clears the name. A non-null value still passes through VerifySymbol
                // and can throw InvalidDatumNameException.
                if (value != null)
                    this.Name = value;
                else
                    this.Name = string.Empty;
            }
        }

        static string VerifySymbol(string symbol) {
            // Null or blank input becomes empty, and other input is trimmed, e.g. "  Id1 " becomes
            // "Id1" before the label check.
            if (symbol == null || (symbol = symbol.Trim()).Length == 0)
                return string.Empty;
            try {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(symbol);
            }
            catch (InvalidLabelAsUserDefinedObjectException e) {
                // Label failures are rethrown with the trimmed symbol and the original exception
                // inside.
                throw (new InvalidDatumNameException(symbol, e));
            }
            return symbol;
        }

    };

}
