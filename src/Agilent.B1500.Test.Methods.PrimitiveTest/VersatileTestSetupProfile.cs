using System;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using CodeModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CodeModule;
using DataModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.DataModule;
using Agilent.B1500.Transport.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Versatile test setup profile.
	/// </summary>
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	[System.Runtime.InteropServices.Guid("01067CA2-2A0F-4e3f-A240-7565BD25E917")]
	[XmlRoot("VersatileTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class VersatileTestSetupProfile : PrimitiveTestSetupProfile
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetupProfile"/> class.
		/// </summary>
		public VersatileTestSetupProfile()
			: base(new VersatileTestProfile())
		{	// No argument.
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetupProfile"/> class as a copy of an existing object.
		/// </summary>
		/// <param name="x">
		/// A <see cref="VersatileTestSetupProfile"/> object to copy from.
		/// </param>
		protected VersatileTestSetupProfile(VersatileTestSetupProfile x)
			: base(x)
		{	// No argument.
		}

		/// <summary>
		/// Returns a 'deep' copy of this object.
		/// </summary>
		/// <returns>
		/// A copy of this object, of type <see cref="VersatileTestSetupProfile"/>.
		/// </returns>
		public override object Clone()
		{
			// The copy is made through the protected copy constructor, so the clone keeps the
			// VersatileTestSetupProfile type. What gets copied is decided by the base copy
			// constructor.
			return new VersatileTestSetupProfile(this);
		}
	}

	///<summary>
	/// The definitions of names of transport properties that are used 
	/// in transferring data between Versatile test setup and script.
	///</summary>
	public class VersatileTestSetupTransportTraits : PrimitiveTestSetupTransportTraits
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetupTransportTraits"/> class.
		/// </summary>
		public VersatileTestSetupTransportTraits()
		{	// No argument.
		}

		#region Attributes
		/// <summary>
		/// Provides property names for unit information.
		/// </summary>
		public class Channel
		{
			/// <summary>
			/// The property name for storing information of unit.
			/// </summary>
			public const string Scope = "Channel.";

			/// <summary>
			/// The property name for storing the type of unit.
			/// </summary>
			public const string UnitType = "Channel.UnitType";

			/// <summary>
			/// The property name for storing the name of unit.
			/// </summary>
			public const string Unit = "Channel.Unit";

			/// <summary>
			/// The property name for storing the physical instrument name of unit.
			/// </summary>
			public const string IName = "Channel.IName";
			/// <summary>
			/// The property name for storing the user name of unit.
			/// </summary>
			public const string VName = "Channel.VName";
			/// <summary>
			/// The property name for storing the query acquisition time of unit.
			/// </summary>
			public const string Time = "Channel.Time";
			/// <summary>
			/// The property name for storing the preference for measurement channel name.
			/// </summary>
			public const string Index = "Channel.Index";
			/// <summary>
			/// Provides identifiers to indicate instrument unit types.
			/// </summary>
			public class UnitTypes
			{
				/// <summary>
				/// Represents SMU channel.
				/// </summary>
				public const string Smu = "SMU";
				/// <summary>
				/// Represents Cmu channel.
				/// </summary>
				public const string Cmu = "CMU";
				/// <summary>
				/// Represents SPGU unit.
				/// </summary>
				public const string Spgu = "SPGU";
			}
		}

		/// <summary>
		/// Provides property names for virtual instrument observable.
		/// </summary>
		public class Observable
		{
			/// <summary>
			/// The property name for storing information of observable.
			/// </summary>
			public const string Scope = "Observable.";

			/// <summary>
			/// The property name for storing the acquisition channel.
			/// </summary>
			public const string Unit = "Observable.Unit";

			/// <summary>
			/// The property name for storing the observable function.
			/// </summary>
			public const string Type = "Observable.Type";

			/// <summary>
			/// The property name for storing the integer type code of observable function.
			/// </summary>
			public const string TypeCode = "Observable.TypeCode";

			/// <summary>
			/// The property name for storing the expression of observable.
			/// </summary>
			public const string Name = "Observable.Name";
		}

		/// <summary>
		/// Provides property names for measurement method control.
		/// </summary>
		public new class Measurement : PrimitiveTestSetupTransportTraits.Measurement
		{
			/// <summary>
			/// Provides property names for measurement procedures.
			/// </summary>
			public class Procedure
			{
				/// <summary>
				/// The property name for storing information of measurement procedures.
				/// </summary>
				public const string Scope = "Measurement.Procedure.";

				/// <summary>
				/// The property name for storing mnemonic string of primary method.
				/// Mnemonic string means a string token passed to CalWiz remodeling tool.
				/// See also <see cref="Channel.IName"/> for secondary methods.
				/// </summary>
				public const string Mnemonic = "Measurement.Procedure.Mnemonic";
				
				/// <summary>
				/// The property name for storing arugment values of CalWizable method.
				/// See also: <see cref="Channel.VName"/> for secondary methods.
				/// </summary>
				public const string Arguments = "Measurement.Procedure.Arguments";

				/// <summary>
				/// The property name for storing availability of this method setup for primary setup.
				/// </summary>
				public const string Enabled = "Measurement.Procedure.Enabled";
			}

			/// <summary>
			/// Provides property name for optional options to perform primary method.
			/// </summary>
			public class ProcedureOption
			{
				/// <summary>
				/// The procedure scope prefix.
				/// </summary>
				public const string Scope = "Measurement.ProcedureOption.";

				/// <summary>
				/// The property name for storing whether this test setup can be primary setup of a CalWiz procedure.
				/// </summary>
				public const string PrimarySetup = "Measurement.ProcedureOption.PrimarySetup";
			}
			/// <summary>
			/// This class holds the property names for post-output state. Retention is composed
			/// from Scope as "Measurement.PostOutput.Retension". That text is the stored property
			/// name, so changing either constant changes which property is read and written.
			/// </summary>
			public class PostOutput
			{
				/// <summary>
				/// Post output scope prefix.
				/// </summary>
				public const string Scope = "Measurement.PostOutput.";

				/// <summary>
				/// The property name for storing post output state.
				/// </summary>
				public const string Retention = Scope + "Retension";
			}
		}
		#endregion
	}
}
