using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using CodeModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CodeModule;
using DataModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.DataModule;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Wait time setup with released script.
	/// </summary>
	[XmlRoot("WaitTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class WaitTimeScript : WaitTimeSetup, IWaitTimeScript
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WaitTimeScript"/> class.
		/// </summary>
		public WaitTimeScript()
			: base(new NullSetupContext())
		{
			// A null script means the plain value is used. A non-null script overrides the value
			// at Evaluate and Pack.
			this.sourceCoeffScript = null;
			this.sourceOffsetScript = null;
			this.sourceStatScript = null;
			this.monitorCoeffScript = null;
			this.monitorOffsetScript = null;
			this.monitorStatScript = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WaitTimeScript"/> class as a copy of an existing object.
		/// </summary>
		/// <param name="x">
		/// A <see cref="WaitTimeScript"/> object to copy from.
		/// </param>
		protected WaitTimeScript(WaitTimeScript x)
			: base(x)
		{
			// The script strings are shared with x. Strings are immutable, so a later assignment
			// on either object replaces its own field without affecting the other.
			this.sourceCoeffScript = x.sourceCoeffScript;
			this.sourceOffsetScript = x.sourceOffsetScript;
			this.sourceStatScript = x.sourceStatScript;
			this.monitorCoeffScript = x.monitorCoeffScript;
			this.monitorOffsetScript = x.monitorOffsetScript;
			this.monitorStatScript = x.monitorStatScript;
		}

		#region Source Infinite Scripts

		/// <summary>
		/// Gets or sets the value of source delay coefficient.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for wait time.
		/// </exception>
		[XmlIgnore]
		public override IQualifiedDouble SourceCoeff
		{
			get
			{
				return base.SourceCoeff;
			}

			set
			{
				base.SourceCoeff = value;
				// Assigning a value directly drops the script. Otherwise a later Evaluate would
				// overwrite this value, and Pack would write the script instead of it.
				this.sourceCoeffScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script of the value of source delay coefficient.
		/// </summary>
		public String SourceCoeffScript
		{
			get { return this.sourceCoeffScript; }
			// Setting a script leaves the current value in place until Evaluate replaces it.
			set { this.sourceCoeffScript = value; }
		}

		/// <summary>
		/// Gets or sets the value of source delay offset.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for wait time.
		/// </exception>
		[XmlIgnore]
		public override IQualifiedDouble SourceOffset
		{
			get
			{
				return base.SourceOffset;
			}

			set
			{
				base.SourceOffset = value;
				// Assigning a value drops the offset script, for the same reason as SourceCoeff.
				this.sourceOffsetScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script of the value of source delay offset.
		/// </summary>
		public String SourceOffsetScript
		{
			get { return this.sourceOffsetScript; }
			set { this.sourceOffsetScript = value; }
		}

		/// <summary>
		/// Gets or sets the descriptor for source aperture time as source delay base.
		/// </summary>
		/// <exception cref="ArgumentException">
		/// The specified value does not represent a valid source aperture time.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for wait time.
		/// </exception>
		/// <value>
		/// A <see cref="IDescriptor"/> for valid source aperture measurement name.
		/// </value>
		[XmlIgnore]
		public override IDescriptor SourceStat
		{
			get
			{
				return base.SourceStat;
			}

			set
			{
				base.SourceStat = value;
				// Assigning a descriptor drops its script text.
				this.sourceStatScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script for source aperture time as source delay base.
		/// </summary>
		public String SourceStatScript
		{
			get { return this.sourceStatScript; }
			set { this.sourceStatScript = value; }
		}
		#endregion Source Infinite Scripts

		#region Monitor Infinite Scripts

		/// <summary>
		/// Gets or sets the value of monitor delay coefficient.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for wait time.
		/// </exception>
		[XmlIgnore]
		public override IQualifiedDouble MonitorCoeff
		{
			get
			{
				return base.MonitorCoeff;
			}

			set
			{
				base.MonitorCoeff = value;
				// Assigning a value drops the script, so the value wins at Evaluate and Pack.
				this.monitorCoeffScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script of the value of monitor delay coefficient.
		/// </summary>
		public String MonitorCoeffScript
		{
			get { return this.monitorCoeffScript; }
			set { this.monitorCoeffScript = value; }
		}

		/// <summary>
		/// Gets or sets the value of monitor delay offset.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <exception cref="InvalidCastException">
		/// The specified value is not acceptable for wait time.
		/// </exception>
		[XmlIgnore]
		public override IQualifiedDouble MonitorOffset
		{
			get
			{
				return base.MonitorOffset;
			}

			set
			{
				base.MonitorOffset = value;
				// Assigning a value drops the script, so the value wins at Evaluate and Pack.
				this.monitorOffsetScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script of the value of monitor delay offset.
		/// </summary>
		public String MonitorOffsetScript
		{
			get { return this.monitorOffsetScript; }
			set { this.monitorOffsetScript = value; }
		}
		/// <summary>
		/// Gets or sets the descriptor for monitor aperture time as monitor delay base.
		/// </summary>
		/// <exception cref="ArgumentException">
		/// The specified value does not represent a valid monitor aperture time.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// The specified value is a null value.
		/// </exception>
		/// <value>
		/// A <see cref="IDescriptor"/> for monitor measurement aperture time name.
		/// </value>
		[XmlIgnore]
		public override IDescriptor MonitorStat
		{
			get
			{
				return base.MonitorStat;
			}

			set
			{
				base.MonitorStat = value;
				// Assigning a descriptor drops its script text.
				this.monitorStatScript = null;
			}
		}

		/// <summary>
		/// Gets or sets script for monitor aperture time as monitor delay base.
		/// </summary>
		public String MonitorStatScript
		{
			get { return this.monitorStatScript; }
			set { this.monitorStatScript = value; }
		}
		#endregion Monitor Infinite Scripts

		#region Resource
		// Internal Script Elements
		// Source Infinit Coefficient
		private String sourceCoeffScript;		
		// Source Infinit Offset
		private String sourceOffsetScript;
		// Source Aperture Base
		private String sourceStatScript;
		// Monitor Infinit Coefficient
		private String monitorCoeffScript;
		// Monitor Infinit Offset
		private String monitorOffsetScript;
		// Monitor Aperture Base
		private String monitorStatScript;
		#endregion

		#region Overrides

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public override object Clone()
		{
			return new WaitTimeScript(this);
		}

		#endregion

		#region IScript
		/// <summary>
		/// Evaluates internal script elements in this object.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// Internal script evaluation defied a non-numeric result.
		/// </exception>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);

			// The scripts are evaluated in fixed order. A failure stops the remaining ones, and
			// values already evaluated stay applied.
			this.EvaluateSourceCoeffScript(context);
			this.EvaluateSourceOffsetScript(context);
			this.EvaluateMonitorCoeffScript(context);
			this.EvaluateMonitorOffsetScript(context);
		}
		#endregion

		#region IPackable
		/// <summary>
		/// Packs information of a wait time configuration into a transport data package.
		/// </summary>
		/// <param name="package">
		/// A parameter pack to which the items are packed.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="package"/> is null.
		/// </exception>
		public void Pack(IParameterPack package)
		{
			// Each of the four keys is written once at index 0, holding the script text when there
			// is one and the numeric value otherwise. Only these four coefficient and offset keys
			// are packed.
			Throw.ForNull(package);

			// Source infinit coefficient or script
			if (this.SourceCoeffScript != null)
			{	// Source infinit coefficient script
				package.AddParameter("Measurement.WaitTime.Source.Coeff", 0, this.SourceCoeffScript);
			}
			else
			{	// Source infinit coefficient object
				package.AddParameter("Measurement.WaitTime.Source.Coeff", 0, this.SourceCoeff.Value);
			}

			// Source infinit offset or script
			if (this.SourceOffsetScript != null)
			{	// Source infinit offset script
				package.AddParameter("Measurement.WaitTime.Source.Offset", 0, this.SourceOffsetScript);
			}
			else
			{	// Source infinit offset object
				package.AddParameter("Measurement.WaitTime.Source.Offset", 0, this.SourceOffset.Value);
			}

			// Monitor infinit coefficient or script
			if (this.MonitorCoeffScript != null)
			{	// Monitor infinit coefficient script
				package.AddParameter("Measurement.WaitTime.Monitor.Coeff", 0, this.MonitorCoeffScript);
			}
			else
			{	// Monitor infinit coefficient object
				package.AddParameter("Measurement.WaitTime.Monitor.Coeff", 0, this.MonitorCoeff.Value);
			}

			// Monitor infinit offset or script
			if (this.MonitorOffsetScript != null)
			{	// Monitor infinit offset script
				package.AddParameter("Measurement.WaitTime.Monitor.Offset", 0, this.MonitorOffsetScript);
			}
			else
			{	// Monitor infinit offset object
				package.AddParameter("Measurement.WaitTime.Monitor.Offset", 0, this.MonitorOffset.Value);
			}
		}

		/// <summary>
		/// Unpacks values of a wait time configuration from a transport data package.
		/// </summary>
		/// <param name="package">
		/// A parameter pack from which the items are packed.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="package"/> is null.
		/// </exception>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);

			// Source Infinite Coefficient
			Parameter item = package.Parameters["Measurement.WaitTime.Source.Coeff"];
			// A missing key leaves both the value and the script untouched.
			if (item != null)
			{
				String script = null;
				// The string form is tried first. A non-null result means the package carried
				// script text.
				item.GetValue(ref script);
				if (script != null)
				{	// Source infinit coefficient is script.
					// Only the script is set. The old value stays until Evaluate.
					this.SourceCoeffScript = script;
				}
				else
				{	// Source infinit coefficient is a value.
					// The current value is passed in as the starting value for the read.
					double value = this.SourceCoeff.Value;
					item.GetValue(ref value);
					// Setting through the property override also clears any script held before.
					this.SourceCoeff = new FullScaleQualifiedDouble(value);
				}
			}

			// Source Infinite Offset
			item = package.Parameters["Measurement.WaitTime.Source.Offset"];
			if (item != null)
			{
				String script = null;
				item.GetValue(ref script);
				if (script != null)
				{	// Source infinit offset is script.
					this.SourceOffsetScript = script;
				}
				else
				{	// Source infinit offset is a value.
					double value = this.SourceOffset.Value;
					item.GetValue(ref value);
					this.SourceOffset = new FullScaleQualifiedDouble(value);
				}
			}

			// Monitor Infinite Coefficient
			item = package.Parameters["Measurement.WaitTime.Monitor.Coeff"];
			if (item != null)
			{
				String script = null;
				item.GetValue(ref script);
				if (script != null)
				{	// Monitor infinit coefficient is script.
					this.MonitorCoeffScript = script;
				}
				else
				{	// Monitor infinit coefficient is a value.
					double value = this.MonitorCoeff.Value;
					item.GetValue(ref value);
					this.MonitorCoeff = new FullScaleQualifiedDouble(value);
				}
			}

			// Monitor Infinite Offset
			item = package.Parameters["Measurement.WaitTime.Monitor.Offset"];
			if (item != null)
			{
				String script = null;
				item.GetValue(ref script);
				if (script != null)
				{	// Monitor infinit offset is script.
					this.MonitorOffsetScript = script;
				}
				else
				{	// Monitor infinit offset is a value.
					double value = this.MonitorOffset.Value;
					item.GetValue(ref value);
					this.MonitorOffset = new FullScaleQualifiedDouble(value);
				}
			}
		}
		#endregion IPackable

		#region Private Methods

		/// <summary>
		/// Evaluates source coefficient script, if any.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// Internal script evaluation defied a non-numeric result.
		/// </exception>
		private void EvaluateSourceCoeffScript(IScriptContext context)
		{
			if (this.sourceCoeffScript == null)
			{	// Nothing to evaluate for this element.
				return;
			}

			try
			{
				// The result is written to base.SourceCoeff rather than this.SourceCoeff, because
				// the override would null the script that is being evaluated.
				base.SourceCoeff = context.EvaluateAsNumeric(this.sourceCoeffScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Evaluates source offset script, if any.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// Internal script evaluation defied a non-numeric result.
		/// </exception>
		private void EvaluateSourceOffsetScript(IScriptContext context)
		{
			if (this.sourceOffsetScript == null)
			{	// Nothing to evaluate.
				return;
			}

			try
			{
				// The result goes to the base setter so that the offset script is kept.
				base.SourceOffset = context.EvaluateAsNumeric(this.sourceOffsetScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Evaluates monitor coefficient script, if any.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// Internal script evaluation defied a non-numeric result.
		/// </exception>
		private void EvaluateMonitorCoeffScript(IScriptContext context)
		{
			if (this.monitorCoeffScript == null)
			{	// Nothing to evaluate for this element.
				return;
			}

			try
			{
				// The result goes to the base setter so that the monitor coefficient script is
				// kept.
				base.MonitorCoeff = context.EvaluateAsNumeric(this.monitorCoeffScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Evaluates monitor offset script, if any.
		/// </summary>
		/// <param name="context">
		/// A script evaluation context.
		/// </param>
		/// <exception cref="NonNumericScriptException">
		/// Internal script evaluation defied a non-numeric result.
		/// </exception>
		private void EvaluateMonitorOffsetScript(IScriptContext context)
		{
			if (this.monitorOffsetScript == null)
			{	// Nothing to evaluate.
				return;
			}

			try
			{
				// The result goes to the base setter so that the monitor offset script is kept.
				base.MonitorOffset = context.EvaluateAsNumeric(this.monitorOffsetScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
		#endregion
	}
}
