// The host example's part for the I/V list sweep: the lists a list sweep forces are the host's vector variables, given on
// the command line as comma separated numbers (run <file> VL=0,0.5,1,2) and named by the setup file's sources
// (Measurement.Primary.Sources[0] = "VL").
using System.Globalization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Example
{
	public static partial class Program
	{
		// A host variable: a number, or a vector of the numbers of a comma separated list.
		public static IdentifiableScriptObject ParseVariable(string name, string value)
		{
			if (value.IndexOf(',') < 0)
			{
				return new Variable(name, new QualifiedDouble(double.Parse(value, CultureInfo.InvariantCulture)));
			}
			string[] items = value.Split(',');
			IQualifiedDouble[] vector = new IQualifiedDouble[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				vector[i] = new QualifiedDouble(double.Parse(items[i], CultureInfo.InvariantCulture));
			}
			return new Constant(name, new VectorDataType(new QualifiedDoubleVectorCollection(new IQualifiedDouble[][] { vector })));
		}
	}
}
