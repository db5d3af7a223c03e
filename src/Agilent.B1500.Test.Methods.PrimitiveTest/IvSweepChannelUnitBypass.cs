/*
 * Temporarily gives every channel assignment that has no unit script a script text built from its
 * unit, runs the definition's channel assignment, and records how each original unit maps to the
 * unit assigned afterwards. The constructor does the replacement and the assignment and exposes
 * the resulting map through Translation. Dispose writes the saved units back as scripts and
 * assigns channels again, so the object brackets work done while the replacement is in place.
 */
using System;

using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Th=Agilent.B1500.Library.Throw;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
  {
  public class IvSweepChannelUnitBypass: IDisposable
    {
    readonly IvSweepChannelDefinition definition;
    readonly ResourceDescriptor[] concretes;
    readonly Translation translation;
    public IvSweepChannelUnitBypass(IvSweepChannelDefinition definition)
      {
      Th.ForNull(definition);
      this.definition= definition;
      concretes= AvoidConcretes(this.definition);
      // If assignment fails, the replaced scripts are restored before rethrowing, so the
      // definition does not keep the temporary texts.
      try {this.definition.AssignChannels();}
      catch
        {
        Restore(this.definition, concretes);
        throw;
        }
      translation= Map(concretes, this.definition);
      }
    public ITranslation Translation {get {return translation;}}
    public void Dispose()
      {
      Restore(definition, concretes);
      definition.AssignChannels();
      }
    static ResourceDescriptor[] AvoidConcretes(IvSweepChannelDefinition definition)
      {
      // An entry stays null when its assignment already had a script, and Restore and Map skip
      // those entries.
      var a= new ResourceDescriptor[definition.Count];
      for(var i= 0; i<definition.Count; ++i)
        {
        var assignment= definition[i];
        if(assignment.UnitScript==null)
          {
          a[i]= assignment.Unit;
          assignment.UnitScript= string.Concat(a.Length, a[i]);
          }
        }
      return a;
      }
    static void Restore(IvSweepChannelDefinition definition, ResourceDescriptor[] units)
      {
      for(var i= 0; i<definition.Count && i<units.Length; ++i)
        if(units[i]!=null) definition[i].UnitScript= units[i].ToString();
      }
    static Translation Map(ResourceDescriptor[] units, IvSweepChannelDefinition definition)
      {
      var translation= new Translation();
      for(var i= 0; i<definition.Count && i<units.Length; ++i)
        {
        var concrete= units[i];
        // Keyed by the original unit text; when two assignments share a unit, the first one's
        // assigned unit is kept.
        if(concrete!=null && !translation.ContainsEntry(concrete.ToString())) translation.Enter(concrete.ToString(), definition[i].Unit.ToString());
        }
      return translation;
      }
    }
  }
