/*
 * Checks the example catalog two ways. Listing it prints each test's name, description and icon
 * separated by tabs, and importing an envelope whose package no catalog test reads answers null.
 */
using System.IO;
using Agilent.B1500.Test.Methods.PrimitiveTest.Example;
using Xunit;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Tests
{
	public class CatalogTests
	{
		[Fact]
		public void ListsEachTestWithDescriptionAndIcon()
		{
			StringWriter output = new StringWriter();
			Program.List(new StandardPrimitiveTestCatalog(), output);

			Assert.Contains("I/V Sweep\tI/V Sweep Measurement using SMU(s)\ticon 16x16", output.ToString());
		}

		[Fact]
		public void ImportOfAPackageNoTestReadsGivesNothing()
		{
			Transport.TestSetup envelope = new Transport.TestSetup("x", new Transport.PrimitiveTestSetup("No Such Test"));

			Assert.Null(new StandardPrimitiveTestCatalog().ImportSetup(envelope));
		}
	}
}
