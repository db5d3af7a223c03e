/*
 * Holds the settings of a sampling stop condition: enable flag, enable delay, monitored datum
 * name, threshold, comparison event and event count. Each setting has a literal value and an
 * optional script string, and a non-null script takes precedence. Typed properties validate their
 * input and clear the script, while the IO and Script properties are raw slots for XML
 * serialization. Pack and Unpack move every setting to and from a parameter package, and Evaluate
 * resolves the scripts against a context and writes the results into the literals. Create reads
 * only the literals when it builds the stop-condition tree, so scripted values reach it only after
 * Evaluate.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	using System;
	using System.Xml.Serialization;

	using Agilent.B1500.DataModels;
	using Agilent.B1500.InterOpModels;
	using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
	using Agilent.B1500.Test.Methods.ServiceInterface;
	using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
	using Agilent.B1500.Scripting;
	using Agilent.B1500.Transport;


	[XmlRoot("IvtSamplingStopConditionScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class IvtSamplingStopConditionScript : AutoMarshalByRefObject, IIvtSamplingStopConditionScript
	{
		/// <summary>
		/// Supplies the datum names a monitored name may take; it defaults to an empty set until
		/// SetNamesGetter installs a real source.
		/// </summary>
		public delegate DatumDescriptorSet NamesGettingMethod();
		/// <summary>
		/// Returns the parsed expression behind a monitored datum, or null; TryParseMonitoringData
		/// checks the rank and value type of any non-null result.
		/// </summary>
		public delegate Expression TryParseOperationMacroMethod(IDatumDescriptor datum);

		/// <summary>
		/// Maps the ENABLE and DISABLE descriptors to and from bool; a descriptor outside Set
		/// raises ArgumentException, which SetEnable turns into an out-of-options exception.
		/// </summary>
		public class EnableMode
		{
			public static readonly IDescriptor Enable;
			public static readonly IDescriptor Disable;
			public static readonly IDescriptorSet Set;

			/// <summary>
			/// The assignments happen inside Add, so the public fields and Set hold the same
			/// descriptor instances that Convert compares against.
			/// </summary>
			static EnableMode()
			{
				DescriptorSet set = new DescriptorSet();
				set.Add(Enable = new Descriptor("ENABLE"));
				set.Add(Disable = new Descriptor("DISABLE"));
				Set = set;
			}

			public static bool Convert(IDescriptor value)
			{
				if ( Enable.Equals(value) )
					return true;
				else
				if ( Disable.Equals(value) )
					return false;
				else
					throw new ArgumentException();
			}

			public static IDescriptor Convert(bool value)
			{
				if ( value == false )
					return Disable;
				else
					return Enable;
			}
		}//class EnableMode

		/// <summary>
		/// Looks up the four comparison providers by description; the array order fixes the order
		/// of Descriptions, so "Val &gt; Th" is first and becomes the default event.
		/// </summary>
		private class EventProviderSet
		{

			private EventProvider[] providers = new EventProvider[]
			{
				new DatumGreaterStopConditionEventProvider(),
				new DatumLessStopConditionEventProvider(),
				new DatumAbsoluteGreaterStopConditionEventProvider(),
				new DatumAbsoluteLessStopConditionEventProvider()
			};

			private DescriptorSet descriptions;

			public EventProviderSet()
			{
				descriptions = new DescriptorSet();
				foreach (EventProvider provider in providers)
					descriptions.Add(provider.Description);
			}

			/// <summary>
			/// Linear search by Equals; an unknown description throws ArgumentException carrying
			/// its name, which Create lets propagate.
			/// </summary>
			public EventProvider this[IDescriptor description]
			{
				get
				{
					foreach (EventProvider provider in providers)
						if (provider.Description.Equals(description) )
							return provider;

					throw new ArgumentException(description.Name);
				}
			}

			public IDescriptorSet Descriptions
			{
				get {return descriptions;}
			}
		}//class EventProviderSet

		/// <summary>
		/// Pairs an event description with a factory that builds the comparison condition from the
		/// script's current name and threshold.
		/// </summary>
		private abstract class EventProvider
		{
			protected IDescriptor description;

			public IDescriptor Description
			{
				get {return description;}
			}

			public abstract IStopCondition Create(IvtSamplingStopConditionScript script);
		}//class EventProvider

		private class DatumLessStopConditionEventProvider : EventProvider
		{
			public DatumLessStopConditionEventProvider()
			{
				description = new Descriptor("Val < Th");
			}

			#region EventProvider Members

			public override IStopCondition Create(IvtSamplingStopConditionScript script)
			{
				// GetName falls back to a fresh DatumDescriptor when the name is not in the names
				// set, so this still builds a condition for an unlisted name.
				return DatumStopCondition.CreateDatumLessStopCondition(script.GetName(), script.Threshold);
			}

			#endregion
		}//class DatumLessStopConditionEventProvider

		private class DatumGreaterStopConditionEventProvider : EventProvider
		{
			public DatumGreaterStopConditionEventProvider()
			{
				description = new Descriptor("Val > Th");
			}

			#region EventProvider Members

			public override IStopCondition Create(IvtSamplingStopConditionScript script)
			{
				return DatumStopCondition.CreateDatumGreaterStopCondition(script.GetName(), script.Threshold);
			}

			#endregion
		}//class DatumGreaterStopConditionEventProvider

		private class DatumAbsoluteLessStopConditionEventProvider : EventProvider
		{
			public DatumAbsoluteLessStopConditionEventProvider()
			{
				description = new Descriptor("|Val| < |Th|");
			}

			#region EventProvider Members

			public override IStopCondition Create(IvtSamplingStopConditionScript script)
			{
				return DatumStopCondition.CreateDatumAbsoluteLessStopCondition(script.GetName(), script.Threshold);
			}

			#endregion
		}//class DatumAbsoluteLessStopConditionEventProvider

		private class DatumAbsoluteGreaterStopConditionEventProvider : EventProvider
		{
			public DatumAbsoluteGreaterStopConditionEventProvider()
			{
				description = new Descriptor("|Val| > |Th|");
			}

			#region EventProvider Members

			public override IStopCondition Create(IvtSamplingStopConditionScript script)
			{
				return DatumStopCondition.CreateDatumAbsoluteGreaterStopCondition(script.GetName(), script.Threshold);
			}
			#endregion
		}//class DatumAbsoluteGreaterStopConditionEventProvider

		/// <summary>
		/// Defaults are disabled, zero delay, empty name, zero threshold and a count of 1, with no
		/// scripts.
		/// </summary>
		public IvtSamplingStopConditionScript()
		{
			this.enable = false;
			this.enableScript = null;

			this.enableDelay = 0.0;
			this.enableDelayScript = null;

			this.name = String.Empty;
			this.nameScript = null;

			this.threshold = 0.0;
			this.thresholdScript = null;

			this.eventName = String.Empty;
			this.eventNameScript = null;

			this.eventCount = 1;
			this.eventCountScript = null;

			this.eventProviders = new EventProviderSet();
			// eventName can only take the first provider's description once the provider set
			// exists, which overwrites the empty value assigned above.
			this.eventName = (eventProviders.Descriptions.Count > 0) ? eventProviders.Descriptions[0].Name : String.Empty;

			// Fallback delegates let validation and Evaluate run without injection: the macro
			// parser returns null, so nothing is checked, and the names set is empty.
			this.tryParseOperationMacro = new TryParseOperationMacroMethod(Fallback);
			this.getNames = new NamesGettingMethod(Fallback);
		}
		
		/// <summary>
		/// Copies values and scripts but rebuilds the providers and resets both delegates to the
		/// fallbacks, so a clone needs SetNamesGetter and SetParseOperationMacroTrier again before
		/// it sees any names.
		/// </summary>
		protected IvtSamplingStopConditionScript(IvtSamplingStopConditionScript x)
		{
			enable = x.enable;
			enableScript = x.enableScript;
                        
			enableDelay = x.enableDelay;
			enableDelayScript = x.enableDelayScript;
                        
			name = x.name;
			nameScript = x.nameScript;
                        
			threshold = x.threshold;
			thresholdScript = x.thresholdScript;
                        
			eventName = x.eventName;
			eventNameScript = x.eventNameScript;
                        
			eventCount = x.eventCount;
			eventCountScript = x.eventCountScript;
	
			eventProviders = new EventProviderSet();
			tryParseOperationMacro = new TryParseOperationMacroMethod(Fallback);
			getNames = new NamesGettingMethod(Fallback);
		}

		/// <summary>
		/// True when a script is present even if the literal flag is false, so Evaluate still runs
		/// to resolve that script.
		/// </summary>
		[XmlIgnore]
		public bool Enabled
		{
			get { return GetEnabled(); }
		}

		[XmlIgnore]
		public IDescriptor Enable
		{
			get { return GetEnable(); }
			// Assigning a typed value validates it and drops the script, making the literal
			// authoritative; the other typed setters follow the same pattern.
			set
			{
				Throw.ForNull(value);

				SetEnable(value);
				this.enableScript = null;
			}
		}

		/// <summary>
		/// Raw field access for serialization with no validation; the script is left as it is.
		/// </summary>
		public bool EnableIO
		{
			get { return this.enable; }
			set { this.enable = value; }
		}

		public string EnableScript
		{
			get { return this.enableScript; }
			set { this.enableScript = value; }
		}

		[XmlIgnore]
		public IDescriptorSet Enables
		{
			get { return EnableMode.Set; }
		}

		/// <summary>
		/// Stored as an absolute value, so -0.5 is kept as 0.5.
		/// </summary>
		[XmlIgnore]
		public IQualifiedDouble EnableDelay
		{
			get { return GetEnableDelay(); }
			set
			{
				Throw.ForNull(value);

				SetEnableDelay(value);
				this.enableDelayScript = null;
			}
		}

		public double EnableDelayIO
		{
			get { return this.enableDelay; }
			set { this.enableDelay = value; }
		}

		public string EnableDelayScript
		{
			get { return this.enableDelayScript; }
			set { this.enableDelayScript = value; }
		}

		[XmlIgnore]
		public IQualifiedDouble[] EnableDelays
		{
			get { return typicalEnableDelay; }
		}

		/// <summary>
		/// The getter returns this shared static array itself, so changing its elements affects
		/// every instance.
		/// </summary>
		private static readonly IQualifiedDouble[] typicalEnableDelay =
		{
			new FullScaleQualifiedDouble(0.1),
			new FullScaleQualifiedDouble(0.2),
			new FullScaleQualifiedDouble(0.5),
			new FullScaleQualifiedDouble(1.0),
			new FullScaleQualifiedDouble(2.0),
			new FullScaleQualifiedDouble(5.0),
			new FullScaleQualifiedDouble(10.0)
		};

		/// <summary>
		/// The getter returns the matching descriptor from Names, or a new descriptor built from
		/// the raw string; the setter throws an out-of-options exception for a name not found in
		/// Names.
		/// </summary>
		[XmlIgnore]
		public IDescriptor Name
		{
			get { return GetName(); }
			set
			{
				Throw.ForNull(value);

				SetName(value);
				this.nameScript = null;
			}
		}

		public string NameIO
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public string NameScript
		{
			get { return this.nameScript; }
			set { this.nameScript = value; }
		}

		[XmlIgnore]
		public IDescriptorSet Names
		{
			// The delegate is called on every access, so the set reflects its source at that
			// moment.
			get { return getNames(); }
		}

		[XmlIgnore]
		public IQualifiedDouble Threshold
		{
			get { return GetThreshold(); }
			set
			{
				Throw.ForNull(value);

				SetThreshold(value);
				this.thresholdScript = null;
			}
		}

		public double ThresholdIO
		{
			get { return this.threshold; }
			set { this.threshold = value; }
		}

		public string ThresholdScript
		{
			get { return this.thresholdScript; }
			set { this.thresholdScript = value; }
		}

		[XmlIgnore]
		public PhysicalUnit Unit
		{
			// None when the name is scripted or has no matching DatumDescriptor.
			get { return GetUnit(); }
		}

		[XmlIgnore]
		public IDescriptor Event
		{
			get { return GetEvent(); }
			// Throws when the name is not one of the four provider descriptions.
			set
			{
				Throw.ForNull(value);

				SetEvent(value);
				this.eventNameScript = null;
			}
		}

		public string EventIO
		{
			get { return this.eventName; }
			set { this.eventName = value; }
		}

		public string EventScript
		{
			get { return this.eventNameScript; }
			set { this.eventNameScript = value; }
		}

		[XmlIgnore]
		public IDescriptorSet Events
		{
			get { return this.eventProviders.Descriptions; }
		}

		/// <summary>
		/// The setter clips through ClipEventCount, so 2.6 becomes 3, -4 becomes 4 and 0 becomes 1.
		/// </summary>
		[XmlIgnore]
		public IQualifiedDouble EventCount
		{
			get { return GetEventCount(); }
			set
			{
				Throw.ForNull(value);

				SetEventCount(value);
				this.eventCountScript = null;
			}
		}

		/// <summary>
		/// Raw and unclipped; Inspect, Create and Pack clip the value when they read it.
		/// </summary>
		public int EventCountIO
		{
			get { return this.eventCount; }
			set { this.eventCount = value; }
		}

		public string EventCountScript
		{
			get { return this.eventCountScript; }
			set { this.eventCountScript = value; }
		}

		[XmlIgnore]
		public IQualifiedDouble[] EventCounts
		{
			get { return typicalEventCounts; }
		}

		private static readonly IQualifiedDouble[] typicalEventCounts =
		{
			new FullScaleQualifiedDouble(1.0),
			new FullScaleQualifiedDouble(2.0),
			new FullScaleQualifiedDouble(5.0),
			new FullScaleQualifiedDouble(10.0),
			new FullScaleQualifiedDouble(20.0),
			new FullScaleQualifiedDouble(50.0),
			new FullScaleQualifiedDouble(100.0)
		};

		public void SetParseOperationMacroTrier(TryParseOperationMacroMethod method)
		{
			Throw.ForNull(method);

			this.tryParseOperationMacro = method;
		}

		public void SetNamesGetter(NamesGettingMethod method)
		{
			Throw.ForNull(method);

			this.getNames = method;
		}

		/// <summary>
		/// A disabled literal flag yields FalseStopCondition even when an enable script is present.
		/// Otherwise the root group starts with a sample-count condition that setup derives from
		/// the enable delay. It then adds an Or of a NaN check on the datum and a group holding the
		/// chosen comparison plus the clipped event count.
		/// </summary>
		public IStopCondition Create(SmuSamplingSetup setup)
		{
			if ( this.enable == false )
				return new FalseStopCondition();
			else
			{
				StopConditionGroup operatorGroup = new StopConditionGroup(new EventStopCondition(setup.GetSampleCount(this.GetEnableDelay())));

				// The indexer throws ArgumentException if eventName was set raw through EventIO to
				// something outside the four descriptions.
				StopConditionGroup eventGroup = new StopConditionGroup(eventProviders[this.GetEvent()].Create(this));
				eventGroup.Add(new EventStopCondition(ClipEventCount(this.GetEventCount().Value)));

				operatorGroup.Add(new OrStopCondition(new NanStopCondition(this.GetName()), eventGroup));

				return operatorGroup;
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Goes through the copy constructor, so the clone's delegates are back to the fallbacks.
		/// </summary>
		public object Clone()
		{
			return new IvtSamplingStopConditionScript(this);
		}

		#endregion

		/// <summary>
		/// Returns early when the literal flag is off, the name is scripted or the name is empty,
		/// so a null collection passes unchecked in those cases. Otherwise it adds the matching
		/// DatumDescriptor once and never duplicates it.
		/// </summary>
		public void CollectData(DatumDescriptorSet collection)
		{
			if ( this.enable == false || this.nameScript != null || this.name == string.Empty )
				return;

			Throw.ForNull(collection);

			IDescriptor d;

			if ( ( d = DescriptorFinder.Find(name, this.getNames())) is DatumDescriptor)
			{
				DatumDescriptor datum = (DatumDescriptor) d;

				if ( collection.Contains(datum) == false )
					collection.Add(datum);
			}
		}

		#region IScript Members

		/// <summary>
		/// Skips all work unless the condition is enabled or has an enable script. The name is
		/// first tried as a plain name before it is evaluated as an expression. Inspect then
		/// renormalises the literals, and the monitoring check comes last because it needs the
		/// final name. Scripts other than a resolved name remain set, so they are evaluated again
		/// on the next call.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			if ( this.GetEnabled() == false )
				return;

			Throw.ForNull(context);

			this.EvaluateEnableScript(context);
			this.EvaluateEnableDelayScript(context);
			this.TryResolveNameScript();
			this.EvaluateNameScript(context);
			this.EvaluateThresholdScript(context);
			this.EvaluateEventScript(context);
			this.EvaluateEventCountScript(context);

			this.Inspect();

			this.TryParseMonitoringData();
		}

		#endregion

		#region IPackable Members

		/// <summary>
		/// For each of the six keys it writes the script string if present, otherwise the typed
		/// value; the event count is clipped before it is written.
		/// </summary>
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);

			if (EnableScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Enabled", 0, EnableScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Enabled", 0, Enabled);
			}
			if (EnableDelayScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.EnableDelay", 0, EnableDelayScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.EnableDelay", 0, EnableDelay.Value);
			}
			if (NameScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Name", 0, NameScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Name", 0, Name.Name);
			}
			if (ThresholdScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Threshold", 0, ThresholdScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Threshold", 0, Threshold.Value);
			}
			if (EventScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Event", 0, EventScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.Event", 0, Event.Name);
			}
			if (EventCountScript != null)
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.EventCount", 0, EventCountScript);
			}
			else
			{
				package.AddParameter(@"Measurement.Sampling.StopCondition.EventCount", 0, ClipEventCount(EventCount.Value));
			}

		}

		/// <summary>
		/// Every key is optional. Enable, delay, threshold and count are first read as strings, and
		/// a non-null string becomes the script. Name and event are read as strings and tried as
		/// literals, and an out-of-options exception turns them into scripts instead. Literal
		/// assignment clears any script, so Name validation depends on the names getter being
		/// installed before Unpack.
		/// </summary>
		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);

			Parameter parameter;

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.Enabled"]) != null )
			{
				string script = null;
				parameter.GetValue(ref script);
				if (script != null)
				{
					EnableScript = script;
				}
				else
				{
					// The current value is passed by reference as the starting value for GetValue.
					bool enableG = Enabled;
					parameter.GetValue(ref enableG);
					Enable = EnableMode.Convert(enableG);
				}
			}

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.EnableDelay"]) != null )
			{
				string script = null;
				parameter.GetValue(ref script);
				if (script != null)
				{
					EnableDelayScript = script;
				}
				else
				{
					double enableDelayG = EnableDelay.Value;
					parameter.GetValue(ref enableDelayG);
					EnableDelay = new FullScaleQualifiedDouble(enableDelayG);
				}
			}

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.Name"]) != null )
			{
				string nameG = Name.Name;
				parameter.GetValue(ref nameG);
				try
				{
					Name = new DatumDescriptor(nameG);
				}
				catch (IvtSamplingStopConditionNameOutOfOptionsException)
				{
					// The name literal keeps its previous value here; only the script is set.
					NameScript = nameG;
				}
			}

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.Threshold"]) != null )
			{
				string script = null;
				parameter.GetValue(ref script);
				if (script != null)
				{
					ThresholdScript = script;
				}
				else
				{
					double thresholdG = Threshold.Value;
					parameter.GetValue(ref thresholdG);
					Threshold = new FullScaleQualifiedDouble(thresholdG);
				}
			}

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.Event"]) != null )
			{
				string eventG = Event.Name;
				parameter.GetValue(ref eventG);
				try
				{
					Event = new Descriptor(eventG);
				}
				catch (IvtSamplingStopConditionEventOutOfOptionsException)
				{
					EventScript = eventG;
				}
			}

			if ( (parameter = package.Parameters[@"Measurement.Sampling.StopCondition.EventCount"]) != null )
			{
				string script = null;
				parameter.GetValue(ref script);
				if (script != null)
				{
					EventCountScript = script;
				}
				else
				{
					// Starts from the clipped current count; the value read back is clipped again
					// by the EventCount setter.
					int eventCountG = ClipEventCount(EventCount.Value);
					parameter.GetValue(ref eventCountG);
					EventCount = new FullScaleQualifiedDouble(eventCountG);
				}
			}
		}

		#endregion

		#region Inernal Access Interface

		private bool GetEnabled()
		{
			// A script counts as enabled regardless of the literal flag.
			return (enableScript != null) || (enable == true);
		}

		private IDescriptor GetEnable()
		{
			return EnableMode.Convert(this.enable);
		}

		private void SetEnable(IDescriptor value)
		{
			try
			{
				this.enable = EnableMode.Convert(value);
			}
			catch (ArgumentException)
			{
				// Replaces the ArgumentException from Convert with an exception that lists the
				// valid options.
				throw new IvtSamplingStopConditionEnableModeOutOfOptionsException(value, EnableMode.Set);
			}
		}

		private IQualifiedDouble GetEnableDelay()
		{
			return CreateEnableDelay(this.enableDelay);
		}

		private void SetEnableDelay(IQualifiedDouble value)
		{
			this.enableDelay = CreateEnableDelay(value.Value).Value;
		}

		/// <summary>
		/// Returns the descriptor found in the names set so that its unit is kept; otherwise it
		/// returns a bare descriptor for the raw string without validating it.
		/// </summary>
		private IDatumDescriptor GetName()
		{
			DatumDescriptor datum = DescriptorFinder.Find(name, this.getNames()) as DatumDescriptor;
			return (datum != null) ? datum : new DatumDescriptor(name);
		}

		private void SetName(IDescriptor value)
		{
			this.name = VerifyName(value.Name);
		}

		private IQualifiedDouble GetThreshold()
		{
			return CreateThreshold(this.threshold);
		}

		private void SetThreshold(IQualifiedDouble value)
		{
			this.threshold = CreateThreshold(value.Value).Value;
		}

		private PhysicalUnit GetUnit()
		{
			if ( this.nameScript != null )
				return PhysicalUnit.None;
			else
			{
				DatumDescriptor datum = DescriptorFinder.Find(name, this.getNames()) as DatumDescriptor;
				return (datum != null) ? datum.Unit : PhysicalUnit.None;
			}
		}

		private IDescriptor GetEvent()
		{
			return new Descriptor(eventName);
		}

		private void SetEvent(IDescriptor value)
		{
			this.eventName = VerifyEvent(value.Name);
		}

		private IQualifiedDouble GetEventCount()
		{
			return CreateEventCount(eventCount);
		}

		private void SetEventCount(IQualifiedDouble value)
		{
			this.eventCount = ClipEventCount(value.Value);
		}

		/// <summary>
		/// The script must evaluate to a string that resolves to ENABLE or DISABLE; an unresolved
		/// value becomes an out-of-options exception, and other exceptions propagate unchanged.
		/// </summary>
		private void EvaluateEnableScript(IScriptContext context)
		{
			if ( this.enableScript == null )
				return;

			try
			{
				this.SetEnable(DescriptorResolver.Resolve(context.EvaluateAsString(this.enableScript), EnableMode.Set));
            }
			catch (NonStringScriptException)
			{
				throw;
			}
			catch (UnresolvedDescriptorException e)
			{
				throw new IvtSamplingStopConditionEnableModeOutOfOptionsException(e.Value, EnableMode.Set);
			}
		}

		private void EvaluateEnableDelayScript(IScriptContext context)
		{
			if ( this.enableDelayScript == null )
				return;

			try
			{
				// SetEnableDelay stores the absolute value of the numeric result.
				this.SetEnableDelay(context.EvaluateAsNumeric(this.enableDelayScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		/// <summary>
		/// Treats the script text itself as a name; on success the script is removed permanently,
		/// and an unresolved name is ignored so that EvaluateNameScript then evaluates it as an
		/// expression.
		/// </summary>
		private void TryResolveNameScript()
		{
			if ( this.nameScript == null )
				return;

			try
			{
				this.SetName(DescriptorResolver.Resolve(this.nameScript, this.getNames()));
				this.nameScript = null;
			}
			catch (UnresolvedDescriptorException)
			{
			}
		}

		private void EvaluateNameScript(IScriptContext context)
		{
			if ( this.nameScript == null )
				return;

			try
			{
				// The evaluated string must resolve against the names set; otherwise an exception
				// lists those names.
				this.SetName(DescriptorResolver.Resolve(context.EvaluateAsString(this.nameScript), this.getNames()));
			}
			catch (NonStringScriptException)
			{
				throw;
			}
			catch (UnresolvedDescriptorException e)
			{
				throw new IvtSamplingStopConditionNameOutOfOptionsException(e.Value, this.getNames());
			}
		}

		private void EvaluateThresholdScript(IScriptContext context)
		{
			if ( this.thresholdScript == null )
				return;

			try
			{
				SetThreshold(context.EvaluateAsNumeric(this.thresholdScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		private void EvaluateEventScript(IScriptContext context)
		{
			if ( this.eventNameScript == null )
				return;

			try
			{
				// The result must match one of the four provider descriptions, or an exception
				// listing them is thrown.
				this.SetEvent(DescriptorResolver.Resolve(context.EvaluateAsString(this.eventNameScript), this.eventProviders.Descriptions));
			}
			catch (NonStringScriptException)
			{
				throw;
			}
			catch ( UnresolvedDescriptorException e )
			{
				throw new IvtSamplingStopConditionEventOutOfOptionsException(e.Value, this.eventProviders.Descriptions);
			}
		}

		private void EvaluateEventCountScript(IScriptContext context)
		{
			if ( this.eventCountScript == null )
				return;
			
			try
			{
				// The numeric result is clipped, so 0.3 is stored as 1.
				SetEventCount(context.EvaluateAsNumeric(this.eventCountScript));
			}
			catch (NonNumericScriptException)
			{
				throw;
			}
		}

		#endregion

		#region Auto Validation

		/// <summary>
		/// Returns the value unchanged when the names set contains it, otherwise throws with the
		/// available names.
		/// </summary>
		private string VerifyName(string value)
		{
			DatumDescriptorSet names = this.getNames();
			
			if ( DescriptorFinder.Find(value, names) == null )
				 throw new IvtSamplingStopConditionNameOutOfOptionsException(value, names);

			return value;
		}

		private string VerifyEvent(string value)
		{
			if ( this.eventProviders.Descriptions.Contains(new Descriptor(value)) == false )
				throw new IvtSamplingStopConditionEventOutOfOptionsException(value, this.eventProviders.Descriptions);

			return value;
		}

		/// <summary>
		/// Renormalises literals that may have been set raw through the IO properties: takes the
		/// absolute delay, revalidates the name and event, and clips the count. An invalid name or
		/// event throws here.
		/// </summary>
		private void Inspect()
		{
			try
			{
				this.enable = EnableMode.Convert(GetEnable());
			}
			catch (IvtSamplingStopConditionEnableModeOutOfOptionsException)
			{
				throw;
			}

			this.enableDelay = this.GetEnableDelay().Value;
			// Takes the matched descriptor's name before verifying it.
			this.VerifyName(this.name = this.GetName().Name);
			this.threshold = this.GetThreshold().Value;
			this.VerifyEvent(this.eventName = this.GetEvent().Name);
			this.eventCount = ClipEventCount(this.GetEventCount().Value);
		}

		/// <summary>
		/// Only the name collected by CollectData is checked, so nothing is checked when the name
		/// is still scripted or the literal flag is off. An expression with an unknown rank, or one
		/// whose type is neither numeric nor vector, is rejected.
		/// </summary>
		private void TryParseMonitoringData()
		{
			DatumDescriptorSet descriptors = new DatumDescriptorSet();
			this.CollectData(descriptors);

			for (int i = 0; i < descriptors.Count; i++)
			{
				IDatumDescriptor datum = descriptors[i];

				Expression expression = tryParseOperationMacro(datum);

				if ( expression != null )
				{
					try
					{
						// The rank is read only to provoke UnknownRankException; its value is
						// unused.
						int rank = expression.Rank;
					}
					catch (UnknownRankException)
					{
						throw new InvalidFunctionOfIvtSamplingStopConditionException();
					}

					Type type = expression.GetTypedEvaluationType();

					if ( type != typeof(NumericType) && type != typeof(VectorDataType) )
						throw new NonNumericScriptException(expression.ToString());
				}
			}
		}

		#endregion

		#region Private Methods

		private static IQualifiedDouble CreateThreshold(double value)
		{
			return new FullScaleQualifiedDouble(value);
		}

		private static IQualifiedDouble CreateEventCount(double value)
		{
			return new FullScaleQualifiedDouble(ClipEventCount(value));
		}

		private static IQualifiedDouble CreateEnableDelay(double value)
		{
			return new FullScaleQualifiedDouble(Math.Abs(value));
		}

		/// <summary>
		/// Rounds the absolute value and forces the result to be at least 1. Math.Round rounds
		/// halves to even, so 2.5 gives 2 and 3.5 gives 4, while -7 gives 7 and 0.4 gives 1. NaN or
		/// values beyond Int32 range make Convert throw, and the result then stays Int32.MaxValue.
		/// </summary>
		private static int ClipEventCount(double value)
		{
			int result = Int32.MaxValue;

			try
			{
				result = Convert.ToInt32(Math.Round(Math.Abs(value)));
			}
			catch
			{
			}

			return ( result < 1 ) ? 1 : result;
		}

		private static Expression Fallback(IDatumDescriptor datum)
		{
			return null;
		}

		private static DatumDescriptorSet Fallback()
		{
			return new DatumDescriptorSet();
		}

		private static double ResolutionGettingFallback()
		{
			return 0.0;
		}

		#endregion

		/// <summary>
		/// Each setting has a literal field and a script field; a non-null script takes precedence
		/// in Enabled, Pack, Unit and CollectData.
		/// </summary>
		private bool enable;
		private string enableScript;
		private double enableDelay;
		private string enableDelayScript;
		private string name;
		private string nameScript;
		private double threshold;
		private string thresholdScript;
		private string eventName;
		private string eventNameScript;
		private int eventCount;
		private string eventCountScript;
		private EventProviderSet eventProviders;
		private TryParseOperationMacroMethod tryParseOperationMacro;
		private NamesGettingMethod getNames;

	}//IvtSamplingStopConditionScript
}
