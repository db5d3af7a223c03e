/*
 * Holds an ordered sequence of per-SMU monitor scripts for an IV sweep, evaluates them against a
 * script context, and converts them to and from an indexed parameter package. Pack writes each
 * monitor's unit under its sequence position. Unpack reads those units back, translates them, and
 * reorders the sequence so each monitor returns to its packed position before its settings are
 * loaded. XML serialization goes through ScriptSequenceIO instead of the inherited property.
 */
using System;

using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Transport;
using Th=Agilent.B1500.Library.Throw;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
  {
  [System.Xml.Serialization.XmlRoot("IvSweepMonitorScript", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
  public class IvSweepMonitorScript: IvSweepMonitorSetup, IIvSweepMonitorScript
    {
    public IvSweepMonitorScript(): base(new NullSetupContext(), new MonitorScriptSequence()) {}

    protected IvSweepMonitorScript(IvSweepMonitorScript x): base(x) {}

    [System.Xml.Serialization.XmlIgnore()]
    public override ChannelUnitMonitorSetup[] SetupSequenceIO {get {return null;} set {}}


    [System.Xml.Serialization.XmlArrayItem(typeof(SmuIvMonitorScript))]
    public virtual ChannelUnitMonitorSetup[] ScriptSequenceIO {get {return base.SetupSequenceIO;} set {base.SetupSequenceIO= value;}}
    
    [System.Xml.Serialization.XmlIgnore()]
    IMonitorScriptSequence IMultiChannelSmuMonitorScript.Sequence {get {return (IMonitorScriptSequence)base.Sequence;}}

    public override object Clone() {return new IvSweepMonitorScript(this);}
    public void Evaluate(IScriptContext context)
      {
      Th.ForNull(context);
      // Entries that are not IScript are skipped.
      for(var i= 0; i<Sequence.Count; ++i)
        if(Sequence[i] is IScript s) s.Evaluate(context);
      }
    public void Pack(IParameterPack package)
      {
      for(var i= 0; i<Sequence.Count; ++i)
        if(Sequence[i] is SmuIvMonitorScript m)
          {
          package.AddParameter("Measurement.Monitor.Unit", i, m.SmuDscr.ToString());
          m.Pack(package, i);
          }
      }
    public void Unpack(IParameterPack package) {Unpack(package, new TranslationSet());}
    public void Unpack(IParameterPack package, TranslationSet translations)
      {
      var indices= package.Parameters.IndicesOf("Measurement.Monitor.Unit");
      // At most as many unit parameters as the sequence has entries are processed, and a parameter
      // whose index lies past the end is ignored.
      for(int i= 0, x= Math.Min(indices.Length, Sequence.Count); i<x; ++i)
        {
        var u= package.Parameters[indices[i]];
        if(u.Index< Sequence.Count)
          {
          var label= default(string);
          u.GetValue(ref label);
          var monitor= default(SmuDescriptor);
          var monitorLabel= translations["Measurement.Monitor.Unit"].Translate(label);
          // A label that SmuDescriptor.Parse rejects with ArgumentException is turned into a
          // virtual descriptor with that label and looked up like any other.
          try {monitor= SmuDescriptor.Parse(monitorLabel);}
          catch(ArgumentException) {monitor= SmuDescriptor.CreateVirtual(monitorLabel);}
          var currentIndex= Sequence.IndexOf(monitor);
          if(currentIndex>=0)
            {
            // Example: the package's unit at index 0 names the second monitor's unit while the
            // sequence holds the first and second monitors; the second is moved to position 0 and
            // its parameters are read at index 0. A unit not found in the sequence is skipped.
            Sequence.Move(currentIndex, u.Index);
            var m= Sequence[u.Index] as SmuIvMonitorScript;
            m.Unpack(package, u.Index);
            }
          }
        }
      }
    protected override MonitorSetupSequence CreateSequence(ChannelUnitMonitorSetup[] setups) {return new MonitorScriptSequence(setups);}
    }
  }
