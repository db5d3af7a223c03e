/*
 * Static argument guards: ArgumentNullException for a null argument, and ArgumentException for an
 * unbindable binding or for a null element inside an array.
 */
using System;
using Agilent.B1500.Library;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class Throw
	{
		public static void ForNotBindable(ModuleBinding binding)
		{
			ForNull(binding);

			if (false == binding.IsBindable)
				throw new ArgumentException();
		}

		/// <summary>
		/// A null array throws ArgumentNullException, because that check runs outside the try. A
		/// null element comes out as ArgumentException, because the catch converts it.
		/// </summary>
		public static void ForNotBindableItem(ModuleBinding[] array)
		{
			ForNull(array);

			try
			{
				foreach (ModuleBinding binding in array)
					ForNotBindable(binding);
			}
			catch (ArgumentNullException)
			{
				throw new ArgumentException();
			}
		}

		public static void ForNull(object x)
		{
			if (null == x)
				throw new ArgumentNullException();
		}

		/// <summary>
		/// Same conversion as ForNotBindableItem: a null element becomes ArgumentException.
		/// </summary>
		public static void ForNullItem(Array array)
		{
			ForNull(array);

			try
			{
				foreach (object item in array)
					ForNull(item);
			}
			catch (ArgumentNullException)
			{
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// A null params array is accepted without error; each supplied element must be non-null.
		/// </summary>
		public static void ForNullArgs(params object[] objs)
		{
			if (null == objs)
				return;

			foreach (object item in objs)
				ForNull(item);
		}
	}
}
