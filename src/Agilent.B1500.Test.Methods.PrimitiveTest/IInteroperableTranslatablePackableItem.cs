using System;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Transport;
using IPackableItem = Agilent.B1500.Test.Methods.IPackableItem;


namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// Marker Interface that has a promise to implement <see cref="ITranslatablePackableItem"/> and
	/// implement <see cref="IInteroperableTranslatablePackableItem.Unpack(IParameterPack, int, TranslationSet, IParameterTranslatorSet)"/> and 
	/// <see cref="IInteroperableTranslatablePackableItem.Pack(IParameterPack, int, TranslationSet)"/>
	/// </summary>
	public interface IInteroperableTranslatablePackableItem : ITranslatablePackableItem, IPackableItem
	{
		/// <summary>
		/// Import the values to items in the collection from a data package.
		/// </summary>
		/// <param name="package">A parameter pack from which the items are read.</param>
		/// <param name="index">An index for parameters that have more than one data groups.</param>
		/// <param name="translations">
		/// A <see cref="TranslationSet"/> object that specifies translation rule for
		/// transportation of packable items.
		/// </param>
		/// <param name="translators">
		/// A <see cref="IParameterTranslatorSet"/> object that specifies translation rule for
		/// transportation of packable model items.
		/// </param>
		/// <exception cref="ArgumentNullException">package or translations is a null reference.</exception>
		/// <exception cref="ModelIncompatibilityException">
		/// Mismatch detected in the number of items between this collection and the parameter package.
		/// </exception>
		void Unpack(IParameterPack package, int index, TranslationSet translations, IParameterTranslatorSet translators);
	}
}
