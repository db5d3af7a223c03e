/*
 * Supplies SPGU bias setups that support scripts by overriding the factory method of
 * SpguBiasSetupProvider. Code that asks this provider for a setup receives an SpguVBiasScript
 * built from the same setup context and SPGU descriptor. All other behaviour is inherited
 * unchanged.
 */
#region Using Directives

using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.InterOpModels.ApplicationTest;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

using AgMUT = Agilent.B1500.Analysis.Methods.ApplicationTest;
using AS_IF = Agilent.B1500.Analysis.Methods.ServiceInterface;
using ADSC = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Combination;
using ADSE = Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Extraction;
using ALIB = Agilent.B1500.Analysis.Methods.Library;
using ALIB_IF = Agilent.B1500.Analysis.Methods.Library.ServiceInterface;
using ALIB_DSC = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Combination;
using ALIB_DSE = Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Extraction;
using ASM = Agilent.B1500.Analysis.Methods;
using DM = Agilent.B1500.DataModels;
using DMC = Agilent.B1500.Compression.DataModels;
using F = Agilent.B1500.Library;
using F_IF = Agilent.B1500.Library.ServiceInterface;
using FC = Agilent.B1500.Compression.Library;
using I = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using IA = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using IA220x = Agilent.B1500.Instrumentation.Models.AgB220xA.Intrinsics;
using IF = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using IS = Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using MT = Agilent.B1500.Test.Methods;
using S_IF = Agilent.B1500.Scripting.ServiceInterface;
using SI = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using SP = Agilent.B1500.Scripting.Program;
using T = Agilent.B1500.Transport;
using T_IF = Agilent.B1500.Transport.ServiceInterface;

#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// Only Create is overridden; everything else comes from SpguBiasSetupProvider.
    /// </summary>
    public class SpguBiasScriptProvider : SpguBiasSetupProvider
    {
        #region Public Members

        //******************************************************************************

        protected override ChannelUnitBiasSetup Create(ISetupContext context, IF.SpguDescriptor spguDscr)
        {
            // The context and SPGU descriptor are passed on unchanged. The new SpguVBiasScript is
            // returned as the ChannelUnitBiasSetup type that the base provider works with.
            return new SpguVBiasScript(context, spguDscr);
        } // Create

        #endregion // Public Members
    } // SpguBiasScriptProvider
}
