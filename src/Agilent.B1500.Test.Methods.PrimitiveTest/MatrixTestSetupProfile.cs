/*
 * Profile object for the matrix test setup. The default constructor hands a fresh
 * MatrixTestProfile to the base, and the copy constructor and Clone leave all copying to the base
 * profile.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using TSM = Agilent.B1500.Test.Methods;
using TSA = Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {

	[
	Guid("FB463D0A-F72B-4597-A4D3-1D92DB149629"),
	XmlRoot("MatrixTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest"),
	FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile), ModificationControl=false)
	]
	public class MatrixTestSetupProfile : PrimitiveTestSetupProfile {

		/// <summary>
		/// Each profile gets its own MatrixTestProfile, unlike the plug-in provider, which returns
		/// one static instance.
		/// </summary>
		public MatrixTestSetupProfile() : base(new MatrixTestProfile()) {}
		
		protected MatrixTestSetupProfile(MatrixTestSetupProfile x) : base(x) {}
		
		public override object Clone() {
			return new MatrixTestSetupProfile(this);
		}
	}
}
