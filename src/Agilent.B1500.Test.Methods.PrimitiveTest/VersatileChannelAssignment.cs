/*
 * Abstract base for a channel assignment whose unit is either a fixed ResourceDescriptor or a
 * unitScript that is later evaluated to one, together with the iName and vName data names. Setting
 * Unit goes through SetUnit and clears any script. Setting UnitScript calls the derived
 * SetUnitScript and then SymbolizeUnitDescriptor. TestUnit previews the evaluated unit without
 * storing it, while EvaluateUnit stores it and then calls OverwriteUnitIvName. Pack and Unpack
 * here carry only the two names, and derived classes can extend them.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public abstract class VersatileChannelAssignment : AutoMarshalByRefObject, IVersatileChannelAssignment
	{
		public delegate void EventHandler(VersatileChannelAssignment sender, System.EventArgs args);
		public abstract ChannelUnitPortSetup Port { get; }
		public abstract IResourceDescriptorSet Units { get; }
		public abstract string IName { get; set; }
		public abstract string VName { get; set; }

		public VersatileChannelAssignment(ResourceDescriptor unit, string unitScript, string iName, string vName)
		{
			this.unit = unit;
			this.unitScript = unitScript;
			this.iName = iName;
			this.vName = vName;
		}
		
		protected VersatileChannelAssignment(VersatileChannelAssignment x)
		{
			unit = x.unit;
			unitScript = x.unitScript;
			iName = x.iName;
			vName = x.vName;
		}

		IResourceDescriptor IVersatileChannelAssignment.Unit
		{
			get
			{
				return unit;
			}
			set
			{
				// The derived Verify converts and checks the interface value before it replaces
				// the unit and clears the script.
				SetUnit(this.Verify(value));
			}
		}

		public ResourceDescriptor Unit
		{
			get
			{
				return unit;
			}
			set
			{
				SetUnit(this.Verify(value));
			}
		}

		public string UnitScript
		{
			get
			{
				return unitScript;
			}
			set
			{
				// Derived SetUnitScript runs first, so SymbolizeUnitDescriptor sees the new
				// script.
				SetUnitScript(value);
				SymbolizeUnitDescriptor();
			}
		}

		IResourceDescriptorSet IVersatileChannelAssignment.Units
		{
			get
			{
				return Units;
			}
		}

		public abstract object Clone();
		public abstract void Verify();
		public abstract void SymbolizeUnit();
		public abstract void RecallUnit();
		public abstract void SyncPortScript();

		/// <summary>
		/// Throws DuplicateChannelDataNameException with the clashing name when either name of this
		/// channel equals either name of x. Empty names never clash; for example, this IName "Id"
		/// against x's VName "Id" throws with "Id".
		/// </summary>
		public void AssertNoDatumNameConfliction(VersatileChannelAssignment x)
		{
			if (null == x)
				throw new ArgumentNullException();

			if ((IName == x.IName && IName != string.Empty) ||
				 (IName == x.VName && IName != string.Empty))
			{
				throw new DuplicateChannelDataNameException(IName);
			}

			if ((VName == x.IName && VName != string.Empty) ||
				(VName == x.VName && VName != string.Empty))
			{
				throw new DuplicateChannelDataNameException(VName);
			}
		}

		/// <summary>
		/// A null list is ignored. Each non-empty entry that equals IName or VName throws, and
		/// empty entries are skipped.
		/// </summary>
		public void AssertNoDatumNameConfliction(params string[] opts)
		{
			if (null == opts)
				return;

			foreach (string s in opts)
			{
				if ((IName == s && s != string.Empty) || (VName == s && s != string.Empty))
				{
					throw new DuplicateChannelDataNameException(s);
                }
			}
		}

		/// <summary>
		/// Returns the fixed unit when there is no script, otherwise the evaluated one. The stored
		/// unit is never changed here.
		/// </summary>
		public ResourceDescriptor TestUnit(IScriptContext context)
		{
			Throw.ForNull(context);
			if (unitScript == null)
				return unit;
			return EvaluateUnitScript(context);
		}

		/// <summary>
		/// With no script the stored unit is kept, but OverwriteUnitIvName still runs.
		/// </summary>
		public void EvaluateUnit(IScriptContext context)
		{
			Throw.ForNull(context);
			if (unitScript != null)
				unit = EvaluateUnitScript(context);
			OverwriteUnitIvName();
		}

		public virtual void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);

			package.AddParameter("Channel.IName", index, iName);
			package.AddParameter("Channel.VName", index, vName);
		}

		/// <summary>
		/// The explicit interface form discards the returned instance.
		/// </summary>
		void IPackableItem.Unpack(IParameterPack package, int index)
		{
			Unpack(package, index);
		}

		/// <summary>
		/// Names absent from the package keep their current values. Returns this so callers can
		/// chain or replace the instance.
		/// </summary>
		public virtual VersatileChannelAssignment Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			Throw.ForNull(package);

			Parameter p = package.Parameters["Channel.IName", index];
			if (null != p)
			{
				string value = null;
				p.GetValue(ref value);
				iName = value;
			}

			p = package.Parameters["Channel.VName", index];
			if (null != p)
			{
				string value = null;
				p.GetValue(ref value);
				vName = value;
			}

			return this;
		}

		/// <summary>
		/// Only units fixed without a script are labelled. The label is "VName/IName" when both are
		/// non-empty, for example "V1/I1", otherwise the one non-empty name. Nothing is added when
		/// both names are empty.
		/// </summary>
		public void PoolResourceLabel(ResourceLabelTable labels)
		{
			Throw.ForNull(labels);
			
			if (null == this.unitScript)
			{
				string vn = this.VName;
				string iN = this.IName;
				
				if (0 < vn.Length)
				{
					labels.Add(this.unit, 0 < iN.Length ? (vn + '/' + iN) : vn);
				}
				else if (0 < iN.Length)
				{
					labels.Add(this.unit, iN);
				}
			}
		}

		protected abstract void SymbolizeUnitDescriptor();
		protected abstract ResourceDescriptor Verify(IResourceDescriptor value);
		/// <summary>
		/// Both a non-descriptor result and a descriptor that is not a ResourceDescriptor surface
		/// as NonResourceDescriptorScriptException carrying the script text.
		/// </summary>
		protected virtual ResourceDescriptor EvaluateUnitScript(IScriptContext context)
		{
			try
			{
				ResourceDescriptor dscr = context.EvaluateAsDescriptor(unitScript) as ResourceDescriptor;
				if (null == dscr)
					throw new NonResourceDescriptorScriptException(unitScript);
				return dscr;
			}
			catch (NonDescriptorScriptException)
			{
				throw new NonResourceDescriptorScriptException(unitScript);
			}
		}
		protected abstract void SetUnitScript(string value);
		/// <summary>
		/// Assigning a fixed unit drops the script, so the two never apply together.
		/// </summary>
		protected void SetUnit(ResourceDescriptor unit)
		{
			this.unit = unit;
			unitScript = null;
		}
		protected abstract void OverwriteUnitIvName();
		protected abstract void ParseAsUnit(string value);

		/// <summary>
		/// The last fixed or evaluated descriptor. While unitScript is non-null, it is updated only
		/// by EvaluateUnit.
		/// </summary>
		protected ResourceDescriptor unit;
		protected string unitScript;
		protected string iName;
		protected string vName;
	}
}
