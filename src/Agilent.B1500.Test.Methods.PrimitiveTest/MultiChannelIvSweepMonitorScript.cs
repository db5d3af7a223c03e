namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using System;
	using System.Xml.Serialization;

	using LanguageSpecific = Agilent.B1500.Library;

	using Target = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using TargetResource = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
	using TargetSpa = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using TargetService = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using LanguageAbstract = Agilent.B1500;
    using Agilent.B1500.Transport;

	/// <summary>
	/// Describes a configuration applied to an MultiChannel (MCSMU/MCSPGU/MCHPSPGU) monitor unit (a specialized SMU)
	/// that performs I/V measurements during arbitrary measurement sequences.
	/// </summary>
	[XmlRoot("MultiChannelIvSweepMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class MultiChannelIvSweepMonitorScript : Target.MultiChannelIvSweepMonitorSetup, TargetService.IMultiChannelIvSweepMonitorScript
	{
		#region Construction/Destruction

		/// <summary>
		/// Creates a new instance of a <see cref="MultiChannelIvSweepMonitorScript"/> object.
		/// </summary>
		public MultiChannelIvSweepMonitorScript()
			: base(new Target.NullSetupContext(), new MonitorScriptSequence())
		{ }

		/// <summary>
		/// Creates a new instance of a <see cref="MultiChannelIvSweepMonitorScript"/> object from another one.
		/// </summary>
		/// <param name="x">An instance of an object from which each member is copied.</param>
		protected MultiChannelIvSweepMonitorScript(MultiChannelIvSweepMonitorScript x)
			: base(x)
		{ }

		#endregion

		/// <summary>
		/// Gets or sets the parameter for measurement unit?
		/// </summary>
		[XmlIgnore]
		public override Target.ChannelUnitMonitorSetup[] SetupSequenceIO
		{
			get
			{
				// Hidden from XML and inert, so the sequence is serialized only through
				// ScriptSequenceIO with SmuIvMonitorScript items. Reading this property always
				// yields null, and writes are dropped.
				return null;
			}
			set
			{ }
		}

		/// <summary>
		/// Gets or sets the parameter for measurement unit?
		/// </summary>
		[XmlArrayItem(typeof(SmuIvMonitorScript))]
		public virtual Target.ChannelUnitMonitorSetup[] ScriptSequenceIO
		{
			get
			{
				// Forwards to the base storage that the SetupSequenceIO override no longer
				// exposes.
				return base.SetupSequenceIO;
			}
			set
			{
				base.SetupSequenceIO = value;
			}
		}

		/// <summary>
		/// Gets the sequence of measurement units.
		/// </summary>
		[XmlIgnore]
		TargetService.IMonitorScriptSequence TargetService.IMultiChannelSmuMonitorScript.Sequence
		{
			get
			{
				// Throws InvalidCastException if the base sequence does not implement
				// IMonitorScriptSequence.
				return (TargetService.IMonitorScriptSequence)base.Sequence;
			}
		}

		#region IMultiChannelIvSweepMonitorSetup Members

		/// <summary>
		/// Assigns a clone of this instance to a new instance.
		/// </summary>
		/// <returns>A clone of this specific instance.</returns>
		public override object Clone()
		{
			return new MultiChannelIvSweepMonitorScript(this);
		}

		#endregion

		#region ILanguageInterface Members

		/// <summary>
		/// Evaluates each scriptable monitor unit of this instance.
		/// </summary>
		/// <param name="context">The context to put any parameters to.</param>
		public void Evaluate(LanguageAbstract.IScriptContext context)
		{
			LanguageSpecific.Throw.ForNull(context);

			for (int i = 0; i < this.Sequence.Count; i++)
			{
				// Entries that are not scripts are skipped.
				LanguageAbstract.IScript item = this.Sequence[i] as LanguageAbstract.IScript;

				if (item != null)
				{
					item.Evaluate(context);
				}
			}
		}

		/// <summary>
		/// Packs this object to the specified package.
		/// </summary>
		/// <param name="package">The pack the object to.</param>
		public void Pack(IParameterPack package)
		{
			for (int i = 0; i < this.Sequence.Count; i++)
			{
				SmuIvMonitorScript item = this.Sequence[i] as SmuIvMonitorScript;

				// The unit is written under the entry's sequence position, the same index the
				// entry packs its own parameters with. Non-SMU entries leave gaps in the indices.
				if (item != null)
				{
					package.AddParameter("Measurement.Monitor.Unit", i, item.SmuDscr.ToString());
					item.Pack(package, i);
				}
			}
		}

		public void Unpack(IParameterPack package)
		{
			Unpack(package, new TranslationSet());
		}

		/// <summary>
		/// Unpacks the specified package and assigns the parameters to this object.
		/// </summary>
		/// <param name="package">The existing package to unpack from.</param>
		/// <param name="translations">The translations to be applied to the package.</param>
		public void Unpack(IParameterPack package, TranslationSet translations)
		{
			int[] indices = package.Parameters.IndicesOf("Measurement.Monitor.Unit");
			// Packed units beyond the current sequence length are ignored.
			int count = Math.Min(indices.Length, this.Sequence.Count);

			for (int index = 0; index < count; index++)
			{
				Parameter item = package.Parameters[indices[index]];

				// item.Index is the packed position; positions outside the current sequence are
				// skipped.
				if (item.Index < this.Sequence.Count)
				{
					string authString = null;

					item.GetValue(ref authString);

					TargetResource.SmuDescriptor descriptor = null;
					// The authored unit text is translated before parsing, so a package written
					// for other units resolves to this setup's units.
					string prodString = translations["Measurement.Monitor.Unit"].Translate(authString);

					try
					{
						descriptor = TargetResource.SmuDescriptor.Parse(prodString);
					}
					catch (ArgumentException)
					{
						// Text that does not parse becomes a virtual descriptor, so it can still
						// be matched by IndexOf below.
						descriptor = TargetResource.SmuDescriptor.CreateVirtual(prodString);
					}

					// Sweep descriptors are NOT ID-unique, but since there can only 
					// be one sweep SMU inside a definition it shouldn't matter
					int storade = this.Sequence.IndexOf(descriptor);

					// A unit with no matching entry is ignored. Otherwise the entry is moved to
					// the packed position, so its own parameters are read from that same index.
					if (storade >= 0)
					{
						this.Sequence.Move(storade, item.Index);
						SmuIvMonitorScript smu = this.Sequence[item.Index] as SmuIvMonitorScript;

						smu.Unpack(package, item.Index);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Creates an empty sequence of monitor units.
		/// </summary>
		/// <param name="setups">The setups to fill in ... this parameter can safely be ignored.</param>
		/// <returns>The created target unit monitor sequence.</returns>
		protected override Target.MonitorSetupSequence CreateSequence(Target.ChannelUnitMonitorSetup[] setups)
		{
			return new MonitorScriptSequence(setups);
		}
	}
}
