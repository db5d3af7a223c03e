using System.Xml.Serialization;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// MatrixPresetManager is a managing class for matrix preset provider.
	/// </summary>
	public class MatrixPresetManager
	{
		#region MatrixPresetProvider management
		/// <summary>
		/// Matrix preset list.
		/// </summary>
		private static MatrixPresetListSet presets;
		/// <summary>
		/// Gets the preset list.
		/// </summary>
		public static MatrixPresetListSet Presets
		{
			get
			{
				// Loaded on first access and kept in the static field until Terminate or Reset.
				if (presets != null)
				{
					return presets;
				}
				return presets = RecallPresets();
			}
		}
		/// <summary>
		/// Terminates and clean up the managing system.
		/// </summary>
		public static void Terminate()
		{
			if (presets != null)
			{
				// Terminate writes the set out before dropping it. Reset drops it without saving,
				// and the next access reloads it.
				presets.Save();
				presets = null;
			}
		}
		/// <summary>
		/// Syncs the managing system to the file system.
		/// </summary>
		public static void Sync()
		{
			if (presets == null)
			{
				presets = RecallPresets();
			}
			else
			{
				presets.Save();
			}
		}
		/// <summary>
		/// Resets the managing system.
		/// </summary>
		public static void Reset()
		{
			presets = null;
		}
		/// <summary>
		/// Recalls matrix presets.
		/// </summary>
		/// <returns></returns>
		private static MatrixPresetListSet RecallPresets()
		{
			try
			{
				return (MatrixPresetListSet)FunctionModule.CreateDefaultModuleInstance(typeof(MatrixPresetListSet));
			}
			catch (ModuleNotFoundException)
			{
				// With no default module instance there is an empty set, whose EffectiveList adds
				// an unnamed list on first read.
				return new MatrixPresetListSet();
			}
		}
		#endregion
	}
}
