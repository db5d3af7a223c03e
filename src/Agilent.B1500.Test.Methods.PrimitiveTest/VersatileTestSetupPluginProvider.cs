using System;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using CodeModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.CodeModule;
using DataModule = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.DataModule;
using Agilent.B1500.Test.Methods.ServiceInterface;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Measurement setup plugin provider for Versatile test setup.
	/// </summary>
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	[System.Runtime.InteropServices.Guid("5B4AE33A-461F-4067-A292-BBF44055711E")]
	[XmlRoot("VersatileTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class VersatileTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetupPluginProvider"/> class.
		/// </summary>
		public VersatileTestSetupPluginProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VersatileTestSetupPluginProvider"/> class.
		/// </summary>
		/// <param name="x">
		/// A programming object to be copied.
		/// </param>
		protected VersatileTestSetupPluginProvider(VersatileTestSetupPluginProvider x)
			: base(x)
		{
		}

		#region IVersatileTestSetupPluginProvider Overrides

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns>
		/// A copy of this object, of type <see cref="VersatileTestSetupPluginProvider"/>.
		/// </returns>
		public override object Clone()
		{
			return new VersatileTestSetupPluginProvider(this);
		}

		/// <summary>
		/// Returns a new instance of an Versatile test setup plugin.
		/// </summary>
		/// <returns>
		/// An object that implements the <see cref="ITestSetupPlugin"/> interface.
		/// </returns>
		public override ITestSetupPlugin CreateTestSetupPlugin()
		{
			// The plugin's setup uses the minimum construction with the global context, not the
			// parameterless constructor.
			return new TestSetupPlugin(new VersatileTestSetup(Setup.GlobalContext));
		}

		/// <summary>
		/// Specify whether a measurement plugin object, presumably generated
		/// in the earlier <see cref="CreateTestSetupPlugin"/> method call, can be
		/// created by this provider.
		/// </summary>
		/// <param name="plugin">
		/// A plugin object to verify that this provider can create it.
		/// </param>
		/// <returns>
		/// <b>true</b> if the object passed is identifiable by this provider; otherwise, <b>false</b>.
		/// </returns>
		public override bool CanCreate(ITestSetupPlugin plugin)
		{
			// A null plugin gives false. Types derived from VersatileTestSetup also match, because
			// the check uses "is".
			return plugin != null && plugin.TestSetup is VersatileTestSetup;
		}
		#endregion

		#region Abstract Method Overrides
		/// <summary>
		/// Retrives versatile test profile
		/// </summary>
		/// <returns>
		/// Test profile object corresponding to this provider
		/// </returns>
		protected override TestProfile GetTestProfile()
		{
			return testProfile;
		}
		#endregion

		/// <summary>
		/// One static profile is shared by every provider instance and by every clone.
		/// </summary>
		static private readonly VersatileTestProfile testProfile =
			new VersatileTestProfile();
	}
}
