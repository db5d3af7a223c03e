/*
 * Exposes four read-only parts of a test setup: its auto analysis setup, its data process
 * definition, its output definition and its setup profile. Each property has only a getter, so the
 * interface offers no way to swap a part. Callers reach the setup's name, description and test
 * profile through Profile.
 */
using System;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface IPrimitiveTestSetup {

		IAutoAnalysisSetup AutoAnalysis { get; }
		IDataProcessDefinition DataProcessDefinition { get; }
		IOutputDefinition Output { get; }
		/// <summary>
		/// Gives the settable Name and Description and the read-only TestProfile of
		/// IPrimitiveTestSetupProfile.
		/// </summary>
		IPrimitiveTestSetupProfile Profile { get; }

	}

}
