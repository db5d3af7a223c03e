using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// This class provides the "getter" for test context and plugin.
	/// </summary>
	/// 
	public class IvSweepTestProvider : PrimitiveTestProvider
	{
		/// <summary>
		/// Primary and only constructor that takes our profile as a component.
		/// </summary>
		/// 
		public IvSweepTestProvider(): base(new IvSweepTestProfile()) {}


		public override object Clone() {

			// Returns this same instance rather than a copy, so every holder of a clone shares one
			// provider.
			return this;
		}

		public override PrimitiveTestSetup CreateSetup() {

			return new IvSweepTestSetup(Setup.GlobalContext);
		}

		public override PrimitiveTestSetup CreateSetup(Agilent.B1500.Transport.PrimitiveTestSetup package) {

			Throw.ForNull(package);

			// A package named for another test yields null rather than an exception.
			if(package.Name != IvSweepTestProfile.Name) return null;

			// Built without Setup.GlobalContext, unlike the parameterless overload above.
			IvSweepTestSetup setup = new IvSweepTestSetup();

			setup.Import(package);

			return setup;
		}
	}
}
