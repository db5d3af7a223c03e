/*
 * Stores the ranging mode, range boundary, range rating and range rating coefficient of an SMU
 * current monitor, each as a fixed value or as a script that overrides it. Evaluate resolves the
 * ranging mode before the boundary and the range rating before the coefficient. The resolved mode
 * decides whether the boundary script runs, and the resolved rating decides whether the
 * coefficient script runs. Pack always sends every field, as script text when a script is set.
 * Unpack matches received text against each descriptor set and keeps unmatched text as a script.
 */
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Script-enabled implementation of <see cref="ISmuIMonitorSetup"/>.
	/// </summary>
	[XmlRoot("SmuIMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SmuIMonitorScript : SmuIMonitorSetup, ISmuIMonitorScript
	{
		/// <summary>
		/// Script for the ranging mode; while it is non-null, it wins over RangingMode in Pack and
		/// is resolved against RangingModes in Evaluate.
		/// </summary>
		private string rangingModeScript;
		private string rangeBoundaryScript;
		private string rangeRatingScript;
		private string rangeRatingCoeffScript;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor; the four values start from
		/// whatever the base constructor sets.
		/// </summary>
		public SmuIMonitorScript()
		{
			this.rangingModeScript = null;
			this.rangeBoundaryScript = null;
			this.rangeRatingScript = null;
			this.rangeRatingCoeffScript = null;
		}

		/// <summary>
		/// With deep-copy construction support.
		/// </summary>
		/// <param name="x">Source object.</param>
		protected SmuIMonitorScript(SmuIMonitorScript x) : base(x)
		{
			// String references are shared, but strings are immutable, so later changes to either
			// object do not reach the other.
			this.rangingModeScript = x.rangingModeScript;
			this.rangeBoundaryScript = x.rangeBoundaryScript;
			this.rangeRatingScript = x.rangeRatingScript;
			this.rangeRatingCoeffScript = x.rangeRatingCoeffScript;
		}

		#region ISmuMonitorSetup overrides


		/// <summary>
		/// Gets and sets a identifying a ranging mode of a SMU.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IDescriptor RangingMode
		{
			get { return base.RangingMode; }
			// An explicit value replaces any pending script, so Pack and Evaluate then use the
			// value.
			set { base.RangingMode = value; this.rangingModeScript = null; }
		}
		/// <summary>
		/// Gets and sets a script evaluating to a value that identifies a ranging mode of this instance.
		/// </summary>
		public string RangingModeScript
		{
			get { return this.rangingModeScript; }
			set { this.rangingModeScript = value; }
		}
		/// <summary>
		/// Gets and sets a code value that identifies a SMU range boundary mode.
		/// Affects only if <see cref="RangingMode"/> is not Auto.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IDescriptor RangeBoundary
		{
			get { return base.RangeBoundary; }
			// Same rule for the boundary: assigning a descriptor drops the boundary script.
			set { base.RangeBoundary = value; this.rangeBoundaryScript = null; }
		}
		/// <summary>
		/// Gets and sets a script that evaluates to a value that identifies a SMU range boundary mode.
		/// </summary>
		public string RangeBoundaryScript
		{
			get { return this.rangeBoundaryScript; }
			set { this.rangeBoundaryScript = value; }
		}
		/// <summary>
		/// Gets and sets a code value that identifies a SMU range rating mode.
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IDescriptor RangeRating
		{
			get { return base.RangeRating; }
			set { base.RangeRating = value; this.rangeRatingScript = null; }
		}
		/// <summary>
		/// Gets and sets a script that evaluates to a value that identifies a SMU range rating mode.
		/// </summary>
		public string RangeRatingScript
		{
			get { return this.rangeRatingScript; }
			set { this.rangeRatingScript = value; }
		}
		/// <summary>
		/// Gets and sets a code value that individual identifies the SMU range-rating 
		/// coefficient. 
		/// </summary>
		/// <remarks>
		/// Inherited.
		/// </remarks>
		[XmlIgnore()]
		public override IQualifiedDouble RangeRatingCoeff
		{
			get { return base.RangeRatingCoeff; }
			// Same rule for the coefficient: a direct value drops the coefficient script.
			set { base.RangeRatingCoeff = value; this.rangeRatingCoeffScript = null; }
		}
		/// <summary>
		/// Gets and sets a script that evaluates to a value that individual identifies the SMU range-rating 
		/// coefficient. 
		/// </summary>
		public string RangeRatingCoeffScript
		{
			get { return this.rangeRatingCoeffScript; }
			set { this.rangeRatingCoeffScript = value; }
		}
		#endregion

		#region IClonable implementation

		public override object Clone()
		{
			return new SmuIMonitorScript(this);
		}
		#endregion

		#region ISmuIMonitorScript implementation

		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
			EvaluateRangingModeScript(context);
			// Uses the mode just resolved above; under Auto ranging the boundary script is skipped
			// and kept unevaluated.
			if (this.RangingMode != SmuRanging.Mode.Auto)
			{
				EvaluateRangeBoundaryScript(context);
			}
			EvaluateRangeRatingScript(context);
			// Likewise the coefficient script runs only when the rating just resolved is not Net;
			// otherwise its text is kept unevaluated.
			if (this.RangeRating != SmuRanging.IRating.Net)
			{
				EvaluateRangeRatingCoeffScript(context);
			}
		}
		#endregion

		#region IPackable implementation

		public void Pack(IParameterPack package, int index)
		{
			// Every field is packed, including the boundary under Auto ranging, and script text
			// replaces the descriptor name wherever a script is set.
			Throw.ForNull(package);
			package.AddParameter("Measurement.Monitor.Measurement", index, this.Measurement.ToString());
			package.AddParameter("Measurement.Monitor.RangingMode", index,
								 (this.rangingModeScript != null ? this.rangingModeScript : this.RangingMode.ToString()));
			package.AddParameter("Measurement.Monitor.RangeBoundary", index,
								 (this.rangeBoundaryScript != null ? this.rangeBoundaryScript : this.RangeBoundary.ToString()));
			package.AddParameter("Measurement.Monitor.RangeRating", index,
								 (this.rangeRatingScript != null ? this.rangeRatingScript : this.RangeRating.ToString()));
			// The coefficient is sent as script text or as RangeRatingCoeffValue, the integer form
			// that Unpack reads back.
			if (this.rangeRatingCoeffScript != null)
			{
				package.AddParameter("Measurement.Monitor.RangeRatingCoeff", index, this.RangeRatingCoeffScript);
			}
			else
			{
				package.AddParameter("Measurement.Monitor.RangeRatingCoeff", index, this.RangeRatingCoeffValue);
			}
		}

		/// <simdoc/>
		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			Parameter measurementParameter = package.Parameters["Measurement.Monitor.Measurement", index];
			if (measurementParameter != null)
			{
				string measurement = null;
				measurementParameter.GetValue(ref measurement);
				// Measurement has no script form, so it is decoded directly.
				this.Measurement = SmuMonitorSetup.MeasurementTypes.Decode(measurement);
			}
			Parameter p1 = package.Parameters["Measurement.Monitor.RangingMode", index];
			if (p1 != null)
			{
				string rangingModeScript = null;
				p1.GetValue(ref rangingModeScript);
				// Text matching a ranging mode becomes that descriptor, and the property setter
				// clears the script; any other text is stored straight into the field as a script
				// to resolve later.
				IDescriptor rangingMode = SmuRanging.Mode.FindInSet(rangingModeScript);
				if (rangingMode != null)
				{
					this.RangingMode = rangingMode;
				}
				else
				{
					this.rangingModeScript = rangingModeScript;
				}
			}
			Parameter p2 = package.Parameters["Measurement.Monitor.RangeBoundary", index];
			if (p2 != null)
			{
				string rangeBoundaryScript = null;
				p2.GetValue(ref rangeBoundaryScript);
				// Received text is matched against SmuRanging.IBoundary; unmatched text becomes
				// the boundary script.
				IDescriptor rangeBoundary = SmuRanging.IBoundary.FindInSet(rangeBoundaryScript);
				if (rangeBoundary != null)
				{
					this.RangeBoundary = rangeBoundary;
					
				}
				else
				{
					this.rangeBoundaryScript = rangeBoundaryScript;
				}
			}
			Parameter p3 = package.Parameters["Measurement.Monitor.RangeRating", index];
			if (p3 != null)
			{
				string rangeRatingScript = null;
				p3.GetValue(ref rangeRatingScript);
				// Received text is matched against SmuRanging.IRating; unmatched text becomes the
				// rating script.
				IDescriptor rangeRating = SmuRanging.IRating.FindInSet(rangeRatingScript);
				if (rangeRating != null)
				{
					this.RangeRating = rangeRating;
				}
				else
				{
					this.rangeRatingScript = rangeRatingScript;
				}
			}
			Parameter p4 = package.Parameters["Measurement.Monitor.RangeRatingCoeff", index];
			if (p4 != null)
			{
				string rangeRatingCoeffScript = null;
				p4.GetValue(ref rangeRatingCoeffScript);
				// Text means a coefficient script; a null result means the value was packed as an
				// integer.
				if (rangeRatingCoeffScript != null)
				{
					this.rangeRatingCoeffScript = rangeRatingCoeffScript;
				}
				else
				{
					// Seeded with the current value so that value remains if GetValue does not
					// write the variable.
					int coeff = this.RangeRatingCoeffValue;
					p4.GetValue(ref coeff);
					this.RangeRatingCoeffValue = coeff;
					// RangeRatingCoeffValue is not overridden in this class, so setting it does
					// not clear the script; it is cleared here so the received value is what Pack
					// sends next.
					this.rangeRatingCoeffScript = null;  
				}
			}
		}
		#endregion

		#region Implementation / backing methods

		private void EvaluateRangingModeScript(IScriptContext context)
		{
			if (this.rangingModeScript != null)
			{
				try
				{
					// Writing through base keeps the script, because this class's setter would
					// null it; the result must name a member of RangingModes.
					base.RangingMode = DescriptorResolver.Resolve(context.EvaluateAsString(this.rangingModeScript), this.RangingModes);
				}
				catch (NonStringScriptException) 
				{
					throw;
				}
				catch (UnresolvedDescriptorException e)
				{
					// An unresolved name is reported with the SMU descriptor text, the value and
					// the allowed modes.
					throw new SmuImRangingModeOutOfOptionsException(
						this.SmuDscr.ToString(), e.Value, this.RangingModes);
				}
			}
		}

		private void EvaluateRangeBoundaryScript(IScriptContext context)
		{
			if (this.rangeBoundaryScript != null)
			{
				try
				{
					// Resolved against RangeBoundaries and written through the base setter, so the
					// boundary script is kept.
					base.RangeBoundary = DescriptorResolver.Resolve(context.EvaluateAsString(this.rangeBoundaryScript), this.RangeBoundaries);
				}
				catch (NonStringScriptException) 
				{
					throw;
				}
				catch (UnresolvedDescriptorException e)
				{
					// Reported with the boundary options as the allowed set.
					throw new SmuImRangingModeOutOfOptionsException(
						this.SmuDscr.ToString(), e.Value, this.RangeBoundaries);
				}
			}
		}

		private void EvaluateRangeRatingScript(IScriptContext context)
		{
			if (this.rangeRatingScript != null)
			{
				try
				{
					base.RangeRating = DescriptorResolver.Resolve(context.EvaluateAsString(this.rangeRatingScript), this.RangeRatings);
				}
				catch (NonStringScriptException) 
				{
					throw;
				}
				catch (UnresolvedDescriptorException e)
				{
					// Reported with the SMU descriptor text, the value and the allowed range
					// ratings.
					throw new SmuImRangeRatingOutOfOptionsException(
						this.SmuDscr.ToString(), e.Value, this.RangeRatings);
				}
			}
		}

		private void EvaluateRangeRatingCoeffScript(IScriptContext context)
		{
			if (this.rangeRatingCoeffScript != null)
			{
				try
				{
					// The numeric result replaces RangeRatingCoeff through the base setter and
					// keeps the script for later runs; a non-numeric result propagates as
					// NonNumericScriptException.
					base.RangeRatingCoeff = context.EvaluateAsNumeric(this.rangeRatingCoeffScript);
				}
				catch (NonNumericScriptException)
				{
					throw;
				}
			}
		}
		#endregion
	}
}
