/*
 * Extends the CMU secondary sweep setup with an optional AC level script and a frequency sequence
 * whose entries are CmuFrequencyScript objects. For XML, the inherited SetupSequenceIO is
 * neutralised, and ScriptSequenceIO exposes the same base array with entries typed as
 * CmuFrequencyScript. Evaluate resolves the AC level script and then each frequency entry in
 * order. Pack and Unpack carry the AC level, the datum name and each frequency entry by index
 * through a parameter pack.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Scripting;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot ("CmuSecondarySweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class CmuSecondarySweepScript : CmuSecondarySweepSetup, ICmuSecondarySweepScript
	{
		private string acLevelScript;

		public CmuSecondarySweepScript () : this (new NullSetupContext (), CmuDescriptor.CreateVirtual ())
		{}

		/// <summary>
		/// The base receives a FrequencyScriptSequence; the casts to CmuFrequencyScript in
		/// Evaluate, Pack and Unpack depend on the sequence holding entries of that type.
		/// </summary>
		public CmuSecondarySweepScript (ISetupContext context, CmuDescriptor cmuDscr) 
			: base (context, cmuDscr, new FrequencyScriptSequence ())
		{
			this.acLevelScript = null;
		}

		protected CmuSecondarySweepScript (CmuSecondarySweepScript x) : base (x)
		{
			this.acLevelScript = x.acLevelScript;
		}

		[XmlIgnore]
		public override CmuFrequencySetup[] SetupSequenceIO
		{
			// Reads as null and ignores assignments, so the sequence is serialized only through
			// ScriptSequenceIO.
			get { return null; }
			set { }
		}

		[XmlArrayItem (typeof (CmuFrequencyScript))]
		public virtual CmuFrequencySetup[] ScriptSequenceIO
		{
			get { return base.SetupSequenceIO; }
			set { base.SetupSequenceIO = value; }
		}

		[XmlIgnore]
		IFrequencyScriptSequence ICmuSecondarySweepScript.Sequence
		{
			get { return this.Sequence; }
		}

		[XmlIgnore]
		public new FrequencyScriptSequence Sequence
		{
			get { return (FrequencyScriptSequence) base.Sequence; }
		}

		[XmlIgnore]
		public override string DatumName
		{
			get { return base.DatumName; }
			set
			{
				// A name that fails the user-defined label check is rejected before the base is
				// updated; Unpack assigns through this setter, so packed names get the same check.
				IdentifiableScriptObject.AssertLabelAsUserDefinedObject (value);
				base.DatumName = value;
			}
		}

		[XmlIgnore]
		public override IQualifiedDouble ACLevel
		{
			get { return base.ACLevel; }
			set 
			{ 
				base.ACLevel = value;
				this.acLevelScript = null;
			}
		}

		public string ACLevelScript
		{
			get { return this.acLevelScript; }
			set { this.acLevelScript = value; }
		}

		public override object Clone ()
		{
			return new CmuSecondarySweepScript (this);
		}

		public void Evaluate (IScriptContext context)
		{
			Throw.ForNull (context);
			this.EvaluateACLevelScript (context);

			// Each frequency entry evaluates its own scripts after the AC level script has been
			// resolved.
			for (var i = 0; i < base.Sequence.Count; i++)
			{
				var x = (CmuFrequencyScript) base.Sequence[i];
				x.Evaluate (context);
			}
		}

		public void Pack (IParameterPack package)
		{
			Throw.ForNull (package);

			if (null != this.ACLevelScript)
			{
				package.AddParameter ("Measurement.Secondary.ACLevel", 0, this.ACLevelScript);
			}
			else
			{
				package.AddParameter ("Measurement.Secondary.ACLevel", 0, this.ACLevel.Value);
			}

			package.AddParameter ("Measurement.Secondary.FName", 0, this.DatumName);

			for (var i = 0; i < base.Sequence.Count; i++)
			{
				var x = (CmuFrequencyScript) base.Sequence[i];
				// Each entry packs its parameters under its own position i in the sequence.
				x.Pack (package, i);
			}
		}

	    public void Unpack (IParameterPack package)
	    {
	        Throw.ForNull (package);

	        var aclParameter = package.Parameters["Measurement.Secondary.ACLevel"];
	        if (null != aclParameter)
	        {
	            string aclScript = null;
	            aclParameter.GetValue (ref aclScript);
	            if (null != aclScript)
	            {
	                this.ACLevelScript = aclScript;
	            }
	            else
	            {
	                var acl = this.ACLevel.Value;
	                aclParameter.GetValue (ref acl);
	                this.ACLevel = new FullScaleQualifiedDouble (acl);
	            }
	        }

	        var datumParameter = package.Parameters["Measurement.Secondary.FName"];
	        if (null != datumParameter)
	        {
	            string datum = null;
	            datumParameter.GetValue (ref datum);
	            if (null != datum)
	            {
	                this.DatumName = datum;
	            }
	        }

	        // Existing entries are reused in order, and any extra frequency parameters cause new
	        // entries to be appended. For example, 2 entries and 3 packed frequencies give two
	        // reused entries and one added. Entries beyond the packed count are left as they are.
	        var indexes = package.Parameters.IndicesOf ("Measurement.Secondary.Frequency");
	        for (var i = 0; i < indexes.Length; i++)
	        {
	            CmuFrequencyScript cfs = null;
	            if (i < base.Sequence.Count)
	            {
	                cfs = this.Sequence[i];
	            }
	            else
	            {
	                cfs = (CmuFrequencyScript) this.Sequence.Add ();
	            }

	            var cfp = package.Parameters[indexes[i]];
	            // Each entry unpacks from the index stored on the packed parameter, which need not
	            // equal i.
	            cfs.Unpack (package, cfp.Index);
	        }
	    }

	    private void EvaluateACLevelScript (IScriptContext context)
		{
			if (null == this.acLevelScript)
			{
				return;
			}

			try
			{
				// Assigning through base keeps acLevelScript so that Evaluate can run it again.
				base.ACLevel = context.EvaluateAsNumeric (acLevelScript);
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}
	}
}
