using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot( "IvListSweepChannelAssignment" , Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public abstract class IvListSweepChannelAssignment : AutoMarshalByRefObject, IIvListSweepChannelAssignment , IPackableItem , ICloneable
	{
		public delegate void EventHandler( IvListSweepChannelAssignment sender, EventArgs args );
		/// <summary>
		/// Required non-null by the public constructor, and cloned by the copy constructor.
		/// </summary>
		protected ResourceDescriptor unit;
		/// <summary>
		/// Null means unit is the value in effect.
		/// </summary>
		protected String unitScript;
		protected String iName;
		protected String vName;
		private Agilent.B1500.DataModels.IDescriptor mode;
		[XmlIgnore]
		public abstract Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ChannelUnitPortSetup Port
		{
			get;
		}
		public abstract Object Clone ( );
		[XmlIgnore]
		IResourceDescriptor IIvSweepChannelAssignment.Unit
		{
			// The subclass Verify converts or validates the value before SetUnit stores it and
			// clears the script.
			set { SetUnit(Verify(value)); }
			get { return unit; }
		}
		[XmlIgnore]
		public ResourceDescriptor Unit
		{
			set { SetUnit(Verify(value)); }
			get { return unit; }
		}
		[XmlIgnore]
		public String UnitScript
		{
			set { SetUnitScript(value); }
			get { return unitScript; }
		}
		[XmlIgnore]
		IResourceDescriptorSet IIvSweepChannelAssignment.Units
		{
			get { return Units; }
		}
		[XmlIgnore]
		public abstract IResourceDescriptorSet Units
		{
			get;
		}
		[XmlIgnore]
		public abstract String IName
		{
			set;
			get;
		}
		[XmlIgnore]
		public abstract String VName
		{
			set;
			get;
		}
		[XmlIgnore]
		public abstract IDescriptorSet Modes
		{
			get;
		}
		[XmlIgnore]
		public Agilent.B1500.DataModels.IDescriptor Mode
		{
			set { SetMode(value); }
			get { return mode; }
		}
		[XmlIgnore]
		public abstract IDescriptor Function
		{
			set;
			get;
		}
		[XmlIgnore]
		public abstract IDescriptorSet Functions
		{
			get;
		}
		public abstract void Verify ( );
		public abstract void VerifyConsistency ( );
		public void AssertNoDatumNameConfliction ( IvListSweepChannelAssignment x )
		{
			if ( x == null )
				throw new ArgumentNullException();
			// && binds tighter than ||, so each of this channel's names is compared with both of
			// x's names, and an empty name never conflicts. Example: IName "Id" with x.VName "Id"
			// throws for "Id".
			if ( IName == x.IName && IName != String.Empty || IName == x.VName && IName != String.Empty )
				throw new DuplicateChannelDataNameException(IName);
			if ( VName == x.IName && VName != String.Empty || VName == x.VName && VName != String.Empty )
				throw new DuplicateChannelDataNameException(VName);
		}
		public void AssertNoDatumNameConfliction ( params String[] opts )
		{
			// A null array means there is nothing to check. Empty option strings are skipped
			// below.
			if ( opts == null )
				return;
			foreach ( string opt in opts ) {
				if ( IName == opt && opt != String.Empty || VName == opt && opt != String.Empty )
					throw new DuplicateChannelDataNameException(opt);
			}
		}
		public ResourceDescriptor TestUnit ( IScriptContext context )
		{
			Throw.ForNull(context);
			// Returns the evaluated unit without storing it, unlike EvaluateUnit.
			return unitScript == null ? unit : EvaluateUnitScript(context);
		}
		public abstract void SymbolizeUnit ( );
		public abstract void RecallUnit ( );
		public void EvaluateUnit ( IScriptContext context )
		{
			Throw.ForNull(context);
			if ( unitScript != null )
				unit = EvaluateUnitScript(context);
			// Runs whether or not a unit script was evaluated.
			OverwriteUnitIvName();
		}
		public abstract void SyncPortScript ();
		public virtual void Pack ( IParameterPack package , int index )
		{
			Throw.ForNull(package);
			package.AddParameter("Channel.IName", index, iName);
			package.AddParameter("Channel.VName" , index , vName);
			package.AddParameter("Channel.Mode", index, mode.ToString());
		}
		void IPackableItem.Unpack ( IParameterPack package , int index )
		{
			Unpack(package, index);
		}
		/// <summary>
		/// A missing parameter leaves the current field unchanged. A mode string the subclass
		/// cannot convert, so the converter returns null, also leaves mode as it was. Returns this.
		/// </summary>
		public virtual IvListSweepChannelAssignment Unpack ( IParameterPack package , int index )
		{
			Throw.ForNull(package);
			Parameter parameter = package.Parameters["Channel.IName", index];
			if (parameter != null)
			{
				string data = null;
				parameter.GetValue(ref data);
				iName = data;
			}
			Parameter parameter2 = package.Parameters["Channel.VName", index];
			if (parameter2 != null)
			{
				string data2 = null;
				parameter2.GetValue(ref data2);
				vName = data2;
			}
			Parameter parameter3 = package.Parameters["Channel.Mode", index];
			if (parameter3 != null)
			{
				string text = null;
				parameter3.GetValue(ref text);
				IDescriptor descriptor = ConvertModeStringToDescriptor(text);
				if (descriptor != null)
				{
					SetMode(descriptor);
				}
			}
			return this;
		}
		public void PoolResourceLabel ( ResourceLabelTable labels )
		{
			Throw.ForNull(labels);
			// Labels are pooled only for a fixed unit. Example: VName "Vd" and IName "Id" give
			// "Vd/Id". If only one name is non-empty, that name alone is used, and if both are
			// empty nothing is added.
			if ( unitScript == null ) {
				String ivName_V = this.VName;
				String ivName_I = this.IName;
				if ( ivName_V.Length > 0 ) {
					labels.Add(unit,ivName_I.Length > 0 ? ivName_V + '/' + ivName_I : ivName_V);
				}
				else {
					if ( ivName_I.Length > 0 ) {
						labels.Add(unit,ivName_I);
					}
				}
			}
		}
		protected abstract void SetUnitScript ( String value );
		protected abstract void OverwriteUnitIvName ();
		protected abstract void ParseAsUnit ( String value );
		protected virtual ResourceDescriptor EvaluateUnitScript ( IScriptContext context )
		{
			try {
				ResourceDescriptor value = context.EvaluateAsDescriptor(unitScript) as ResourceDescriptor;
				// A result that is not a ResourceDescriptor, and a NonDescriptorScriptException,
				// both surface as NonSmuDescriptorScriptException carrying the script text.
				if ( value == null ){
					throw new NonSmuDescriptorScriptException (unitScript);
				}
				return value ;
			} catch ( NonDescriptorScriptException ){ 
				throw new NonSmuDescriptorScriptException (unitScript);
			}
		}
		protected abstract ResourceDescriptor Verify ( IResourceDescriptor value );
		protected void SetUnit ( ResourceDescriptor unit )
		{
			this.unit = unit;
			unitScript = null;
		}
		protected abstract IDescriptor ConvertModeStringToDescriptor ( String mode );
		private void SetMode(IDescriptor value)
		{
			Throw.ForNull(value);
			int num = Modes.IndexOf(value);
			if (num < 0)
			{
				throw new ArgumentException();
			}
			// Stores the element found in Modes rather than the passed object. A value not in
			// Modes throws ArgumentException.
			mode = Modes[num];
		}
		/// <summary>
		/// The mode passed here is stored without the Modes check that SetMode applies.
		/// </summary>
		public IvListSweepChannelAssignment ( ResourceDescriptor unit , String unitScript , String iName , String vName , Agilent.B1500.DataModels.IDescriptor mode )
		{
			Throw.ForNull(unit);
			this.unit = unit;
			this.unitScript = unitScript;
			this.iName = iName ;
			this.vName = vName ;
			this.mode = mode;
		}

		protected IvListSweepChannelAssignment( IvListSweepChannelAssignment x )
		{
			// Only the unit is cloned. The strings and the mode descriptor are shared with the
			// source.
			unit = (ResourceDescriptor) x.unit.Clone();
			unitScript = x.unitScript;
			iName = x.iName;
			vName = x.vName;
			mode = x.mode;
		}
	}
}
