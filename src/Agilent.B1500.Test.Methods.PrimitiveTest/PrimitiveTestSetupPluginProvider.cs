/*
 * Abstract base for primitive test setup plugin providers. It adds a KeywordPrefix constant and
 * passes copies through to TestSetupPluginProvider.
 */
using System.Xml.Serialization ;
using Agilent.B1500.DataModels ;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot( "PrimitiveTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	public abstract class PrimitiveTestSetupPluginProvider
		: TestSetupPluginProvider
	{
		public const string KeywordPrefix = "Primitive Test" ;

		protected PrimitiveTestSetupPluginProvider()
		{}	

		protected PrimitiveTestSetupPluginProvider( PrimitiveTestSetupPluginProvider x )
			: base( x )
		{}	
	}
}
