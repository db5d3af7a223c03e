/*
 * Script-level IV sweep source that pairs a primary and a secondary sweep script on top of
 * IvSweepSourceSetup, with a NullSetupContext as its context. The base setup-typed IO properties
 * are hidden from XML and always read as null; the scriptable properties expose the same base
 * storage as script types for serialization. Evaluate, Pack and Unpack each handle the primary and
 * then the secondary.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
  using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
  using Agilent.B1500.Transport;
  using System.Xml.Serialization;

  [XmlRoot("IvSweepSourceScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class IvSweepSourceScript
    : IvSweepSourceSetup, ServiceInterface.IIvSweepSourceScript
  {
    public IvSweepSourceScript()
      : base(new NullSetupContext(), new PrimaryIvSweepScript(), new SecondaryIvSweepScript()) { }

    protected IvSweepSourceScript(IvSweepSourceScript x)
      : base(x) { }

    [XmlIgnore]
    ServiceInterface.IPrimaryIvSweepScript ServiceInterface.IIvSweepSourceScript.Primary { get { return Primary; } }

    [XmlIgnore]
    public new PrimaryIvSweepScript Primary { get { return (PrimaryIvSweepScript)base.Primary; } }

    /// <summary>
    /// Reads return null and writes are discarded, so the setup-typed view never reaches XML;
    /// ScriptablePrimaryIO reads and writes the base storage instead.
    /// </summary>
    [XmlIgnore]
    public override PrimaryIvSweepSetup PrimaryIO { get { return null; } set { } }

    public virtual new PrimaryIvSweepScript ScriptablePrimaryIO
    {
      get { return (PrimaryIvSweepScript)base.PrimaryIO; }
      set { base.PrimaryIO = value; }
    }

    [XmlIgnore]
    ServiceInterface.ISecondaryIvSweepScript ServiceInterface.IIvSweepSourceScript.Secondary { get { return Secondary; } }

    [XmlIgnore]
    public new SecondaryIvSweepScript Secondary { get { return (SecondaryIvSweepScript)base.Secondary; } }

    [XmlIgnore]
    public override SecondaryIvSweepSetup SecondaryIO { get { return null; } set { } }

    public virtual new SecondaryIvSweepScript ScriptableSecondaryIO
    {
      get { return (SecondaryIvSweepScript)base.SecondaryIO; }
      set { base.SecondaryIO = value; }
    }

    public override object Clone() { return new IvSweepSourceScript(this); }

    /// <summary>
    /// The monitoring-count range check runs only after both sweeps have evaluated without
    /// throwing.
    /// </summary>
    public void Evaluate(IScriptContext context)
    {
      Throw.ForNull(context);
      
      Primary.Evaluate(context);
      Secondary.Evaluate(context);

      base.AssertMonitoringTotalCountInRange();
    }

    public void Pack(IParameterPack package)
    {
      Primary.Pack(package);
      Secondary.Pack(package);
    }

    public void Unpack(IParameterPack package)
    {
      Primary.Unpack(package);
      Secondary.Unpack(package);
    }
  }
}
