/*
 * Script-capable form of SpguVPulseBiasSetup that adds no scripts of its own. Evaluate and Unpack
 * do nothing, and Pack writes the constant 0.0 under "Measurement.Bias.Source" at the given index.
 */
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("SpguVPulseBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SpguVPulseBiasScript : SpguVPulseBiasSetup, ISpguVPulseBiasScript
	{
		public SpguVPulseBiasScript()
		{
		}
		
		protected SpguVPulseBiasScript(SpguVPulseBiasScript x)
			: base(x)
		{
		}

		/// <summary>
		/// Cloning through the copy constructor keeps the derived type.
		/// </summary>
		public override object Clone()
		{
			return new SpguVPulseBiasScript(this);
		}

		public void Evaluate(IScriptContext context)
		{
		}
		
		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			
			package.AddParameter("Measurement.Bias.Source", index, 0.0);
		}

        public void Unpack(IParameterPack package, int index)
        {
        }
	}
}
