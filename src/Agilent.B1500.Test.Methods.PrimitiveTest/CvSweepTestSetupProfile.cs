/*
 * Setup profile for C-V sweep tests. Each new instance builds its own CvSweepTestProfile, from
 * which the base takes the starting name and description. Clone goes through the base copy
 * constructor, which shares the source's test profile and copies the name and description.
 */
using System ;
using System.Xml.Serialization ;
using System.Runtime.InteropServices ;
using Agilent.B1500.Library ;
using Agilent.B1500.Nls ;
using Agilent.B1500.Library.ServiceInterface ;
using Agilent.B1500.Instrumentation.Models ;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives ;
using Agilent.B1500.Test.Methods ;
using Agilent.B1500.DataModels ;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface ;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[Guid("E0C6EF5C-463F-4aac-B74F-E029264BF78D")]
	[XmlRoot( "CvSweepTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public class CvSweepTestSetupProfile 
		: PrimitiveTestSetupProfile 
	{
		public CvSweepTestSetupProfile() 
			: base( new CvSweepTestProfile() ) 
		{}

		protected CvSweepTestSetupProfile( CvSweepTestSetupProfile x ) 
			: base( x )
		{}
		
		public override Object Clone()
		{
			return new CvSweepTestSetupProfile( this ) ;
		} 
	}
}
