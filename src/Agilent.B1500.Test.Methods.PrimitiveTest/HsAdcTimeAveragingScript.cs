/*
 * Time-averaging setting for the high-speed ADC whose coefficient may be held as a script string
 * instead of a number. Assigning Coeff clears the script. Evaluate turns the script into a number
 * through the script context and then calls CommitSetting.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot( "HsAdcTimeAveragingScript" , Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public class HsAdcTimeAveragingScript : HsAdcTimeAveragingSetup , IHsAdcTimeAveragingScript , IScript
	{
		private String coeffScript;
		public HsAdcTimeAveragingScript ( ) : base( )
		{
			coeffScript = null;
		}
		protected HsAdcTimeAveragingScript( HsAdcTimeAveragingScript x ) : base(x)
		{
			coeffScript = x.coeffScript;
		}
		[XmlIgnore]
		public override IQualifiedDouble Coeff
		{
			// A fixed coefficient replaces any pending script.
			set { base.Coeff = value; coeffScript = null; }
			get { return base.Coeff; }
		}
		public String CoeffScript
		{
			set { coeffScript = value; }
			get { return coeffScript; }
		}
		public override Object Clone()
		{
			return new HsAdcTimeAveragingScript(this);
		}
		public void Evaluate( IScriptContext context )
		{
			Throw.ForNull(context);
			EvaluateCoeffScript(context);
			// CommitSetting runs even when there was no script to evaluate.
			CommitSetting();
		}
		private void EvaluateCoeffScript( IScriptContext context )
		{
			if ( coeffScript == null )
				return;
			try
			{
				// Writes base.Coeff directly, bypassing the override, so the script is kept for
				// later evaluations.
				base.Coeff = context.EvaluateAsNumeric(coeffScript);
			}
			catch ( NonNumericScriptException )
			{
				throw;
			}
		}
	}
}
