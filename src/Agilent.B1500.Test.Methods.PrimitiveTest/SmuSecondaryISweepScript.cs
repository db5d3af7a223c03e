/*
 * Holds each numeric setting of a secondary-channel current sweep either as a number in the base
 * setup or as script text that is turned into a number later. Every numeric setter here clears the
 * matching script, and a script setter leaves the number alone, so the last assignment of a kind
 * decides which form is used. Pack writes each setting under a fixed parameter key, as script text
 * when one is stored and as the number otherwise. Unpack reads each key as text first and falls
 * back to a number. Evaluate runs the stored scripts through a script context and writes the
 * results through the base properties, which leaves the script text stored.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
   using System;
   using System.Xml.Serialization;

   using DataLib = Agilent.B1500.DataModels;
   using InstrLib = Agilent.B1500.Instrumentation.Models;
   using PrimLibImpl = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
   using ScriptLib = Agilent.B1500.Test.Methods.ServiceInterface;
   using SerialLib = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
   using TransportLib = Agilent.B1500.Transport;

   /// <summary>
   /// The numeric overrides below are excluded from XML, while the public read/write script strings
   /// of this class are not, so XML carries the script text rather than these numbers.
   /// </summary>
   [XmlRoot("SmuSecondaryISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
   public class SmuSecondaryISweepScript :
         PrimLibImpl.SmuSecondaryISweepSetup,
         SerialLib.ISmuSecondaryISweepScript
   {
      // constructors

      public SmuSecondaryISweepScript()
      {
         // All five scripts start null, so a new instance packs and evaluates only its numeric
         // base values until a script is assigned.
         this.startScript = null;
         this.stepWidthScript = null;
         this.stepCountScript = null;
         this.complianceScript = null;
         this.powerComplianceScript = null;
      }

      /// <summary>
      /// Used by Clone. The base part is built from x by the base copy constructor, and the script
      /// strings are copied here, so the clone keeps the same mix of numbers and scripts.
      /// </summary>
      protected SmuSecondaryISweepScript(SmuSecondaryISweepScript x)
         : base(x)
      {
         this.startScript = x.startScript;
         this.stepWidthScript = x.stepWidthScript;
         this.stepCountScript = x.stepCountScript;
         this.complianceScript = x.complianceScript;
         this.powerComplianceScript = x.powerComplianceScript;
      }

      // public properties

      [XmlIgnore]
      public override DataLib.IQualifiedDouble Start
      {
         get
         {
            return base.Start;
         }
         set
         {
            base.Start = value;
            // Clearing the script means Pack now writes this number, and Evaluate no longer
            // overwrites it with a script result.
            this.StartScript = null;
         }
      }

      /// <summary>
      /// Setting this does not touch the base Start value, which keeps its old number until
      /// Evaluate writes the script result into it.
      /// </summary>
      public string StartScript
      {
         get
         {
            return this.startScript;
         }
         set
         {
            this.startScript = value;
         }
      }

      [XmlIgnore]
      public override DataLib.IQualifiedDouble Stop
      {
         get
         {
            // Stop has no setter in this class. While start, step width or step count is held as
            // script text, the getter returns NaN with an InvalidValidityQualifier instead of the
            // base value. Only with all three null does it return base.Stop. Compliance scripts do
            // not affect it.
            if (
               this.startScript != null ||
               this.stepWidthScript != null ||
               this.stepCountScript != null)
            {
               return new DataLib.FullScaleQualifiedDouble(double.NaN, new DataLib.InvalidValidityQualifier());
            }

            return base.Stop;
         }
      }

      [XmlIgnore]
      public override DataLib.IQualifiedDouble StepWidth
      {
         get
         {
            return base.StepWidth;
         }
         set
         {
            base.StepWidth = value;
            // Same rule as Start: a numeric width replaces a pending width script for both Pack
            // and Evaluate.
            this.StepWidthScript = null;
         }
      }

      public string StepWidthScript
      {
         get
         {
            return this.stepWidthScript;
         }
         set
         {
            this.stepWidthScript = value;
         }
      }

      [XmlIgnore]
      public override DataLib.IQualifiedDouble StepCount
      {
         get
         {
            return base.StepCount;
         }
         set
         {
            base.StepCount = value;
            // Same rule for the count. A later UnpackStepCount with a number goes through this
            // setter and so also drops a count script.
            this.StepCountScript = null;
         }
      }

      public string StepCountScript
      {
         get
         {
            return this.stepCountScript;
         }
         set
         {
            this.stepCountScript = value;
         }
      }

      [XmlIgnore]
      public override DataLib.IQualifiedDouble Compliance
      {
         get
         {
            return base.Compliance;
         }
         set
         {
            base.Compliance = value;
            this.ComplianceScript = null;
         }
      }

      public string ComplianceScript
      {
         get
         {
            return this.complianceScript;
         }
         set
         {
            this.complianceScript = value;
         }
      }

      [XmlIgnore]
      public override DataLib.IQualifiedDouble PowerCompliance
      {
         get
         {
            return base.PowerCompliance;
         }
         set
         {
            base.PowerCompliance = value;
            this.PowerComplianceScript = null;
         }
      }

      public string PowerComplianceScript
      {
         get
         {
            return this.powerComplianceScript;
         }
         set
         {
            // Text is stored as script only when base.ParseAsPowerCompliance rejects it with
            // ArgumentException. For text that the call accepts, the script field is not assigned
            // here.
            try
            {
               base.ParseAsPowerCompliance(value);
            }
            catch (ArgumentException)
            {
               this.powerComplianceScript = value;

               return;
            }
         }
      }

      // IIndependent

      public override object Clone()
      {
         // Going through the protected copy constructor carries the script strings along with the
         // base settings.
         return new SmuSecondaryISweepScript(this);
      }

      // IScript

      public void Evaluate(IScriptContext context)
      {
         // Scripts are evaluated in a fixed order: start, the step pair, compliance, then power
         // compliance. An exception from one stops the rest, and results already written to the
         // base stay written.
         Throw.ForNull(context);

         this.EvaluateStartScript(context);
         // Width and count are handled in one method so that, when both are scripts, they reach
         // the setup together in a single SetStep call.
         this.EvaluateStepScripts(context);
         this.EvaluateComplianceScript(context);
         this.EvaluatePowerComplianceScript(context);
      }

      // IPackable

      public void Pack(TransportLib.IParameterPack package)
      {
         Throw.ForNull(package);

         // Each setting is packed under the same key whatever form it has. Unpack tells the forms
         // apart by first trying to read the parameter as a string.
         if (this.StartScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Start",
                  DataModels.ParameterType.Normal,
                  this.StartScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.Start",
                  DataModels.ParameterType.Normal,
                  ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Start.Value);
         }

         // Count and Step are packed as separate keys. Unpack recombines them in UnpackStep when
         // both keys are present.
         if (this.StepCountScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Count",
                  DataModels.ParameterType.Normal,
                  this.StepCountScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.Count",
                  DataModels.ParameterType.Normal,
                  this.StepCount.Value);
         }

         if (this.StepWidthScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Step",
                  DataModels.ParameterType.Normal,
                  this.StepWidthScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.Step",
                  DataModels.ParameterType.Normal,
                  ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).StepWidth.Value);
         }

         if (this.ComplianceScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.Compliance",
                  DataModels.ParameterType.Normal,
                  this.ComplianceScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.Compliance",
                  DataModels.ParameterType.Normal,
                  ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Compliance.Value);
         }

         if (this.PowerComplianceScript != null)
         {
            package.AddParameter(
                  "Measurement.Secondary.PowerCompliance",
                  DataModels.ParameterType.Normal,
                  this.PowerComplianceScript);
         }
         else
         {
            package.AddParameter(
                  "Measurement.Secondary.PowerCompliance",
                  DataModels.ParameterType.Normal,
                  ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).PowerCompliance.Value);
         }
      }

      public void Unpack(TransportLib.IParameterPack package)
      {
         Throw.ForNull(package);

         // A missing key leaves the current value untouched, so a package holding only some keys
         // updates only those settings.
         TransportLib.Parameter start = package.Parameters["Measurement.Secondary.Start"];
         if (start != null)
         {
            // A non-null text read means a script was packed. A null result sends the code to the
            // numeric read below.
            string scriptValue = null;
            start.GetValue(ref scriptValue);

            if (scriptValue != null)
            {
               this.StartScript = scriptValue;
            }
            else
            {
               // The current Start value is passed by reference as the starting value of the
               // numeric read.
               double normalValue = ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Start.Value;
               start.GetValue(ref normalValue);
               ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Start = new DataLib.FullScaleQualifiedDouble(normalValue);
            }
         }

         TransportLib.Parameter stepWidth = package.Parameters["Measurement.Secondary.Step"];
         TransportLib.Parameter stepCount = package.Parameters["Measurement.Secondary.Count"];
         // When both step keys are present they are handled as a pair, so that width and count
         // reach the setup through SetStep together. A single key is applied on its own.
         if (stepWidth != null && stepCount != null)
         {
            this.UnpackStep(stepWidth, stepCount);
         }
         else if (stepWidth != null)
         {
            this.UnpackStepWidth(stepWidth);
         }
         else if (stepCount != null)
         {
            this.UnpackStepCount(stepCount);
         }

         TransportLib.Parameter compliance = package.Parameters["Measurement.Secondary.Compliance"];
         if (compliance != null)
         {
            string scriptValue = null;
            compliance.GetValue(ref scriptValue);

            if (scriptValue != null)
            {
               this.ComplianceScript = scriptValue;
            }
            else
            {
               double normalValue = ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Compliance.Value;
               compliance.GetValue(ref normalValue);
               ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).Compliance = new DataLib.FullScaleQualifiedDouble(normalValue);
            }
         }

         // Power compliance is handled last, so the return after storing its script text leaves no
         // other key unread.
         TransportLib.Parameter powerCompliance = package.Parameters["Measurement.Secondary.PowerCompliance"];
         if (powerCompliance != null)
         {
            string scriptValue = null;
            powerCompliance.GetValue(ref scriptValue);

            if (scriptValue != null)
            {
               this.PowerComplianceScript = scriptValue;

               return;
            }

            double normalValue = ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).PowerCompliance.Value;
            powerCompliance.GetValue(ref normalValue);
            // If the base setter rejects the packed number with SmuPwrCmpOutOfRangeException, a
            // magnitude up to WrongMaxPower is replaced by RightMaxPower rather than kept as
            // packed. Anything larger is rethrown.
            try
            {
               ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).PowerCompliance = new DataLib.FullScaleQualifiedDouble(normalValue);
            }
            catch (InstrLib.Spa.Primitives.ServiceInterface.SmuPwrCmpOutOfRangeException x)
            {
               // In SMU V2.0, power compliance setpoint range is allows 0 to 4. The range was extended
               // from 0 to 2 W only for the primary SMU channel. But program cannot check which channel
               // is selected as the primary SMU channel and the SMU version used for the PC-IV analysis.
               // So, auto unpacking mechanism checks the value range again and if the packed value is
               // between 2 and 4 does not raise an exception.
               if (Math.Abs(normalValue) <= IvSweepTestSetupTransportTraits.PowerComplianceRange.WrongMaxPower)
               {
                  ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).PowerCompliance = new DataLib.FullScaleQualifiedDouble(IvSweepTestSetupTransportTraits.PowerComplianceRange.RightMaxPower);
               }
               else
               {
                  throw x;
               }
            }
         }
      }

      /// <summary>
      /// Both parameters are read twice, once as text and once as a number seeded from the current
      /// value. The four combinations below then decide what is stored.
      /// </summary>
      private void UnpackStep(TransportLib.Parameter width, TransportLib.Parameter count)
      {
         string widthScript = null;
         double widthValue = ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).StepWidth.Value;
         width.GetValue(ref widthScript);
         width.GetValue(ref widthValue);

         string countScript = null;
         double countValue = this.StepCount.Value;
         count.GetValue(ref countScript);
         count.GetValue(ref countValue);

         // Both numeric: for example, packed width 0.5 and count 11 give SetStep(0.5, 11), and no
         // script is stored.
         if (widthScript == null && countScript == null)
         {
            this.SetStep(
                  new DataLib.FullScaleQualifiedDouble(widthValue),
                  new DataLib.FullScaleQualifiedDouble(countValue));
            return;
         }

         // Width is a script: SetStep gets width 0 with the packed count. The width text is stored
         // afterwards, and Evaluate later writes the script result into the width.
         if (widthScript != null && countScript == null)
         {
            this.SetStep(
                  new DataLib.FullScaleQualifiedDouble(0),
                  new DataLib.FullScaleQualifiedDouble(countValue));
            this.StepWidthScript = widthScript;
            return;
         }

         // Count is a script: SetStep gets the packed width with count 1. The count text is stored
         // afterwards, and Evaluate later writes the script result into the count.
         if (widthScript == null && countScript != null)
         {
            this.SetStep(
                  new DataLib.FullScaleQualifiedDouble(widthValue),
                  new DataLib.FullScaleQualifiedDouble(1));
            this.StepCountScript = countScript;
            return;
         }

         // Both are scripts: no SetStep here, so the base width and count keep their current
         // values. Later, Evaluate runs both scripts and applies them with one SetStep call.
         this.StepWidthScript = widthScript;
         this.StepCountScript = countScript;
      }

      /// <summary>
      /// Used when only the Step key was packed, with the same text-then-number order as the other
      /// keys.
      /// </summary>
      private void UnpackStepWidth(TransportLib.Parameter item)
      {
         string scriptValue = null;
         item.GetValue(ref scriptValue);

         if (scriptValue != null)
         {
            this.StepWidthScript = scriptValue;
         }
         else
         {
            double normalValue = ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).StepWidth.Value;
            item.GetValue(ref normalValue);
            ((InstrLib.AgB1500A.Primitives.SmuSecondarySweepSetup)this).StepWidth = new DataLib.FullScaleQualifiedDouble(normalValue);
         }
      }

      /// <summary>
      /// Used when only the Count key was packed. The numeric branch assigns through this class's
      /// StepCount setter, which also clears any count script held before.
      /// </summary>
      private void UnpackStepCount(TransportLib.Parameter item)
      {
         string scriptValue = null;
         item.GetValue(ref scriptValue);

         if (scriptValue != null)
         {
            this.StepCountScript = scriptValue;
         }
         else
         {
            double normalValue = this.StepCount.Value;
            item.GetValue(ref normalValue);
            this.StepCount = new DataLib.FullScaleQualifiedDouble(normalValue);
         }
      }

      // internal members

      private void EvaluateStartScript(IScriptContext context)
      {
         // A null script leaves the current Start untouched.
         if (this.startScript == null)
         {
            return;
         }

         try
         {
            // Assigning through base.Start skips this class's override, so the start script stays
            // stored and Evaluate can run it again with another context.
            base.Start = context.EvaluateAsNumeric(this.startScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      private void EvaluateStepScripts(IScriptContext context)
      {
         // With both step scripts, the width is evaluated before the count (C# evaluates arguments
         // left to right), and both are applied with one SetStep call.
         if (this.stepCountScript != null && this.stepWidthScript != null)
         {
            this.SetStep(context.EvaluateAsNumeric(this.stepWidthScript), context.EvaluateAsNumeric(this.stepCountScript));
            return;
         }

         // Otherwise at most one of the two is a script, and it is assigned alone. The count is
         // evaluated before the width.
         this.EvaluateStepCountScript(context);
         this.EvaluateStepWidthScript(context);
      }

      private void EvaluateStepCountScript(IScriptContext context)
      {
         if (this.stepCountScript == null)
         {
            return;
         }

         try
         {
            // Same base-property route as for Start, so the count script is kept after evaluation.
            base.StepCount = context.EvaluateAsNumeric(this.stepCountScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      private void EvaluateStepWidthScript(IScriptContext context)
      {
         if (this.stepWidthScript == null)
         {
            return;
         }

         try
         {
            base.StepWidth = context.EvaluateAsNumeric(this.stepWidthScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      private void EvaluateComplianceScript(IScriptContext context)
      {
         if (this.complianceScript == null)
         {
            return;
         }

         try
         {
            base.Compliance = context.EvaluateAsNumeric(this.complianceScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      private void EvaluatePowerComplianceScript(IScriptContext context)
      {
         if (this.powerComplianceScript == null)
         {
            return;
         }

         try
         {
            // The result goes straight to base.PowerCompliance, without the ParseAsPowerCompliance
            // call that the script setter makes.
            base.PowerCompliance = context.EvaluateAsNumeric(this.powerComplianceScript);
         }
         catch (ScriptLib.NonNumericScriptException)
         {
            throw;
         }
      }

      /// <summary>
      /// Each field holds the script text for one setting, or null while the numeric base value is
      /// in use.
      /// </summary>
      private string startScript;
      private string stepWidthScript;
      private string stepCountScript;
      private string complianceScript;
      private string powerComplianceScript;
   }
}
