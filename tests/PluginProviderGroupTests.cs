/*
 * Checks StandardPrimitiveTestPluginProviderGroup, which maps keywords prefixed "Primitive Test"
 * to program component providers whose components carry a test setup plugin. A listed keyword can
 * be run as a setup, and the group answers only for its own keywords and components. A provider
 * accepts only plugins of its own kind.
 */
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class PluginProviderGroupTests
	{
		[Fact]
		public void CreatesASetupThroughTheProviderOfAKeywordThatRuns()
		{
			IDefaultProgramComponentProviderGroup group = new StandardPrimitiveTestPluginProviderGroup();
			StringWriter listed = new StringWriter();
			Program.ListPlugins(group, listed);

			// Running this keyword's default I/V Sweep yields 11 I1 points.
			AnalysisSuite suite = Program.RunPlugin(group, "Primitive Test I/V Sweep", new StringWriter());

			Assert.Contains("\tPrimitive Test I/V Sweep", listed.ToString());
			Assert.Equal(11, SetupFiles.Vector(suite, "I1")[0].Length);
		}

		[Fact]
		public void AnswersOnlyForItsOwnKeywordsAndComponents()
		{
			IDefaultProgramComponentProviderGroup group = new StandardPrimitiveTestPluginProviderGroup();
			IProgramComponent component = group.GetProgramComponentProvider("Primitive Test I/V Sweep").CreateProgramComponent();

			// Without the "Primitive Test" prefix the keyword is not the group's, so no provider
			// comes back.
			Assert.Null(group.GetProgramComponentProvider("I/V Sweep"));
			Assert.False(group.HasProgramComponentProvider("Primitive Test No Such Test"));
			ITestSetupPlugin matrix = new MatrixTestSetupPluginProvider().CreateTestSetupPlugin();

			Assert.True(group.HasProgramComponentProvider(component));
			// The component is a PluginSocket whose Plugin the I/V Sweep provider recognises,
			// while a matrix plugin or null is turned away.
			Assert.True(new IvSweepTestSetupPluginProvider().CanCreate(((PluginSocket)component).Plugin));
			Assert.False(new IvSweepTestSetupPluginProvider().CanCreate(matrix));
			Assert.False(new IvSweepTestSetupPluginProvider().CanCreate(null));
		}
	}
}
