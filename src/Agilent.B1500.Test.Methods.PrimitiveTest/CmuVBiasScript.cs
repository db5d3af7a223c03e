/*
 * Adds an optional script for the source value to the CMU bias setup; assigning Source directly
 * clears that script. Pack and Unpack store the source under "Measurement.Bias.Source" at an index
 * given by the caller, as either script text or a number. Evaluate replaces the base source with
 * the numeric result of the script and keeps the script.
 */
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("CmuVBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class CmuVBiasScript : CmuVBiasSetup, ICmuVBiasScript
	{
		private string sourceScript;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor, which builds on a null context and a
		/// virtual CMU descriptor; no source script is set.
		/// </summary>
		public CmuVBiasScript () 
			: base (new NullSetupContext (), CmuDescriptor.CreateVirtual ())
		{}

		public CmuVBiasScript (ISetupContext context, CmuDescriptor cmuDscr) 
			: base (context, cmuDscr)
		{}

		protected CmuVBiasScript (CmuVBiasScript x) : base (x)
		{
			this.sourceScript = x.sourceScript;
		}

		[XmlIgnore]
		public override IQualifiedDouble Source
		{
			get { return base.Source; }
			set 
			{ 
				base.Source = value;
				this.sourceScript = null;
			}
		}

		public string SourceScript
		{
			get { return this.sourceScript; }
			set { this.sourceScript = value; }
		}

		public override object Clone ()
		{
			return new CmuVBiasScript (this);
		}

		public void Evaluate (IScriptContext context)
		{
			Throw.ForNull (context);
			this.EvaluateSourceScript (context);
		}

		/// <summary>
		/// The index keeps several bias entries apart within one package.
		/// </summary>
		public void Pack (IParameterPack package, int index)
		{
			Throw.ForNull (package);

			if (null != this.SourceScript)
			{
				package.AddParameter ("Measurement.Bias.Source", index, this.SourceScript);
			}
			else
			{
				package.AddParameter ("Measurement.Bias.Source", index, this.Source.Value);
			}
		}

	    public void Unpack (IParameterPack package, int index)
	    {
	        Throw.ForNull (package);

	        var sourceParameter = package.Parameters["Measurement.Bias.Source", index];
	        if (null != sourceParameter)
	        {
	            string sourceScript = null;
	            sourceParameter.GetValue (ref sourceScript);
	            // A null string after the read means the stored value is numeric, so it is read as
	            // a double seeded with the current source.
	            if (null != sourceScript)
	            {
	                this.SourceScript = sourceScript;
	            }
	            else
	            {
	                var source = this.Source.Value;
	                sourceParameter.GetValue (ref source);
	                this.Source = new FullScaleQualifiedDouble (source);
	            }
	        }
	    }

	    private void EvaluateSourceScript (IScriptContext context)
		{
			if (null == this.sourceScript)
			{
				return;
			}

			try
			{
				// Assigning through base keeps sourceScript so that the script survives
				// evaluation.
				base.Source = context.EvaluateAsNumeric (sourceScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
	}
}
