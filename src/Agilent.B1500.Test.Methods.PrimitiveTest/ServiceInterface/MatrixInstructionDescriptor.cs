/*
 * Holds the six switching-matrix instructions as shared static instances. It builds a fresh set of
 * all six on each request and maps a name back to its instance by scanning that set. Parse returns
 * the same object a field holds, so callers can compare instructions by reference.
 */
using System;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {

	/// <summary>The instructions of a switching matrix control setup; Name round-trips through Parse.</summary>
	public
	class MatrixInstructionDescriptor : Descriptor, IMatrixInstructionDescriptor {

		public static readonly MatrixInstructionDescriptor SwitchSetup = new MatrixInstructionDescriptor("SwitchSetup");
		public static readonly MatrixInstructionDescriptor CloseRange = new MatrixInstructionDescriptor("CloseRange");
		public static readonly MatrixInstructionDescriptor OpenAll = new MatrixInstructionDescriptor("OpenAll");
		public static readonly MatrixInstructionDescriptor OpenInput = new MatrixInstructionDescriptor("OpenInput");
		public static readonly MatrixInstructionDescriptor OpenOutput = new MatrixInstructionDescriptor("OpenOutput");
		public static readonly MatrixInstructionDescriptor OpenRange = new MatrixInstructionDescriptor("OpenRange");

		/// <summary>The instruction of a new instruction.</summary>
		public static readonly MatrixInstructionDescriptor DefaultInstruction = OpenAll;

		/// <summary>
		/// Private, so the six static fields are the only instances; Parse relies on that.
		/// </summary>
		private MatrixInstructionDescriptor(string name)
			: base(name) {
		}

		/// <summary>Every instruction, in a new set.</summary>
		public static IMatrixInstructionDescriptorSet InstructionSet {
			get {
				// A new set on every call, so a caller that adds to it leaves later calls
				// unaffected.
				InstructionDescriptorSet set = new InstructionDescriptorSet();
				set.Add(SwitchSetup);
				set.Add(CloseRange);
				set.Add(OpenAll);
				set.Add(OpenInput);
				set.Add(OpenOutput);
				set.Add(OpenRange);
				return set;
			}
		}

		/// <summary>The instruction named name; ArgumentException for any other text.</summary>
		public static MatrixInstructionDescriptor Parse(string name) {
			// Exact, case-sensitive match: "OpenAll" returns the OpenAll field, but "openall"
			// falls through to the exception.
			IMatrixInstructionDescriptorSet set = InstructionSet;
			for (int i = 0; i < set.Count; i++) {
				if (set[i].Name == name) {
					return (MatrixInstructionDescriptor)set[i];
				}
			}
			throw new ArgumentException("Not a matrix instruction: " + (name ?? "(null)"), "name");
		}

		/// <summary>
		/// Private set type, so callers see only the interface.
		/// </summary>
		private class InstructionDescriptorSet : DescriptorSet, IMatrixInstructionDescriptorSet {
		}

	}

}
