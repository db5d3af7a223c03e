/*
 * Holds one IV sweep channel's assignment: a unit (either fixed, or produced by a unit script),
 * current and voltage data names, and a mode taken from the subclass's Modes set. Subclasses
 * supply validation, script handling and mode parsing, while this base keeps the shared fields and
 * the rules that link them. Setting a unit directly clears the script. EvaluateUnit replaces the
 * unit with the script's result before OverwriteUnitIvName runs. Pack and Unpack carry the names
 * and mode through an indexed parameter pack.
 */
#region namespace
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
#endregion
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
public abstract class IvSweepChannelAssignment : AutoMarshalByRefObject, IIvSweepChannelAssignment, IPackableItem, System.ICloneable {
    public delegate void EventHandler(IvSweepChannelAssignment sender, System.EventArgs args);

    protected ResourceDescriptor unit;
    protected string unitScript;

    protected string iName;
    protected string vName;
    private IDescriptor mode;
#region Abstract specification
    public abstract ChannelUnitPortSetup Port { get; }
    public abstract IResourceDescriptorSet Units { get; }
    public abstract string IName { get; set; }
    public abstract string VName { get; set; }
    public abstract IDescriptorSet Modes { get; }
    public abstract IDescriptor Function { get; set; }
    public abstract IDescriptorSet Functions { get; }
    public abstract object Clone();
    
    public abstract void Verify();
    public abstract void VerifyConsistency();
    
    public abstract void SymbolizeUnit();
    public abstract void RecallUnit();
    
    public abstract void SyncPortScript();
    
    protected abstract ResourceDescriptor Verify(IResourceDescriptor value);
    protected abstract void SetUnitScript(string value);
    protected abstract void OverwriteUnitIvName();
    protected abstract void ParseAsUnit(string value);
    protected abstract IDescriptor ConvertModeStringToDescriptor(string mode);
#endregion
#region Ctors and Dtors
    /// <summary>
    /// The unit must be non-null, but the mode is stored without the Modes membership check that
    /// SetMode applies.
    /// </summary>
    public IvSweepChannelAssignment(ResourceDescriptor unit, string unitScript, string iName, string vName, IDescriptor mode) {
        Throw.ForNull(unit);

        this.unit= unit;
        this.unitScript= unitScript;
        this.iName= iName;
        this.vName= vName;
        this.mode= mode;
    }
    
    /// <summary>
    /// The unit is cloned, while the mode descriptor and the strings are taken from x as they are.
    /// </summary>
    protected IvSweepChannelAssignment(IvSweepChannelAssignment x) {
        unit= x.unit.Clone();
        unitScript= x.unitScript;
        iName= x.iName;
        vName= x.vName;
        mode= x.mode;
    }
#endregion

#region IIvSweepChannelAssignment

/* Use explicit inheritance to remove method scope availability for compatibility.*/

    IResourceDescriptor IIvSweepChannelAssignment.Unit {
        get {
            return this.unit;
        }

        // The protected Verify overload turns the interface value into a concrete descriptor, and
        // SetUnit then drops any unit script.
        set {
            SetUnit(this.Verify(value));
        }
    }

    public ResourceDescriptor Unit {
        get {
            return this.unit;
        }

        set {
            // The cast picks the protected Verify(IResourceDescriptor) overload rather than the
            // parameterless public Verify.
            SetUnit(this.Verify((IResourceDescriptor)value));
        }
    }

    public string UnitScript {
        get {
            return this.unitScript;
        }

        set {
            SetUnitScript(value);
        }
    }

    IResourceDescriptorSet IIvSweepChannelAssignment.Units {
        get {
            return this.Units;
        }
    }

    public IDescriptor Mode {
        get {
            return this.mode;
        }

        set {
            SetMode(value);
        }
    }

    /// <summary>
    /// Each of this channel's names is checked against both names of x, and an empty name never
    /// conflicts; for example, IName "I1" against x's VName "I1" throws with "I1".
    /// </summary>
    public void AssertNoDatumNameConfliction(IvSweepChannelAssignment x) {
        if(x == null)
            throw new System.ArgumentNullException();

        if(((this.IName == x.IName) && (this.IName != string.Empty)) ||
           ((this.IName == x.VName) && (this.IName != string.Empty)))
            throw new DuplicateChannelDataNameException(this.IName);

        if(((this.VName == x.IName) && (this.VName != string.Empty)) ||
           ((this.VName == x.VName) && (this.VName != string.Empty)))
            throw new DuplicateChannelDataNameException(this.VName);
    }
    
    /// <summary>
    /// A null array skips the check, and empty strings in it are ignored.
    /// </summary>
    public void AssertNoDatumNameConfliction(params string[] opts) {
        if(opts == null)
            return;

        foreach(string i in opts) {
            if(((this.IName == i) && (i != string.Empty)) ||
               ((this.VName == i) && (i != string.Empty)))
                throw new DuplicateChannelDataNameException(i);
        }
    }

    /// <summary>
    /// Resolves the unit without changing any state; EvaluateUnit is the variant that stores the
    /// result.
    /// </summary>
    public ResourceDescriptor TestUnit(IScriptContext context) {
		Throw.ForNull(context);

		if(this.unitScript == null)
            return this.unit;

		return EvaluateUnitScript(context);
	}

	/// <summary>
	/// The script is evaluated before OverwriteUnitIvName so the override sees the new unit;
	/// unitScript stays set, so a later call evaluates it again.
	/// </summary>
	public void EvaluateUnit(IScriptContext context) {
        Throw.ForNull(context);

        if(this.unitScript != null)
			this.unit= EvaluateUnitScript(context);

		OverwriteUnitIvName();
	}
#endregion

#region IPackableItem
	/// <summary>
	/// The mode must be set, because its ToString text is what gets stored.
	/// </summary>
	public virtual void Pack(IParameterPack package, int index) {
		Throw.ForNull(package);

        package.AddParameter("Channel.IName", index, this.iName);
        package.AddParameter("Channel.VName", index, this.vName);
        package.AddParameter("Channel.Mode", index, this.mode.ToString());
	}

	/// <summary>
	/// The returned instance is discarded here, since the interface method returns nothing.
	/// </summary>
	void IPackableItem.Unpack(IParameterPack package, int index) {
		Unpack(package, index);
	}

	/// <summary>
	/// Any parameter missing from the pack leaves its field unchanged, as does a mode string that
	/// converts to null; other modes go through SetMode's membership check, which can throw.
	/// </summary>
	public virtual IvSweepChannelAssignment Unpack(IParameterPack package, int index) {
		Throw.ForNull(package);

		Parameter pn= package.Parameters["Channel.IName", index];

		if(pn!= null)
		{
			String sValue = null;
			pn.GetValue(ref sValue);
			this.iName = sValue;
		}

		Parameter pv= package.Parameters["Channel.VName", index];

		if(pv!= null)
		{
			String sValue = null;
			pv.GetValue(ref sValue);
			this.vName = sValue;
		}

		Parameter pm= package.Parameters["Channel.Mode", index];

        if(pm!= null) {
		    String mode= null;

		    pm.GetValue(ref mode);

            IDescriptor d= ConvertModeStringToDescriptor(mode);

            if(d != null)
                SetMode(d);
		}

		return this;
	}
#endregion

    public void PoolResourceLabel(ResourceLabelTable labels) {
        Throw.ForNull(labels);

        if(this.unitScript == null) {
            string v= this.VName;
            string i= this.IName;

            if(v.Length > 0)
                labels.Add(this.unit, (i.Length > 0) ? (v+ '/'+ i) : v);
            else if(i.Length > 0)
                labels.Add(this.unit, i);
        }
    }

	/// <summary>
	/// A result that is not a ResourceDescriptor and a NonDescriptorScriptException both surface as
	/// NonSmuDescriptorScriptException carrying the script text.
	/// </summary>
	protected virtual ResourceDescriptor EvaluateUnitScript(IScriptContext context) {
        try {
            ResourceDescriptor ret= context.EvaluateAsDescriptor(this.unitScript) as ResourceDescriptor;

            if(ret== null)
                throw new NonSmuDescriptorScriptException(this.unitScript);

            return ret;
        } catch(NonDescriptorScriptException) {
            throw new NonSmuDescriptorScriptException(this.unitScript);
        }
    }

    /// <summary>
    /// Clearing the script makes TestUnit, EvaluateUnit and PoolResourceLabel use this unit from
    /// now on.
    /// </summary>
    protected void SetUnit(ResourceDescriptor unit) {
        this.unit= unit;
        this.unitScript= null;
    }

    /// <summary>
    /// The stored mode is the Modes set's own element equal to value, not value itself; a value not
    /// in the set throws ArgumentException.
    /// </summary>
    protected void SetMode(IDescriptor value) {
        Throw.ForNull(value);

        int i= this.Modes.IndexOf(value);

        if(i < 0)
            throw new System.ArgumentException();

        this.mode= this.Modes[i];
    }
}
}
