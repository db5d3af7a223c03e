/*
 * Holds the high-speed ADC averaging setup so that its mode and coefficient can each be either a
 * fixed value or a script string that is resolved later. The mode script is kept here, and the
 * coefficient script is kept by whichever averaging object is active. The typed properties cast
 * the base averaging members back to the script subclasses passed to the base constructor.
 * Evaluate resolves the mode script first, which may switch the active averaging object, and then
 * evaluates that object. Pack and Unpack move the mode and coefficient through a parameter pack
 * under fixed keys, and write script text in place of a value when a script is set.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

	[XmlRoot( "HsAdcScript" , Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public class HsAdcScript : HsAdcSetup , IHsAdcScript , IScript , IPackable {

		/// <summary>
		/// Unevaluated mode expression. Null means the fixed Mode descriptor is in effect, and Pack
		/// then writes Mode.ToString() instead.
		/// </summary>
		private String modeScript;
		/// <summary>
		/// The four averaging objects passed here are the script subclasses. The casts in the typed
		/// properties below rely on the base returning these types.
		/// </summary>
		public HsAdcScript ( ) : base( new NullSetupContext( ) , new HsAdcAutoAveragingScript( ) , new HsAdcManualAveragingScript( ) , new HsAdcPlcAveragingScript( ) , new HsAdcTimeAveragingScript( ) ) {
			modeScript = null;
		}
		/// <summary>
		/// Used by Clone. The mode script string is shared with the source.
		/// </summary>
		protected HsAdcScript( HsAdcScript x )  : base(x)
		{
			modeScript = x.modeScript;
		}
		[XmlIgnore]
		public override IDescriptor Mode
		{
			// Assigning a fixed mode discards any pending mode script, so Pack and
			// EvaluateModeScript no longer see it.
			set { base.Mode = value; modeScript = null; }
			get { return base.Mode; }
		}
		public String ModeScript
		{
			set { modeScript = value; }
			get { return modeScript; }
		}
		[XmlIgnore]
		public new IHsAdcAveragingScript Averaging
		{
			set { base.Averaging = value; }
			get { return (IHsAdcAveragingScript) base.Averaging; }
		}
		[XmlIgnore]
		IHsAdcAutoAveragingScript IHsAdcScript.Auto
		{
			get { return (IHsAdcAutoAveragingScript) base.Auto; }
		}
		[XmlIgnore]
		public new HsAdcAutoAveragingScript Auto
		{
			get { return (HsAdcAutoAveragingScript) base.Auto; }
		}
		[XmlIgnore]
		public sealed override HsAdcAutoAveragingSetup AutoIO
		{
			set { }
			get { return null; }
		}
		public virtual new HsAdcAutoAveragingScript ScriptableAutoIO
		{
			set { base.AutoIO = value; }
			get { return (HsAdcAutoAveragingScript) base.AutoIO; }
		}
		[XmlIgnore]
		IHsAdcManualAveragingScript IHsAdcScript.Manual
		{
			get { return (IHsAdcManualAveragingScript) base.Manual; }
		}
		[XmlIgnore]
		public new HsAdcManualAveragingScript Manual
		{
			get { return (HsAdcManualAveragingScript) base.Manual; }
		}
		[XmlIgnore]
		public sealed override HsAdcManualAveragingSetup ManualIO
		{
			set { }
			get { return null; }
		}
		public virtual new HsAdcManualAveragingScript ScriptableManualIO
		{
			set { base.ManualIO = value; }
			get { return (HsAdcManualAveragingScript) base.ManualIO; }
		}
		[XmlIgnore]
		IHsAdcPlcAveragingScript IHsAdcScript.Plc
		{
			get { return (IHsAdcPlcAveragingScript) base.Plc; }
		}
		[XmlIgnore]
		public new HsAdcPlcAveragingScript Plc
		{
			get { return (HsAdcPlcAveragingScript) base.Plc; }
		}
		[XmlIgnore]
		public sealed override HsAdcPlcAveragingSetup PlcIO
		{
			set { }
			get { return null; }
		}
		public virtual new HsAdcPlcAveragingScript ScriptablePlcIO
		{
			set { base.PlcIO = value; }
			get { return (HsAdcPlcAveragingScript) base.PlcIO; }
		}
		[XmlIgnore]
		IHsAdcTimeAveragingScript IHsAdcScript.Time
		{
			get { return ( IHsAdcTimeAveragingScript) base.Time; }
		}
		[XmlIgnore]
		public new HsAdcTimeAveragingScript Time
		{
			get { return ( HsAdcTimeAveragingScript) base.Time; }
		}
		[XmlIgnore]
		public sealed override HsAdcTimeAveragingSetup TimeIO
		{
			set { }
			get { return null; }
		}
		public virtual new HsAdcTimeAveragingScript ScriptableTimeIO
		{
			set { base.TimeIO = value; }
			get { return (HsAdcTimeAveragingScript) base.TimeIO; }
		}
		public override Object Clone()
		{
			return new HsAdcScript(this);
		}

		
		/// <summary>
		/// Order matters here. The mode script can replace base.Averaging, so the averaging object
		/// evaluated afterwards is the one the resolved mode selected.
		/// </summary>
		public void Evaluate( IScriptContext context )
		{
			Throw.ForNull(context);
			EvaluateModeScript(context);
			var script = base.Averaging as IScript ;
			if (script != null) script.Evaluate(context);
		}
		public void Pack( IParameterPack package )
		{
			Pack(package, 0);
		}
		public void Pack ( IParameterPack package , int index )
		{
			// The mode key receives the pending script text when there is one, and the
			// descriptor's string form otherwise.
			Throw.ForNull(package);
			package.AddParameter("Measurement.Adc.HighSpeed.Mode" , index , modeScript == null ? Mode.ToString( ) : modeScript );
			// The coefficient is written the same way: its script text is preferred over the
			// numeric value.
			if ( Averaging.CoeffScript != null )
			{
				package.AddParameter("Measurement.Adc.HighSpeed.Coeff" , index , Averaging.CoeffScript );
			}
			else
			{
				package.AddParameter("Measurement.Adc.HighSpeed.Coeff" , index , base.Averaging.Coeff.Value );
			}
		}

	
		public void Unpack( IParameterPack package )
		{
			Unpack(package, 0);
		}
		public void Unpack( IParameterPack package , int index)
		{
			Parameter parameter = package.Parameters["Measurement.Adc.HighSpeed.Mode", index];
			if (parameter != null)
			{
				string data = null;
				parameter.GetValue(ref data);
				// A string that names a known averaging mode becomes a fixed Mode. Any other text
				// is kept as a mode script to resolve at evaluation.
				IDescriptor descriptor = HsAdcAveragingSetup.AveragingMode.FindInSet(data);
				if (descriptor != null)
				{
					// If the mode is known but not offered by this setup's Modes, the method
					// returns at once. The coefficient parameter is then left unread.
					if (DescriptorFinder.Find(descriptor.Name, Modes) == null)
					{
						return;
					}
					Mode = descriptor;
				}
				else
				{
					modeScript = data;
				}
			}
			Parameter parameter2 = package.Parameters["Measurement.Adc.HighSpeed.Coeff", index];
			if (parameter2 == null)
			{
				return;
			}
			string data2 = null;
			parameter2.GetValue(ref data2);
			// A string result is taken as a coefficient script and the method stops there.
			// Otherwise the value is read as a number.
			if (data2 != null)
			{
				Averaging.CoeffScript = data2;
				return;
			}
			// The current coefficient seeds the variable before the numeric read.
			double value = base.Averaging.Coeff.Value;
			parameter2.GetValue(ref value);
			try
			{
				base.Averaging.Coeff = new FullScaleQualifiedDouble(value);
			}
			catch
			{
				// If FullScaleQualifiedDouble rejects the number, its text is stored as a
				// coefficient script rather than dropped.
				Averaging.CoeffScript = value.ToString();
			}
		}
		private void EvaluateModeScript( IScriptContext context )
		{
			if ( modeScript == null )
				return;
			try {
				IHsAdcAveragingScript oldAveraging = (IHsAdcAveragingScript) base.Averaging;
				// Assigns base.Mode rather than Mode, so the mode script survives being evaluated.
				base.Mode = DescriptorResolver.Resolve(context.EvaluateAsString(modeScript),Modes);
				IHsAdcAveragingScript newAveraging = (IHsAdcAveragingScript) base.Averaging;
				// Changing the mode may swap in a different averaging object, compared here by
				// reference. The old object's coefficient, fixed or script, is copied across so it
				// is not lost in the switch.
				if ( newAveraging != oldAveraging ) {
					if ( oldAveraging.CoeffScript == null ) {
						((IHsAdcAveragingSetup) newAveraging).Coeff = ((IHsAdcAveragingSetup) oldAveraging).Coeff;
					}
					else {
						newAveraging.CoeffScript = oldAveraging.CoeffScript;
					}
				}
			}
			catch ( NonStringScriptException ) {
				throw;
			}
			catch ( UnresolvedDescriptorException e ) {
				// A resolved name outside Modes is reported as an out-of-options error carrying
				// the offending value and the allowed set.
				throw new HsAdcAveragingModeOutOfOptionsException(e.Value,Modes);
			}
		}
	}
}
