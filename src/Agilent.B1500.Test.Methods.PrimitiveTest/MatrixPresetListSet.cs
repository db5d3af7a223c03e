using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Xml.Serialization;


using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	/// <summary>
	/// MatrixPresetListSet provides a set of MatrixPresetList.
	/// </summary>
	[XmlRoot("MatrixPresetListSet", 
		Namespace="Agilent.B1500.Test.Methods.PrimitiveTest"),
	 Guid("E3B009D4-3AEB-497e-898D-C7951CFB69D3"),
	 FunctionModule(typeof(CodeModule), typeof(DataModule),
		typeof(PrivateProfile), ModificationControl=false)
	]
	public class MatrixPresetListSet : FunctionModule, IMatrixPresetListSet
	{
		#region Construction
		/// <summary>
		/// MatrixPresetListSet is constructed.
		/// </summary>
		public MatrixPresetListSet()
		{
			// The mutex guards both bindings and effectiveListIndex. A Mutex is owned per thread
			// and can be re-entered by its owner, so a helper called while it is held can take it
			// again without blocking.
			mutex = new System.Threading.Mutex();
			bindings = new System.Collections.ArrayList();
			effectiveListIndex = 0;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the MatrixPresetList set. This property is provided for serialization.
		/// </summary>
		public MatrixPresetList.Binding[] Bindings
		{
			get
			{
				mutex.WaitOne();
				try
				{
					// Hands out a new array, so later changes to the set do not show up in an
					// array a caller already holds.
					return (MatrixPresetList.Binding[])bindings.ToArray(typeof(MatrixPresetList.Binding));
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
			set
			{
				// Validation runs before the mutex is taken and before Clear. A rejected array
				// leaves the current bindings as they were.
				ThrowForInconsistency(value);
				mutex.WaitOne();
				try
				{
					bindings.Clear();
					bindings.AddRange(value);
					// Keeps the bindings in the order given by BindingComparer, which index
					// lookups rely on. effectiveListIndex keeps its number; GetEffectiveList
					// clamps it if it now points past the end.
					bindings.Sort(new BindingComparer());
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}

		#region interface IMatrixPresetListSet
		[XmlIgnore]
		IMatrixPresetList IMatrixPresetListSet.EffectiveList
		{
			get
			{
				return EffectiveList;
			}
			set
			{
				// Anything that is not a MatrixPresetList becomes null here. IndexOf then finds no
				// match, and SetEffectiveList throws ArgumentException.
				EffectiveList = value as MatrixPresetList;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the effective MatrixPresetList on memory.
		/// If this set has no MatrixPresetList, a new unnamed MatrixPresetList is
		/// automatically generated and set as an effective list.
		/// </summary>
		[XmlIgnore]
		public MatrixPresetList EffectiveList
		{
			get
			{
				bool saveNeeded = false;
				mutex.WaitOne();
				try
				{
					// Checked before GetEffectiveList, because on an empty set that call adds an
					// unnamed list. The flag lets the new list be saved once the mutex is
					// released.
					saveNeeded = (bindings.Count == 0);
					return GetEffectiveList();
				}
				finally
				{
					mutex.ReleaseMutex();
					if (saveNeeded)
					{
						Save();
					}
				}
			}
			set
			{
				mutex.WaitOne();
				try
				{
					SetEffectiveList(value);
				}
				finally
				{
					mutex.ReleaseMutex();
				}
				// Only reached when SetEffectiveList accepted the value. Save runs outside the
				// mutex.
				Save();
			}
		}

		/// <summary>
		/// Gets or sets the effective MatrixPresetList index on memory.
		/// </summary>
		public int EffectiveListIndex
		{
			get
			{
				return effectiveListIndex;
			}
			set
			{
				// Stored without a range check. An index at or past the end is clamped to the last
				// list when read through GetEffectiveList.
				effectiveListIndex = value;
			}
		}
		#endregion

		#region Excutions

		#region interface IMatrixPresetListSet
		IMatrixPresetList[] IMatrixPresetListSet.Enumerate()
		{
			// Builds a new IMatrixPresetList[] instead of returning the MatrixPresetList[] itself,
			// so the returned array accepts any IMatrixPresetList on store.
			MatrixPresetList[] bindings = Enumerate();
			IMatrixPresetList[] ret = new IMatrixPresetList[bindings.Length];
			bindings.CopyTo(ret, 0);
			return ret;
		}
		#endregion
		/// <summary>
		/// Enumerates the MatrixPresetList's.
		/// </summary>
		/// <returns> MatrixPresetList's</returns>
		public MatrixPresetList[] Enumerate()
		{
			mutex.WaitOne();
			try
			{
				return this.EnumerateBounds();
			}
			finally
			{
				mutex.ReleaseMutex();
			}
		}

		#region interface IMatrixPresetListSet
		IMatrixPresetList IMatrixPresetListSet.Add(string name)
		{
			return this.Add(name);
		}
		#endregion
		/// <summary>
		/// Sets an other MatrixPresetList name.
		/// </summary>
		/// <param name="ohsl">MatrixPresetList</param>
		/// <param name="name">An other name to rename</param>
		public void SetName(IMatrixPresetList ohsl, string name)
		{
			// Null becomes empty and spaces are trimmed before comparing. Renaming to the same
			// name plus spaces returns before any lock or transaction.
			name = ((name == null)? string.Empty: name.Trim());
			if (((IDescriptor)ohsl).Name == name)
			{
				return;
			}
			mutex.WaitOne();
			ITransaction transaction = LibraryManager.BeginTransaction();
			try
			{
				int i = this.IndexOf(ohsl);
				if (i < 0)
				{
					throw new ArgumentException();
				}
				// The unchanged-name case has already returned, so any match here belongs to a
				// different list.
				if (this.Find(name) >= 0)
				{
					throw new DuplicateMatrixPresetListNameException(name);
				}
				MatrixPresetList bound = this.GetBound(i);
				bound.Name = name;
				Save();
			}
			catch (FunctionLibraryException)
			{
				transaction.Rollback();
				throw; //Internal error
			}
			finally
			{
				transaction.Commit();
				mutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// Adds an new MatrixPresetList.
		/// If a name is invalid (i.e. null, duplicated, and leading/trailing
		/// spaces (tab)), an exceptions is occurred.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>MatrixPresetList</returns>
		public MatrixPresetList Add(string name)
		{
			mutex.WaitOne();
			ITransaction transaction = LibraryManager.BeginTransaction();
			try
			{
				// The effective list is captured by reference before adding, because AddBinding
				// re-sorts and indexes shift. Example: [B, C] with B effective at 0, Add("A")
				// gives [A, B, C], and the finally moves the index to 1. On an empty set this call
				// first adds the unnamed list.
				MatrixPresetList effective = this.GetEffectiveList();
				try
				{
					MatrixPresetList ret = this.AddBinding((name == null)? string.Empty: name.Trim());
					Save();
					return ret;
				}
				finally
				{
					this.SetEffectiveList(effective);
				}
			}
			catch (FunctionLibraryException)
			{
				transaction.Rollback();
				throw;  // Internal error
			}
			finally
			{
				transaction.Commit();
				mutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// Removes an other MatrixPresetList. If the effective list was
		/// removed, an new effective list is automatically generated.
		/// </summary>
		/// <param name="ohsl">MatrixPresetList</param>
		public void Remove(IMatrixPresetList ohsl)
		{
			mutex.WaitOne();
			ITransaction transaction = LibraryManager.BeginTransaction();
			try
			{
				// When the effective list is the one removed, the index is left as is. Example:
				// [A, B, C] with C effective at 2; after removal the count is 2, so the next read
				// clamps the index to 1 (B). Removing A at 0 makes B effective.
				MatrixPresetList effective = this.GetEffectiveList();
				try
				{
					if (object.ReferenceEquals(effective, ohsl))
					{
						effective = null;
					}
					this.RemoveBound(ohsl);
					Save();
				}
				finally
				{
					if (effective != null)
					{
						this.SetEffectiveList(effective);
					}
				}
			}
			catch (FunctionLibraryException)
			{
				transaction.Rollback();
				throw; // Internal error
			}
			finally
			{
				transaction.Commit();
				mutex.ReleaseMutex();
			}
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Disposes the resources consumed by this MatrixPresetListSet.
		/// </summary>
		/// <param name="disposing"> disposing flag </param>
		protected override void Dispose(bool disposing)
		{
			// Setting mutex to null keeps a second Dispose from closing it again.
			if (disposing && mutex != null)
			{
				mutex.Close();
				mutex = null;
			}

			base.Dispose (disposing); // It must be called at the end.
		}
		/// <summary>
		/// Gets the bound MatrixPresetList by an index.
		/// </summary>
		/// <param name="index">index</param>
		/// <returns>the bound MatrixPresetList</returns>
		private MatrixPresetList GetBound(int index)
		{
			return ((MatrixPresetList.Binding)bindings[index]).Bound;
		}
		/// <summary>
		/// Gets an index of a bound MatrixPresetList.
		/// </summary>
		/// <param name="ohsl">MatrixPresetList</param>
		/// <returns>an index: -1 means not found.</returns>
		private int IndexOf(IMatrixPresetList ohsl)
		{
			for (int i=0; i<bindings.Count; i++)
			{
				// Matches by reference, not by name. A different object with the same name is not
				// found.
				if (object.ReferenceEquals(this.GetBound(i), ohsl))
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Gets an index of a bound MatrixPresetList.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>an index: -1 means not found.</returns>
		private int Find(string name)
		{
			for (int i=0; i<bindings.Count; i++)
			{
				// Exact, case-sensitive string match. Callers trim the name before passing it.
				if (this.GetBound(i).Name == name)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Enumerates the bound MatrixPresetList.
		/// </summary>
		/// <returns>bound MatrixPresetLists</returns>
		private MatrixPresetList[] EnumerateBounds()
		{
			MatrixPresetList[] rets = new MatrixPresetList[bindings.Count];
			for (int i=0; i<rets.Length; i++)
			{
				rets[i] = this.GetBound(i);
			}
			return rets;
		}
		/// <summary>
		/// Gets an effective MatrixPresetList.
		/// </summary>
		/// <returns>effective MatrixPresetList</returns>
		private MatrixPresetList GetEffectiveList()
		{
			// Never returns null. An empty set gets an unnamed list, which becomes effective. This
			// changes bindings without saving, so callers must save.
			if (bindings.Count == 0)
			{
				this.AddBinding(string.Empty);
				return this.GetBound(effectiveListIndex = 0);
			}
			else if (effectiveListIndex >= bindings.Count)
			{
				// The clamped index is written back. Example: index 5 with 3 lists becomes 2.
				return this.GetBound(effectiveListIndex = bindings.Count - 1);
			}
			return this.GetBound(effectiveListIndex);
		}
		/// <summary>
		/// Sets an effective MatrixPresetList.
		/// </summary>
		/// <param name="ohsl">MatrixPresetList</param>
		private void SetEffectiveList(IMatrixPresetList ohsl)
		{
			int i = this.IndexOf(ohsl);
			if (i < 0)
			{
				throw new ArgumentException();
			}
			effectiveListIndex = i;
		}
		/// <summary>
		/// Adds and Binds an unwrapped new MatrixPresetList.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>MatrixPresetList</returns>
		private MatrixPresetList AddBinding(string name)
		{
			if (this.Find(name) >= 0)
			{
				throw new DuplicateMatrixPresetListNameException(name);
			}
			MatrixPresetList ret = new MatrixPresetList(name, string.Empty);
			bindings.Add(new MatrixPresetList.Binding(ret));
			// Re-sorted after every add, so the new list's index is not always the last.
			bindings.Sort(new BindingComparer());
			return ret;
		}
		/// <summary>
		/// Removes and Unbind an unwrapped MatrixPresetList.
		/// </summary>
		/// <param name="ohsl">MatrixPresetList</param>
		private void RemoveBound(IMatrixPresetList ohsl)
		{
			int i = this.IndexOf(ohsl);
			if (i < 0)
			{
				return;
			}
			MatrixPresetList bound = this.GetBound(i);
			// The binding is dropped from the set before bound.Remove(), so it is already unbound
			// if Remove throws.
			bindings.RemoveAt(i);
			bound.Remove();
		}
		/// <summary>
		/// Throws an exception if there is a binding inconsistency in the specified MatrixPresetList bindings.
		/// </summary>
		/// <param name="bindings">MatrixPresetList bindings to verify</param>
		private static void ThrowForInconsistency(MatrixPresetList.Binding[] bindings)
		{
			Throw.ForNullItem(bindings);
			try
			{
				// Compares each pair once. Any two bound lists whose CompareTo returns 0 make the
				// array inconsistent.
				for (int i=0; i<bindings.Length; i++)
				{
					for (int j=i+1; j<bindings.Length; j++)
					{
						if (bindings[i].Bound.CompareTo(bindings[j].Bound) == 0)
						{
							throw new ArgumentException();
						}
					}
				}
			}
			catch (ModuleNotFoundException)
			{
				// A binding whose module cannot be resolved is reported as ArgumentException, the
				// same as a duplicate.
				throw new ArgumentException();
			}
		}
		#endregion

		#region fields
		/// <summary>
		/// Mutex guarding the bindings
		/// </summary>
		private System.Threading.Mutex mutex;
		/// <summary>
		/// MatrixPresetList bindings
		/// </summary>
		private System.Collections.ArrayList bindings;
		/// <summary>
		/// Index of the effective MatrixPresetList
		/// </summary>
		private int effectiveListIndex;
		#endregion

		#region BindingComparer class
		/// <summary>
		/// BindingComparer helps Bindings to enumerate the bound MatrixPresetList in the name order. It makes a referece to Bindings.
		/// </summary>
		private class BindingComparer : System.Collections.IComparer
		{
			/// <summary>
			/// Compares two MatrixPresetList bindings.
			/// </summary>
			/// <param name="x">Object to compare</param>
			/// <param name="y">Object to compare</param>
			/// <returns>Comparison status: 0=x==y, other=x!=y</returns>
			public int Compare(object x, object y)
			{
				// Non-Binding arguments become null, and the resulting failure is rethrown as
				// ArgumentException. Under ArrayList.Sort that reaches the caller wrapped in
				// InvalidOperationException.
				MatrixPresetList.Binding xx = x as MatrixPresetList.Binding;
				MatrixPresetList.Binding yy = y as MatrixPresetList.Binding;
				try
				{
					return xx.Bound.CompareTo(yy.Bound);
				}
				catch
				{
					throw new ArgumentException();
				}
			}
		}
		#endregion
	}
}
