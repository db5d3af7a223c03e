/*
 * Saved form of the open-all instruction; it adds no fields to the instruction name that the base
 * class holds.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;


    [Serializable]
    public class MatrixOpenAllData : MatrixInstructionData
    {
        public MatrixOpenAllData()
            : base(MatrixInstructionDescriptor.OpenAll.Name)
        { }

        private MatrixOpenAllData(MatrixOpenAllData x)
            : base(x)
        {}


        /// <summary>
        /// Writes only what the base Pack writes, because this type has no parameters of its own.
        /// </summary>
        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            base.Pack(package, index);
        }

        public override void Unpack(IParameterPack package, int index)
        {
            // nothing to do
        }

        public override object Clone()
        {
            return new MatrixOpenAllData(this);
        }
    }
}
