namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using System;

	using System.Xml.Serialization;

	using Service = System.Runtime.InteropServices;

	using LanguageSpecific = Agilent.B1500.Library;

	using Reflection = Agilent.B1500.Library;
	using LanguageAbstract = Agilent.B1500;

	using Target = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using TargetFn = Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
	using TargetService = ServiceInterface;
	using TargetSpa = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using TargetResource = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
	using DataModels = Agilent.B1500.DataModels;
    using Agilent.B1500.Transport;

	/// <summary>
	/// Represents a sweep configuration that ties the controls for SMUs with respect to one-quadrant sweep measurements.
	/// </summary>
	[Service::Guid("E69BAC7F-1C20-4dc6-AC07-36A64911ADF2")]
	[XmlRoot("MultiChannelIvSweepScriptFunction", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	[Reflection::FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Agilent.B1500.Library.ServiceInterface.PrivateProfile), ModificationControl = false)]
	public class MultiChannelIvSweepScriptFunction : TargetFn.MultiChannelIvSweepSetupFunctionBase, TargetService.IMultiChannelIvSweepScriptFunction
	{
		#region Construction / Destruction

		public static MultiChannelIvSweepScriptFunction CreateMinimum(Target.ISetupContext context)
		{
			LanguageSpecific.Throw.ForNull(context);
			return FabricateMinimum(context);
		}

		/// <summary>
		/// The parameterless constructor binds to the global setup context.
		/// </summary>
		public MultiChannelIvSweepScriptFunction()
			: this(Target.Setup.GlobalContext)
		{ }

		public MultiChannelIvSweepScriptFunction(Target.ISetupContext context)
			: base(context, new MultiChannelPortScript(), new MultiChannelIvSweepSourceScript(), new MultiChannelBiasScript(),
			new MultiChannelIvPulseScript(), new MultiChannelIvSweepMonitorScript(), new IvSweepTimingScript(),
			new AdcScript(), new WaitTimeScript(), new MultiChannelSpguScript(), new SelectorSemiconductorRelayScript())
		{ }

		protected MultiChannelIvSweepScriptFunction(MultiChannelIvSweepScriptFunction x)
			: base(x)
		{ }

		#endregion

		/// <summary>
		/// Gets or sets the chunk of the measurement configuration.
		/// </summary>
		/// <value>The chunk.</value>
		public MultiChannelIvSweepScriptFunction.Chunk ChunkIO
		{
			get
			{
				// Carries the members for XML serialization. Setting it replaces only the members
				// the chunk supplies.
				return GetChunk();
			}
			set
			{
				SetChunk(value);
			}
		}

		/// <summary>
		/// Gets the port setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelPortScript TargetService.IMultiChannelIvSweepScriptFunction.Port
		{
			get
			{
				return this.Port;
			}
		}

		/// <summary>
		/// Gets the port setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelPortScript Port
		{
			get
			{
				// The casts hold because the constructor installs these concrete types, and
				// SetChunk only assigns from the typed Chunk fields.
				return (MultiChannelPortScript)base.Port;
			}
		}

		/// <summary>
		/// Gets the sweep source setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelIvSweepSourceScript TargetService.IMultiChannelIvSweepScriptFunction.Sweep
		{
			get
			{
				return this.Sweep;
			}
		}

		/// <summary>
		/// Gets the sweep source setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelIvSweepSourceScript Sweep
		{
			get
			{
				return (MultiChannelIvSweepSourceScript)base.Sweep;
			}
		}

		/// <summary>
		/// Gets the bias setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelBiasScript TargetService.IMultiChannelIvSweepScriptFunction.Bias
		{
			get
			{
				return this.Bias;
			}
		}

		/// <summary>
		/// Gets the bias setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelBiasScript Bias
		{
			get
			{
				return (MultiChannelBiasScript)base.Bias;
			}
		}

		/// <summary>
		/// Gets the pulse setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelIvPulseScript TargetService.IMultiChannelIvSweepScriptFunction.Pulse
		{
			get
			{
				return this.Pulse;
			}
		}

		/// <summary>
		/// Gets the pulse setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelIvPulseScript Pulse
		{
			get
			{
				return (MultiChannelIvPulseScript)base.Pulse;
			}
		}

		/// <summary>
		/// Gets the monitor setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelIvSweepMonitorScript TargetService.IMultiChannelIvSweepScriptFunction.Monitor
		{
			get
			{
				return this.Monitor;
			}
		}

		/// <summary>
		/// Gets the monitor setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelIvSweepMonitorScript Monitor
		{
			get
			{
				return (MultiChannelIvSweepMonitorScript)base.Monitor;
			}
		}

		/// <summary>
		/// Gets the timing setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IIvSweepTimingScript TargetService.IMultiChannelIvSweepScriptFunction.Timing
		{
			get
			{
				return this.Timing;
			}
		}

		/// <summary>
		/// Gets the timing setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new IvSweepTimingScript Timing
		{
			get
			{
				return (IvSweepTimingScript)base.Timing;
			}
		}

		/// <summary>
		/// Gets the ADC setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IAdcScript TargetService.IMultiChannelIvSweepScriptFunction.Adc
		{
			get
			{
				return this.Adc;
			}
		}

		/// <summary>
		/// Gets the ADC setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new AdcScript Adc
		{
			get
			{
				return (AdcScript)base.Adc;
			}
		}

		/// <summary>
		/// Gets the wait time setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IWaitTimeScript TargetService.IMultiChannelIvSweepScriptFunction.Wait
		{
			get
			{
				return this.Wait;
			}
		}

		/// <summary>
		/// Gets the wait time setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new WaitTimeScript Wait
		{
			get
			{
				return (WaitTimeScript)base.Wait;
			}
		}

		/// <summary>
		/// Gets the selector relay setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.ISelectorSemiconductorRelayScript TargetService.IMultiChannelIvSweepScriptFunction.SelectorRelay
		{
			get
			{
				return this.SelectorRelay;
			}
		}

		/// <summary>
		/// Gets the selector relay setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new SelectorSemiconductorRelayScript SelectorRelay
		{
			get
			{
				return (SelectorSemiconductorRelayScript)base.SelectorRelay;
			}
		}

		/// <summary>
		/// Gets the SPGU setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		TargetService.IMultiChannelSpguScript TargetService.IMultiChannelIvSweepScriptFunction.Spgu
		{
			get
			{
				return this.Spgu;
			}
		}

		/// <summary>
		/// Gets the SPGU setting member of this measurement setup.
		/// </summary>
		[XmlIgnore]
		public new MultiChannelSpguScript Spgu
		{
			get
			{
				return (MultiChannelSpguScript)base.Spgu;
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Assigns a clone of this instance to a new instance.
		/// </summary>
		/// <returns>A clone of this specific instance.</returns>
		public override object Clone()
		{
			return new MultiChannelIvSweepScriptFunction(this);
		}

		#endregion

        #region ILanguageInterface Members

		/// <summary>
		/// Inspects this setup for faults.
		/// </summary>
		public void Inspect()
		{
		}

		/// <summary>
		/// Evaluates this instance.
		/// </summary>
		/// <param name="context">The context to put any parameters to.</param>
		public void Evaluate(LanguageAbstract.IScriptContext context)
		{
			LanguageSpecific.Throw.ForNull(context);

			this.Port.Evaluate(context);
			this.Sweep.Evaluate(context);
			this.Bias.Evaluate(context);
			this.Pulse.Evaluate(context);
			this.Monitor.Evaluate(context);

            this.Adc.Evaluate(context);
            this.Timing.Evaluate(context);
            this.Wait.Evaluate(context);
            this.SelectorRelay.Evaluate(context);
            this.Spgu.Evaluate(context);
		}

		/// <summary>
		/// Packs this object to the specified package.
		/// </summary>
		/// <param name="package">The pack the object to.</param>
		public void Pack(IParameterPack package)
		{
            this.Port.Pack(package);

            this.Sweep.Pack(package);
            this.Bias.Pack(package);
            this.Pulse.Pack(package);
            this.Monitor.Pack(package);
            this.Timing.Pack(package);
            this.Adc.Pack(package);
            this.Wait.Pack(package);
            this.Spgu.Pack(package);
            this.SelectorRelay.Pack(package);
		}


        /// <summary>
        /// Unpacks the specified package and assigns the parameters to this object.
        /// </summary>
        /// <param name="package">The existing package to unpack from.</param>
        public void Unpack(IParameterPack package)
        {
            this.Unpack(package, new TranslationSet());
        }

		/// <summary>
		/// Unpacks the specified package and assigns the parameters to this object.
		/// </summary>
		/// <param name="package">The existing package to unpack from.</param>
		/// <param name="translations">The translations to be applied to the package.</param>
		public void Unpack(IParameterPack package, TranslationSet translations)
		{
            // Only Port and Monitor receive the translations; every other member reads the package
            // unchanged.
            this.Port.Unpack(package, translations);

			this.Sweep.Unpack(package);
			this.Bias.Unpack(package);
			this.Pulse.Unpack(package);
			this.Monitor.Unpack(package, translations);
			this.Timing.Unpack(package);
			this.Adc.Unpack(package);
			this.Wait.Unpack(package);
            this.Spgu.Unpack(package);

            this.SelectorRelay.Unpack(package);
		}

		#endregion

		/// <summary>
		/// Gets the chunk of the measurement setup.
		/// </summary>
		/// <returns>The chunk.</returns>
		private MultiChannelIvSweepScriptFunction.Chunk GetChunk()
		{
			MultiChannelIvSweepScriptFunction.Chunk chunk = new MultiChannelIvSweepScriptFunction.Chunk();

			// The chunk references the same member objects rather than copies, so edits made
			// through it change this setup.
			chunk.Port = (MultiChannelPortScript)this.port;
			chunk.Sweep = (MultiChannelIvSweepSourceScript)this.sweep;
			chunk.Bias = (MultiChannelBiasScript)this.bias;
			chunk.Pulse = (MultiChannelIvPulseScript)this.pulse;
			chunk.Monitor = (MultiChannelIvSweepMonitorScript)this.monitor;
			chunk.Timing = (IvSweepTimingScript)this.timing;
			chunk.Adc = (AdcScript)this.adc;
			chunk.Wait = (WaitTimeScript)this.wait;
			chunk.Spgu = (MultiChannelSpguScript)this.spgu;
			chunk.SelectorRelay = (SelectorSemiconductorRelayScript)this.selectorRelay;
			
			return chunk;
		}

		/// <summary>
		/// Sets the chunk to the measurement setup.
		/// </summary>
		/// <param name="chunk">The chunk to set.</param>
		private void SetChunk(MultiChannelIvSweepScriptFunction.Chunk chunk)
		{
			LanguageSpecific.Throw.ForNull(chunk);

			// A null chunk member keeps the current member, so a partial chunk is accepted.
			if (chunk.Port != null)
			{
				this.port = chunk.Port;
			}

			if (chunk.Sweep != null)
			{
				this.sweep = chunk.Sweep;
			}

			if (chunk.Bias != null)
			{
				this.bias = chunk.Bias;
			}

			if (chunk.Pulse != null)
			{
				this.pulse = chunk.Pulse;
			}

			if (chunk.Monitor != null)
			{
				this.monitor = chunk.Monitor;
			}

			if (chunk.Timing != null)
			{
				this.timing = chunk.Timing;
			}

			if (chunk.Adc != null)
			{
				this.adc = chunk.Adc;
			}

			if (chunk.Wait != null)
			{
				this.wait = chunk.Wait;
			}

			if (chunk.Spgu != null)
			{
				// Bias is assigned earlier in this method, so a replaced SPGU is aligned with the
				// bias from the same chunk when one is given. Moving this block above the bias
				// step would align it with the old bias.
				this.spgu = chunk.Spgu;

				this.spgu.UpdateUnit(this.bias);

				this.spgu.Align(this.bias);
			}

			if (chunk.SelectorRelay != null)
			{
				this.selectorRelay = chunk.SelectorRelay;
			}

			// Runs on every call, so the trigger follows the current SPGU even when the chunk
			// carried none.
			this.spguTrigger.Associate(this.spgu);
		}

		private static MultiChannelIvSweepScriptFunction FabricateMinimum(Target.ISetupContext context)
		{
			// Only SMUs that pass the filter for
			// MultiChannelIvSweepSmuChannelAssignment.OpMode.Set are candidates. At most the first
			// four of them are used.
			TargetResource.SmuDescriptorSet descriptors = SmuOutputModeFilter.Filter(context.Configuration.Map.GetSmuDescriptors(), MultiChannelIvSweepSmuChannelAssignment.OpMode.Set);

			MultiChannelIvSweepScriptFunction instance = new MultiChannelIvSweepScriptFunction(context);

			// add a bias entry for an additional, optional force/sense channel
			if (descriptors.Count > 3)
			{
				TargetResource.SmuDescriptor descriptor = descriptors[3];

				// Ports are always inserted at position 0 while the channels are visited from
				// index 3 down to 0. With four descriptors the port sequence ends as d0, d1, d2,
				// d3, while the bias sequence, appended in visit order, ends as d3, d2, d1.
				instance.Port.Sequence.Insert(0, descriptor);

				// If Add returns an entry of another setup type, it is kept but not fabricated.
				Target.SmuIvBiasSetup item = instance.Bias.Sequence.Add(descriptor) as Target.SmuIvBiasSetup;

				if (item != null)
				{
					// The fourth channel biases in Common mode, while the channels at indices 1
					// and 2 bias in V mode below.
					SmuIvBiasSetupFabricator.FabricateForMultiChannel(item, TargetSpa.SmuOutputModeDescriptor.Common, descriptor.Qualifier.OutputModes);
				}
			}

			// add a bias entry for every additional, optional force channel starting with the last
			for (int i = 2; i >= 1; i--)
			{
				if (i < descriptors.Count)
				{
					TargetResource.SmuDescriptor descriptor = descriptors[i];

					instance.Port.Sequence.Insert(0, descriptor);

					Target.SmuIvBiasSetup item = instance.Bias.Sequence.Add(descriptor) as Target.SmuIvBiasSetup;

					if (item != null)
					{
						SmuIvBiasSetupFabricator.FabricateForMultiChannel(item, TargetSpa.SmuOutputModeDescriptor.V, descriptor.Qualifier.OutputModes);
					}
				}
			}

			if (descriptors.Count > 0)
			{
				// Descriptor 0 becomes the primary sweep source, in voltage mode when the unit
				// supports it.
				TargetResource.SmuDescriptor descriptor = descriptors[0];

				instance.Port.Sequence.Insert(0, descriptor);

				Target.SmuIvSweepRangeSetup range = instance.Sweep.Primary.Sequence.Add(descriptor);

				Fabricate(range, TargetSpa.SmuOutputModeDescriptor.V, descriptor.Qualifier.OutputModes);
			}

			if (descriptors.Count == 0)
			{
				// With no matching SMUs, a virtual descriptor still gives the setup a voltage
				// sweep source, so a minimum setup always has a primary sweep.
				TargetResource.SmuDescriptor descriptor = TargetResource.SmuDescriptor.CreateVirtual(1);

				instance.Port.Sequence.Insert(0, descriptor);

				Target.SmuIvSweepRangeSetup range = instance.Sweep.Primary.Sequence.Add(descriptor);

				range.Sweep = range.VSweep;
			}

			return instance;
		}

		private static void Fabricate(Target.SmuIvSweepRangeSetup setup, DataModels.IDescriptor mode, DataModels.IDescriptorSet modes)
		{
			Fabricate(setup, modes.Contains(mode) || modes.Count < 1 ? mode : modes[0]);
		}

		private static void Fabricate(Target.SmuIvSweepRangeSetup setup, DataModels.IDescriptor mode)
		{
			// Pulsed modes reuse the sweep of their DC counterpart with MultiChannelPulsed set.
			// Every other mode, including Common, falls to a non-pulsed voltage sweep.
			if (mode == TargetSpa.SmuOutputModeDescriptor.I)
			{
				setup.Sweep = setup.ISweep;
			}
			else if (mode == TargetSpa.SmuOutputModeDescriptor.IPulse)
			{
				setup.Sweep = setup.ISweep;
				setup.Sweep.MultiChannelPulsed = true;
			}
			else if (mode == TargetSpa.SmuOutputModeDescriptor.VPulse)
			{
				setup.Sweep = setup.VSweep;
				setup.Sweep.MultiChannelPulsed = true;
			}
			else
			{
				setup.Sweep = setup.VSweep;
			}
		}

		/// <summary>
		/// Describes a collection of functional setup items that are primarily utilized for testing purposes which
		/// all have public scope access.
		/// <see cref="Chunk"/>
		/// </summary>
		[XmlRoot("Chunk", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.MultiChannelIvSweepScriptFunction")]
		public class Chunk
		{
			/// <summary>
			/// Public fields so XmlSerializer can write them. A null field means SetChunk keeps the
			/// existing member.
			/// </summary>
			public MultiChannelPortScript Port;
			public MultiChannelIvSweepSourceScript Sweep;
			public MultiChannelBiasScript Bias;
			public MultiChannelIvPulseScript Pulse;
			public MultiChannelIvSweepMonitorScript Monitor;
			public IvSweepTimingScript Timing;
			public AdcScript Adc;
			public WaitTimeScript Wait;
			public MultiChannelSpguScript Spgu;
			public SelectorSemiconductorRelayScript SelectorRelay;
		}

        /// <summary>
        /// Represents a container for measurement setups such as its gathering members.
        /// </summary>
        /// <see cref="MultiChannelIvSweepScriptFunction"/>
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.MultiChannelIvSweepScriptFunction")]
        public  new class Binding : TargetFn.MultiChannelIvSweepSetupFunctionBase.Binding
        {
            #region Construction/Destruction

            public Binding()
            { }

            public Binding(MultiChannelIvSweepScriptFunction target)
                : base(target)
            { }

            protected Binding(Binding x)
                : base(x)
            { }

            #endregion

            public new MultiChannelIvSweepScriptFunction Bound
            {
                get
                {
                    // Throws InvalidCastException if the bound function is of another type.
                    return (MultiChannelIvSweepScriptFunction)base.Bound;
                }
            }

            /// <summary>
            /// Creates a new object that is a binding-attributed copy of the current object.
            /// </summary>
            /// <returns>The binding-attributed copy.</returns>
            public override TargetFn.MeasurementFunction.Binding Clone()
            {
                return new Binding(this);
            }
        }
	}
}
