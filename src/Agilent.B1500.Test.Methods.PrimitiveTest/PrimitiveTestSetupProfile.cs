/*
 * Holds a setup profile's name and description, and the primitive test profile they start from and
 * fall back to. The two Name setters differ: the interface setter runs the trimmed value through
 * VerifyName, while the public setter does not. SetName falls back to an empty string rather than
 * the test profile's name. Assign copies only name and description through the virtual
 * AssignMembers, leaving the test profile untouched. The nested Binding narrows Bound to this
 * type.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Transport;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Instrumentation.Models;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[Guid("86820BA4-95DA-4abc-8165-F2143A114438")]
	[XmlRoot( "PrimitiveTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest" )]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	public abstract class PrimitiveTestSetupProfile
		: TestSetupProfile, IPrimitiveTestSetupProfile
	{
		private PrimitiveTestProfile testProfile ;
		private string name, description ;
		
		/// <summary>
		/// A null test profile is rejected before its name and description are read.
		/// </summary>
		protected PrimitiveTestSetupProfile( PrimitiveTestProfile testProfile ) 
		{
			Throw.ForNull( testProfile ) ;
			this.testProfile = testProfile ;

			name = testProfile.Name ;
			description = testProfile.Description ;
		}
		
		protected PrimitiveTestSetupProfile( PrimitiveTestSetupProfile x ) 
			: base( x )
		{
			// The copy shares the same test profile object rather than cloning it.
			testProfile = x.testProfile ;
			name = x.name ;
			description = x.description ;
		}

		#region IPrimitiveTestSetupProfile public properties
		[XmlIgnore]
		string IPrimitiveTestSetupProfile.Name
		{
			get { return name ; }

			set 
			{   
				// Null resets to the test profile's name; any other value is trimmed, then checked
				// by VerifyName.
				name = VerifyName( value == null ? testProfile.Name : value.Trim() ) ;
			}
		}

		public string Name
		{
			get { return name ; }
			// Same fallback and trimming as the interface setter, but without VerifyName.
			set { name = value == null ? testProfile.Name : value.Trim() ; }
		}

		[XmlIgnore]
		string IPrimitiveTestSetupProfile.Description
		{
			get { return description ; }
			// Null is stored as an empty string, so the getter never returns null after a set.
			set { description = value == null ? String.Empty : value ;}
		}
		
		public string Description
		{
			get { return description ; }
			set { description = value == null ? String.Empty : value ;}
		}

		[XmlIgnore]
		IPrimitiveTestProfile IPrimitiveTestSetupProfile.TestProfile
		{
			get { return testProfile ; }
		}

		public PrimitiveTestProfile TestProfile
		{
			get { return testProfile ; }
		}

		#endregion

		/// <summary>
		/// Rejects null, then copies through the virtual AssignMembers so subclasses can add
		/// members. Returns this.
		/// </summary>
		public PrimitiveTestSetupProfile Assign( PrimitiveTestSetupProfile x )
		{
			Throw.ForNull( x ) ;
			return AssignMembers( x ) ;
		}

		#region Protected Methods
		protected override string GetName()
		{
			return name ;
		}

		/// <summary>
		/// Null becomes an empty string here, while the Name setters fall back to the test
		/// profile's name.
		/// </summary>
		protected override string SetName( string value )
		{
			return name = value == null ? String.Empty : value.Trim() ;
		}

		protected override string GetDescription()
		{
			return description ;
		}

		protected override TestProfile GetTestProfile()
		{
			return testProfile ;
		}

		protected virtual PrimitiveTestSetupProfile AssignMembers( PrimitiveTestSetupProfile x )
		{
			name = x.name ;
			description = x.description ;
		
			return this ;
		}
		#endregion 

		[XmlRoot( "Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.PrimitiveTestSetupProfile" )]
		public class Binding
			: TestSetupProfile.Binding
		{
			public Binding() 
			{}
			
			public Binding( PrimitiveTestSetupProfile target )
				: base( target )
			{}
	
			protected Binding( Binding x )
				: base( x ) 
			{}
	
			/// <summary>
			/// A plain cast of the base's bound object; a bound object of another type throws
			/// InvalidCastException.
			/// </summary>
			public new PrimitiveTestSetupProfile Bound 
			{
				get { return ( PrimitiveTestSetupProfile ) base.Bound; }
			}

			public override TestSetupProfile.Binding Clone()
			{
					return new Binding( this ) ;
			}
		}//end of inner class
	}
}
