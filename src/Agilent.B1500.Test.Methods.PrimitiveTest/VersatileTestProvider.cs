/*
 * Creates VersatileTestSetup instances, either fresh on Setup.GlobalContext or imported from a
 * transport package whose name matches the profile name.
 */
#region Using Directives

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

#endregion Using Directives

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class VersatileTestProvider : PrimitiveTestProvider
	{
		#region  Public Methods -      Construction

		public VersatileTestProvider()
			: base( new VersatileTestProfile() )
		{ }

		#endregion  Public Methods -      Construction

		#region  Public Methods

		#region  Public Methods -      System.ICloneable

		/// <summary>
		/// Returns the same instance rather than a copy.
		/// </summary>
		public override object Clone()
		{
			return this;
		}

		#endregion  Public Methods -      System.ICloneable

		#region  Public Methods -      IPrimitiveTestProvider

		public override PrimitiveTestSetup CreateSetup()
		{
			return new VersatileTestSetup( Setup.GlobalContext );
		}

		/// <summary>
		/// A null package throws. A package for another profile gets null rather than an exception;
		/// a matching one is imported into a setup built with the parameterless constructor.
		/// </summary>
		public override PrimitiveTestSetup CreateSetup( Transport.PrimitiveTestSetup package )
		{
			Throw.ForNull( package );

			if ( package.Name != VersatileTestProfile.Name )
				return null;
			else
			{
				VersatileTestSetup setup = new VersatileTestSetup();

				setup.Import( package );
				return setup;
			}
		}

		#endregion  Public Methods -      IPrimitiveTestProvider

		#endregion  Public Methods
	}
}
