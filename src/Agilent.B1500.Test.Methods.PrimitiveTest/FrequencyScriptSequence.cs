/*
 * Frequency sequence whose elements are CmuFrequencyScript objects, so each frequency can carry a
 * script. Add and Insert create new script elements and pass them to the base sequence. The
 * indexers and SequenceIO cast the base contents back to the script type, and the explicit
 * interface members go to these typed versions. Clone goes through the protected copy constructor,
 * so the clone is also a FrequencyScriptSequence.
 */
using System.Xml.Serialization;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("FrequencyScriptSequence", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class FrequencyScriptSequence : FrequencySetupSequence, IFrequencyScriptSequence
	{
		public FrequencyScriptSequence()
		{
		}

		public FrequencyScriptSequence(CmuFrequencySetup[] setups) : base(setups)
		{
		}

		protected FrequencyScriptSequence(FrequencyScriptSequence x) : base(x)
		{
		}

		/// <summary>
		/// Hides the base SequenceIO so that serialization sees script-typed elements.
		/// </summary>
		public new CmuFrequencyScript[] SequenceIO
		{
			get
			{
				return (CmuFrequencyScript[])base.SequenceIO;
			}
			set
			{
				base.SequenceIO = value;
			}
		}
		#region ICloneable のメンバー
		public override object Clone()
		{
			return new FrequencyScriptSequence(this);
		}
		#endregion

		/// <summary>
		/// Creates a new script element, inserts it at index and returns it for the caller to fill
		/// in.
		/// </summary>
		public new CmuFrequencyScript Insert(int index)
		{
			CmuFrequencyScript f = new CmuFrequencyScript();
			if (f != null)
			{
				base.Insert(index, f);
			}
			return f;
		}


		#region IFrequencyScriptSequence のメンバー

		ICmuFrequencyScript IFrequencyScriptSequence.Add()
		{
			return (ICmuFrequencyScript)this.Add();
		}

		/// <summary>
		/// Overrides the base Add so that even callers using the base type get a script element.
		/// </summary>
		public override ICmuFrequencySetup Add()
		{
			CmuFrequencyScript f = new CmuFrequencyScript();
			if (f != null)
			{
				base.Add(f);
			}
			return f;
		}

		ICmuFrequencyScript IFrequencyScriptSequence.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		/// <summary>
		/// The cast relies on the stored element being a CmuFrequencyScript.
		/// </summary>
		public new CmuFrequencyScript this[int index]
		{
			get
			{
				return (CmuFrequencyScript)base[index];
			}
		}
		#endregion
	}
}
