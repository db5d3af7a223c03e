namespace Agilent.B1500.Test.Methods.PrimitiveTest {
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents setup parameters and actual measurement values of a SMU_I.
    /// </summary>
    [XmlRoot("SmuIPulseMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIPulseMonitorScript : SmuIPulseMonitorSetup, ISmuIMonitorScript {
        #region ISmuMonitorScript メンバ

        /// <summary>
        /// Gets the ranging mode of the base setup; assignments are ignored.
        /// </summary>
        [XmlIgnore()]
        public override IDescriptor RangingMode {
            // The setter ignores all assignments, so the value always comes from the base setup,
            // including after XML deserialization.
            set { }
        }

        /// <summary>
        /// Always a null reference; assignments are ignored.
        /// </summary>
        public string RangingModeScript {
            // This always returns null, so there is never a ranging expression to evaluate or
            // pack. The empty setter lets callers and serializers assign without effect.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Gets the measurement range boundary of the base setup; assignments are ignored.
        /// </summary>
        [XmlIgnore()]
        public override IDescriptor RangeBoundary {
            // Assignments are ignored; the boundary always comes from the base setup.
            set { }
        }

        /// <summary>
        /// Always a null reference; assignments are ignored.
        /// </summary>
        public string RangeBoundaryScript {
            // This always returns null; the range boundary is not scriptable here.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Gets the measurement range rating of the base setup; assignments are ignored.
        /// </summary>
        [XmlIgnore()]
        public override IDescriptor RangeRating {
            // Assignments are ignored; the rating always comes from the base setup.
            set { }
        }

        /// <summary>
        /// Always a null reference; assignments are ignored.
        /// </summary>
        public string RangeRatingScript {
            // This always returns null; the range rating is not scriptable here.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Gets the measurement range rating coefficient of the base setup; assignments are ignored.
        /// </summary>
        [XmlIgnore()]
        public override IQualifiedDouble RangeRatingCoeff {
            // Assignments are ignored; the coefficient always comes from the base setup.
            set { }
        }

        /// <summary>
        /// Always a null reference; assignments are ignored.
        /// </summary>
        public string RangeRatingCoeffScript {
            // This always returns null; the rating coefficient is not scriptable here.
            get { return null; }
            set { }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseMonitorScript"/> class.
        /// Creates a default object.
        /// </summary>
        public SmuIPulseMonitorScript() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuIPulseMonitorScript"/> class.
        /// Copy ctor.
        /// </summary>
        /// <param name="x">The original instance.</param>
        protected SmuIPulseMonitorScript(SmuIPulseMonitorScript x)
            : base(x) {
        }

        #region IScriptableItem<SmuIPulseMonitorScript> メンバ

        /// <summary>
        /// Creates a new instance of the <see cref="SmuIPulseMonitorScript"/> class
        /// containing an exact copy of all properties of this one.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public override object Clone() {
            return new SmuIPulseMonitorScript(this);
        }

        #endregion

        #region IScript メンバ

        /// <summary>
        /// Checks the evaluation context; this setup holds no expressions to evaluate.
        /// </summary>
        /// <param name="context">The evaluation context.</param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is a null reference.</exception>
        public void Evaluate(IScriptContext context) {
            // This only checks the argument, because this setup holds no expressions.
            Throw.ForNull(context);
        }

        #endregion

        #region IPackableItem メンバ

        /// <summary>
        /// Adds the setup parameters as marshaled data to <paramref name="package"/>.
        /// </summary>
        /// <param name="package">The package to be filled with the marshaled data.</param>
        /// <param name="index">The 0-based index of the parameter to overwrite.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Pack(IParameterPack package, int index) {
            // Only the measurement type is packed, as its string form. The ranging settings are
            // fixed by the base setup and are not sent.
            Throw.ForNull(package);
            package.AddParameter("Measurement.Monitor.Measurement", index
                , Measurement.ToString());
        }

        /// <summary>
        /// Extracts the setup parameters from marshaled data in <paramref name="package"/>.
        /// </summary>
        /// <param name="package">A package containing the marshaled data to be recovered to the original.</param>
        /// <param name="index">The 0-based index of the parameter to read.</param>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is a null reference.</exception>
        public void Unpack(IParameterPack package, int index) {
            Throw.ForNull(package);

            // A missing parameter leaves Measurement unchanged. Otherwise the text written by Pack
            // is decoded back.
            Parameter p = package.Parameters["Measurement.Monitor.Measurement", index];
            if (p != null) {
                string measurement = null;

                p.GetValue(ref measurement);
                Measurement = MeasurementTypes.Decode(measurement);
            }
        }

        #endregion
    }
}
