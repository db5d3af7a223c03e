/*
 * Plugin provider for C-V sweep test setups. It creates a plugin that wraps a new CvSweepTestSetup
 * built on Setup.GlobalContext, recognizes plugins whose setup is a CvSweepTestSetup, and reports
 * a test profile.
 */
using System ;
using System.Xml.Serialization ;
using System.Runtime.InteropServices ;
using Agilent.B1500.DataModels ;
using Agilent.B1500.Library ;
using Agilent.B1500.Library.ServiceInterface ;
using Agilent.B1500.Instrumentation.Models ;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives ;
using Agilent.B1500.Test.Methods ;
using Agilent.B1500.Test.Methods.ServiceInterface ;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface ;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[Guid( "039083E6-5FF4-45fe-B260-23D2CF7F0793" )]
	[XmlRoot( "CvSweepTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	[FunctionModule( typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false )]
	public class CvSweepTestSetupPluginProvider
		: PrimitiveTestSetupPluginProvider
	{
		/// <summary>
		/// Static, so every provider instance and every clone returns the same profile object.
		/// </summary>
		private static readonly CvSweepTestProfile testProfile = new CvSweepTestProfile() ;
	
		public CvSweepTestSetupPluginProvider()
		{ }
		
		protected CvSweepTestSetupPluginProvider( CvSweepTestSetupPluginProvider x )
			: base( x )
		{ }

		public override Object Clone()
		{
			return new CvSweepTestSetupPluginProvider( this ) ;
		}

		public override ITestSetupPlugin CreateTestSetupPlugin()
		{
			return new TestSetupPlugin(
				new CvSweepTestSetup( Setup.GlobalContext ) ) ;
		}
		
		/// <summary>
		/// A null plugin yields false instead of throwing. Because of the `is` test, subclasses of
		/// CvSweepTestSetup also match.
		/// </summary>
		public override bool CanCreate( ITestSetupPlugin plugin )
		{
			return ( plugin != null && plugin.TestSetup is CvSweepTestSetup ) ;
		}

		protected override TestProfile GetTestProfile()
		{
			return testProfile ;
		}
	}
}
