/*
 * Defines the parameter-name keys under which matrix instructions are stored in transport
 * packages; every key other than Scope begins with the Scope prefix.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public class MatrixTestSetupTransportTraits : PrimitiveTestSetupTransportTraits {

		public MatrixTestSetupTransportTraits() {}

		public class Instruction {
			/// <summary>
			/// Ends with a dot so it can prefix a field name; for example, Scope + "Name" equals
			/// Name.
			/// </summary>
			public const String  Scope = "Instruction.";
			public const String  Name = "Instruction.Name";
			public const String  Input = "Instruction.Input";
			public const String  Outputs = "Instruction.Outputs";
			public const String  From = "Instruction.From";
			public const String  To = "Instruction.To";
			public const String  Rule = "Instruction.Rule";			
		}
	}
}
