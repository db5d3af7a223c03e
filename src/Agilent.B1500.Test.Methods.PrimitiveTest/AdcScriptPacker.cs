using System;

using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
/// <summary>
/// Represents a class to pack/unpack <see cref="AdcScript">AdcScript</see> objects by an <see cref="IParameterPack">IParameterPack</see> interface.
/// </summary>
/// <remarks>
/// This class has two static methods that take instances of <see cref="CmuAdcScript">CmuAdcScript</see> and
/// <see cref="AdcScript">AdcScript</see> and pack/unpack them using an in instance of <see cref="IParameterPack">IParameterPack</see>.
/// </remarks>
public class AdcScriptPacker
{
    /// <summary>
    /// Packs two <see cref="CmuAdcScript">CmuAdcScript</see> and <see cref="AdcScript">AdcScript</see> objects
    /// into an <see cref="IParameterPack">IParameterPack</see>.
    /// </summary>
    /// <remarks>
    /// This method assigns 0 to the Unit Type A2830 which is a parameter of those classes packing/unpacking.
    /// </remarks>
    /// <param name="package"> an instance of <see cref="IParameterPack">IParameterPack</see> to pack into. </param>
    /// <param name="cmuAdc"> an instance of <see cref="CmuAdcScript">CmuAdcScript</see> to pack. </param>
    /// <param name="smuAdc"> an instance of <see cref="AdcScript">AdcScript</see> to pack. </param>
    ///
    /// <exception cref="System.ArgumentNullException">
    /// Any argument is a null reference.
    /// </exception>

    public static void Pack(IParameterPack package, CmuAdcScript cmuAdc, AdcScript smuAdc)
    {
        // Checking every argument first means nothing is added to the package when one of them is
        // null.
        Throw.ForNullArgs(package, cmuAdc, smuAdc);

        // Each script is packed under the same index as its UnitType entry, so Cmu gets 0 and Smu
        // gets 1.
        int unitIndex = 0;

        package.AddParameter("Measurement.Adc.UnitType", unitIndex, "Cmu");
        cmuAdc.Pack(package, unitIndex);
        unitIndex++;

        package.AddParameter("Measurement.Adc.UnitType", unitIndex, "Smu");
        smuAdc.Pack(package, unitIndex);
    }

    /// <summary>
    /// Unpacks two <see cref="CmuAdcScript">CmuAdcScript</see> and <see cref="AdcScript">AdcScript</see> objects
    /// from an <see cref="IParameterPack">IParameterPack</see>.
    /// </summary>
    /// <remarks>
    /// This method gets the index to unpack matched with the Unit Type A2830 from an <see cref="IParameterPack">IParameterPack</see>.
    /// </remarks>
    /// <param name="package"> an instance of <see cref="IParameterPack">IParameterPack</see> to unpack from. </param>
    /// <param name="cmuAdc"> an instance of <see cref="CmuAdcScript">CmuAdcScript</see> to unpack. </param>
    /// <param name="smuAdc"> an instance of <see cref="AdcScript">AdcScript</see> to unpack. </param>
    /// <param name="fallback"> When the unit type information is invalid or missing,
    ///                         unpack the soecified ADC setup object. </param>
    ///
    /// <exception cref="System.ArgumentNullException">
    /// Any argument is a null reference.
    /// </exception>

    public static void Unpack(IParameterPack package, CmuAdcScript cmuAdc, AdcScript smuAdc, IPackable fallback)
    {
        Throw.ForNullArgs(package, cmuAdc, smuAdc, fallback);

        int[] unitIndices = package.Parameters.IndicesOf("Measurement.Adc.UnitType");

        // With no UnitType entry, the whole package goes to fallback and neither script is
        // unpacked.
        if (unitIndices.Length < 1)
        {
            fallback.Unpack(package);

            return;
        }

        for (int unitIndiceIndex = 0; unitIndiceIndex < unitIndices.Length; unitIndiceIndex++)
        {
            string unitType = string.Empty;

            package.Parameters[unitIndices[unitIndiceIndex]].GetValue(ref unitType);

            // Unit types other than Cmu or Smu are skipped. If a type repeats, the same script is
            // unpacked again at each position.
            if (unitType == "Cmu")
            {
                // The index passed is the loop position among UnitType entries, not the value from
                // IndicesOf. It matches the index Pack gave each script (0, 1).
                cmuAdc.Unpack(package, unitIndiceIndex);
            }
            else if (unitType == "Smu")
            {
                smuAdc.Unpack(package, unitIndiceIndex);
            }
        }
    }     //end of method
}      //end of class
}
