/*
 * Keeps an ordered, persisted list of bindings to matrix preset sequence items and lets callers
 * read, reorder, key and transfer them between sequences. Every public member that touches the
 * bindings list takes the instance mutex first, and the edit methods (all but the Bindings setter)
 * call Save after changing the list, whose OnSaved hook signals the Changed event. Operations
 * between two sequences also take the static transfer lock, then the source mutex, then the
 * destination mutex, and moves save the destination before removing from and saving the source.
 * Items are matched across sequences by profile name, and a same-named item already in the
 * destination is removed and replaced in its own slot.
 */
#region Using Directives
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Test.Methods.ServiceInterface;

using PS = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
#endregion

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    //-----------------------------------------------------------------------------------------------------

    // [PA] Interface
    #region MatrixPresetSequence
    [Guid("FE3F7A13-1D55-4600-AF8F-C8D760EC2ACA")]
    [FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl=false)]
    [XmlRoot("MatrixPresetSequence", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MatrixPresetSequence:FunctionModule, PS.IMatrixPresetSequence
    {
        /// <summary>
        /// Auto-reset signal set by OnSaved and reset by OnInitialized; a single waiter wakes after
        /// a save, and saves made before anyone waits collapse into one signal.
        /// </summary>
        private AutoResetEvent changed;
        /// <summary>
        /// Guards bindings; every public read or edit of the list holds it, and transfers hold the
        /// destination's mutex as well.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Holds MatrixPresetSequenceItem.Binding objects in sequence order; the private helpers
        /// cast each element to that type.
        /// </summary>
        private ArrayList bindings;
        /// <summary>
        /// Shared by all instances so that only one cross-sequence Move or Copy runs at a time;
        /// since each of them takes two mutexes, serializing them keeps two sequences transferring
        /// to each other from waiting on each other's mutex.
        /// </summary>
        private static readonly object transfer = new object();

        public MatrixPresetSequence():base()
        {
            changed = new AutoResetEvent(false);
            mutex = new Mutex();

            bindings = new ArrayList();
        }

        // [TP] Public Type
        #region Binding
        [XmlRoot("Binding", Namespace="Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPresetSequence")]
        public class Binding:ModuleBinding, ICloneable
        {
            public Binding()
            :base()
            {
            }

            public Binding(MatrixPresetSequence target)
            :base(target)
            {
            }

            /// <summary>
            /// Builds a new binding from the same ModuleId; Clone relies on this.
            /// </summary>
            protected Binding(Binding x)
            :base(x.ModuleId)
            {
            }

            public MatrixPresetSequence    Bound
            {
                get { return (MatrixPresetSequence)FunctionModule; }
            }

            public virtual Binding Clone()
            {
                return new Binding(this);
            }

            #region ICloneable Members
            object ICloneable.Clone()
            {
                return Clone();
            }
            #endregion
        }
        #endregion
        #region Public Property
        /// <summary>
        /// The getter returns a fresh array snapshot taken under the mutex; the setter replaces the
        /// whole list with a new ArrayList built from the given array, without saving or signalling
        /// Changed.
        /// </summary>
        public MatrixPresetSequenceItem.Binding[]  Bindings
        {
            get
            {
                mutex.WaitOne();
                try
                {
                    return (MatrixPresetSequenceItem.Binding[])bindings.ToArray(typeof(MatrixPresetSequenceItem.Binding));
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            set
            {
                // Checked before the mutex is taken, so a rejected array leaves the list
                // untouched.
                Throw.ForNotBindableItem(value);
                mutex.WaitOne();
                try
                {
                    bindings = new ArrayList(value);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
        #endregion

        #region IMatrixPresetSequence members
        
        #region Operative
        /// <summary>
        /// Callers wait on this to learn that the sequence was saved; it is excluded from XML
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public AutoResetEvent   Changed
        {
            get { return changed; }
        }

        public int  Count
        {
            get
            {
                mutex.WaitOne();
                try
                {
                    return bindings.Count;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        PS.IMatrixPresetSequenceItem PS.IMatrixPresetSequence.this[int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Resolves the binding at index to its item; an index outside 0..Count-1 throws from the
        /// ArrayList indexer.
        /// </summary>
        public MatrixPresetSequenceItem this[int index]
        {
            get
            {
                mutex.WaitOne();
                try
                {
                    return BoundAt(index);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Counts items whose Subjected flag is set, resolving every binding under a single hold of
        /// the mutex.
        /// </summary>
        public int  CountSubjected()
        {
            mutex.WaitOne();
            try
            {
                int	count = 0;
                for(int i=0; i<bindings.Count; i++)
                    if(BoundAt(i).Subjected)
                        count++;
                return count;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Matches by reference to the bound item and returns -1 when it is absent.
        /// </summary>
        public int  IndexOf(PS.IMatrixPresetSequenceItem item)
        {
            mutex.WaitOne();
            try
            {
                return IndexOfBound(item);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the first position whose item profile name equals name exactly, or -1.
        /// </summary>
        public int  IndexOf(string name)
        {
            mutex.WaitOne();
            try
            {
                return IndexOfBound(name);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        #endregion

        #region Managing Items
        /// <summary>
        /// Persists the item, appends a binding to it at the end, then saves the sequence.
        /// </summary>
        public void Add(MatrixPresetSequenceItem item)
        {
            Throw.ForNull(item);
            mutex.WaitOne();
            try
            {
                AddBinding(item);
                Save();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Both indices must address existing slots, and to is the item's final position after
        /// removal. Example: [A,B,C] with from 0 and to 2 removes A to give [B,C], then inserts at
        /// 2 to give [B,C,A].
        /// </summary>
        public void Move(int from, int to)
        {
            mutex.WaitOne();
            try
            {
                // bounds check
                if(0 > from || from >= bindings.Count
                || 0 > to   || to   >= bindings.Count)
                    throw new ArgumentOutOfRangeException();

				// move
                Object	binding = bindings[from];
                bindings.RemoveAt(from);
                bindings.Insert(to, binding);

				// save to persistent storage
                Save();
			}
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Moves the specified bindings inside the sequence if step is not 0.
        /// Note that the binding moved as near as possible to the step.
        /// </summary>
        /// <param name="indices">target indices</param>
        /// <param name="step">step to move</param>
        /// <returns>real step moved</returns>
        public int   Move(int[] indices, int step)
        {
            mutex.WaitOne();
            try
            {
                // Validation runs first, so a null array throws ArgumentNullException even when
                // step is 0, and any out-of-range index throws before anything moves.
                AssertInRange(indices);
                // Returning here skips Save, so nothing is written when there is nothing to move.
                if(indices.Length==0 || step==0) return 0;

                // calculate the most close step
                if(0 < step)
                {
                    // Positive steps move the highest index first so earlier moves do not shift
                    // indices still to be processed, and the clamp keeps the highest index inside
                    // the list. Example: Count 5, indices {1,3}, step 4 sorts to {3,1}, max is
                    // 5-3-1 = 1, so step becomes 1; 3 goes to 4, then 1 goes to 2.
                    indices = SortDescending(indices);
                    int	max = bindings.Count - indices[0] - 1;
                    step = step < max ? step : max;
                }
                else
                {
                    // Negative steps mirror this: the lowest index moves first and may go no lower
                    // than 0. Example: indices {2,4} with step -5 give min -2, so 2 goes to 0 and
                    // then 4 goes to 2.
                    indices = SortAscending(indices);
                    int	min = -indices[0];
                    step = step > min ? step : min;
                }

                // move
                Object	binding;
                for(int i=0;i<indices.Length;i++)
                {
                    int	index = indices[i];
                    binding = bindings[index];
                    bindings.RemoveAt(index);
                    bindings.Insert(index+step, binding);
                }

                Save();
                // The caller gets the clamped step, which may be smaller in magnitude than the one
                // requested.
                return step;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        #endregion

        #region Moving Binding To Another Method
        /// <summary>
        /// Removes the first bound binding to item and calls the item's Remove; if item is not in
        /// the list nothing is removed, but the sequence is still saved. A
        /// non-MatrixPresetSequenceItem argument surfaces as ArgumentException.
        /// </summary>
        public void Remove(PS.IMatrixPresetSequenceItem item)
        {
            mutex.WaitOne();
            try
            {
                RemoveBound((MatrixPresetSequenceItem)item);
                Save();
            }
            catch(InvalidCastException)
            {
                throw new ArgumentException();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

		/// <summary>
		/// Moves the binding objects themselves, not clones. Each one is appended to the
		/// destination unless an item with the same profile name is there, in which case that item
		/// is removed (its Remove is called) and the moved binding takes its slot. A destination
		/// equal to this returns without change.
		/// </summary>
		public void Move(int[] indices, PS.IMatrixPresetSequence destination)
        {
            lock(transfer)
            {
            mutex.WaitOne();
            try
            {
                AssertInRange(indices);
                // Verify rejects null and non-MatrixPresetSequence destinations before the
                // destination mutex is taken.
                MatrixPresetSequence	desti = Verify(destination);
                if(this == desti) return;

                desti.mutex.WaitOne();
                try
                {
                    MatrixPresetSequenceItem.Binding[] moved
                        = new MatrixPresetSequenceItem.Binding[indices.Length];
                    for(int i=0; i<indices.Length; i++)
                    {
                        MatrixPresetSequenceItem.Binding    binding
                            = (MatrixPresetSequenceItem.Binding)bindings[indices[i]];

                        int index = desti.IndexOfBound(binding.Bound.Profile.Name);
                        if(index < 0)
                            desti.bindings.Add(binding);
                        else
                        {
                            desti.RemoveBoundAt(index);
                            desti.bindings.Insert(index, binding);
                        }

                        moved[i] = binding;
                    }
                    desti.Save();

                    // Removing by reference after the loop keeps the source indices valid while
                    // they are read; removing inside the loop would shift the later indices.
                    for(int i=0; i<moved.Length; i++)
                        bindings.Remove(moved[i]);
                    Save();
		        }
                finally
                {
                    desti.mutex.ReleaseMutex();
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            }
        }

		/// <summary>
		/// Moves a single binding; to may equal the destination Count to append. If the destination
		/// already holds an item with the same profile name, that item is removed and replaced in
		/// its own slot and to is ignored.
		/// </summary>
		public void Move(int from, PS.IMatrixPresetSequence destination, int to)
        {
            lock(transfer)
            {
            mutex.WaitOne();
            try
            {
                if(0 > from || from >= bindings.Count)
                    throw new ArgumentOutOfRangeException();

                MatrixPresetSequence	desti = Verify(destination);
                if(this == desti) return;

                desti.mutex.WaitOne();
                try
                {
                    // Checked only once the destination mutex is held, since the destination Count
                    // can change until then.
                    if(0 > to || to > desti.bindings.Count)
                        throw new ArgumentOutOfRangeException();

                    MatrixPresetSequenceItem.Binding    moved
                        = (MatrixPresetSequenceItem.Binding)bindings[from];

                    int index = desti.IndexOfBound(moved.Bound.Profile.Name);
                    if(index < 0)
                        desti.bindings.Insert(to, moved);
                    else
                    {
                        desti.RemoveBoundAt(index);
                        desti.bindings.Insert(index, moved);
                    }
                    desti.Save();

                    bindings.RemoveAt(from);
                    Save();
                }
                finally
                {
                    desti.mutex.ReleaseMutex();
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            }
        }

		/// <summary>
		/// Works like the multi-index Move, but inserts clones of the bindings and leaves the
		/// source list unchanged and unsaved; each clone is a new Binding built from the original's
		/// ModuleId.
		/// </summary>
		public void Copy(int[] indices, PS.IMatrixPresetSequence destination)
		{
            lock(transfer)
            {
            mutex.WaitOne();
            try
            {
                AssertInRange(indices);
                MatrixPresetSequence	desti = Verify(destination);
                if(this == desti) return;

                desti.mutex.WaitOne();
                try
                {
                    for(int i=0; i<indices.Length; i++)
                    {
                        MatrixPresetSequenceItem.Binding    copied
                            = (MatrixPresetSequenceItem.Binding)bindings[indices[i]];

                        int index = desti.IndexOfBound(copied.Bound.Profile.Name);
                        if(index < 0)
                            desti.bindings.Add(copied.Clone());
                        else
                        {
                            desti.RemoveBoundAt(index);
                            desti.bindings.Insert(index, copied.Clone());
                        }
                    }
                    desti.Save();
                }
                finally
                {
                    desti.mutex.ReleaseMutex();
                }
		    }
            finally
            {
                mutex.ReleaseMutex();
            }
            }
        }

		/// <summary>
		/// Single-binding counterpart of the copy above, with the same append position and
		/// same-name replacement rules as the single-binding Move.
		/// </summary>
		public void Copy(int from, PS.IMatrixPresetSequence destination, int to)
		{
            lock(transfer)
            {
            mutex.WaitOne();
            try
            {
                if(0 > from || from >= bindings.Count)
                    throw new ArgumentOutOfRangeException();

                MatrixPresetSequence	desti = Verify(destination);
                if(this == desti) return;

                desti.mutex.WaitOne();
                try
                {
                    if(0 > to || to > desti.bindings.Count)
                        throw new ArgumentOutOfRangeException();

                    MatrixPresetSequenceItem.Binding    copied
                        = (MatrixPresetSequenceItem.Binding)bindings[from];

                    int index = desti.IndexOfBound(copied.Bound.Profile.Name);
                    if(index < 0)
                        desti.bindings.Insert(to, copied.Clone());
                    else
                    {
                        desti.RemoveBoundAt(index);
                        desti.bindings.Insert(index, copied.Clone());
                    }
                    desti.Save();
                }
                finally
                {
                    desti.mutex.ReleaseMutex();
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            }
        }
        #endregion

        #region Swapping
        /// <summary>
        /// Replaces the item at index: the old item is taken out of the list and its Remove called
        /// before the new item is saved and inserted at the same position. An index outside
        /// 0..Count-1 throws from RemoveBoundAt before anything changes.
        /// </summary>
        public void SwapAt(int index, MatrixPresetSequenceItem item)
        {
            mutex.WaitOne();
            try
            {
                RemoveBoundAt(index);
                InsertBinding(index, item);
                Save();
            }
            catch(InvalidCastException)
            {
                throw new ArgumentException();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        #endregion

        #region Key
        /// <summary>
        /// Clears target's stored key if target is in this sequence, so its Key falls back to its
        /// profile name; the sequence is saved either way.
        /// </summary>
        public void ClearKey(PS.IMatrixPresetSequenceItem target)
        {
            mutex.WaitOne();
            try
            {
                ClearKeyOf(target);
                Save();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Keys are trimmed, and a null or blank value clears target's key instead of assigning
        /// one.
        /// </summary>
        public void AssignKey(PS.IMatrixPresetSequenceItem target, string value)
        {
            mutex.WaitOne();
            try
            {
                value = (value == null) ? String.Empty : value.Trim();
                if(value.Length == 0)
                    ClearKeyOf(target);
                else
                    AssignKeyTo(target, value);
                Save();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Compares against each item's effective Key, which is the profile name when no key is
        /// stored, and returns the first match or null.
        /// </summary>
        public MatrixPresetSequenceItem  FindByKey(string value)
        {
            mutex.WaitOne();
            try
            {
                // an empty key never matches, since AssignKey
                // clears the key when given an empty string
                value = (value == null) ? String.Empty : value.Trim();
                if(value.Length > 0)
                    for(int i=0, n=bindings.Count; i<n; i++)
                    {
                        MatrixPresetSequenceItem	item = BoundAt(i);
                        if(item.Key == value)
                            return item;
                    }
                return null;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        #endregion
        #endregion

        // [PA] Package Private
        #region MatrixPresetSequence members

        PS.IMatrixPresetSequenceItem[] PS.IMatrixPresetSequence.ToArray()
        {
            // Builds a separate interface-typed array from the snapshot returned by the public
            // ToArray.
            MatrixPresetSequenceItem[]  source = ToArray();
            PS.IMatrixPresetSequenceItem[]   dest = new PS.IMatrixPresetSequenceItem[source.Length];
            source.CopyTo(dest, 0);
            return dest;
        }


        /// <summary>
        /// Snapshot of the bound items in sequence order; later edits to the sequence do not change
        /// the returned array.
        /// </summary>
        public MatrixPresetSequenceItem[]  ToArray()
        {
            mutex.WaitOne();
            try
            {
                MatrixPresetSequenceItem[]	items
                    = new MatrixPresetSequenceItem[bindings.Count];
                for(int i=0; i<items.Length; i++)
                    items[i] = BoundAt(i);
                return items;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// On explicit disposal closes the mutex and the Changed event and nulls them, so a second
        /// Dispose does not close them again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(mutex != null)
                {
                    mutex.Close();
                    mutex = null;
                }

                if(changed != null)
                {
                    changed.Close();
                    changed = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resets Changed after the base initialization, so any signal left set before this point
        /// does not wake a waiter.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            changed.Reset();
        }

        /// <summary>
        /// Sets Changed after the base save handling, releasing one waiter.
        /// </summary>
        protected override void OnSaved()
        {
            base.OnSaved();
            changed.Set();
        }
        #endregion

        // [PR] Private
        private bool IsBoundAt(int index)
        {
            return ((MatrixPresetSequenceItem.Binding)bindings[index]).IsBound;
        }

        /// <summary>
        /// This and the helpers below take no lock; callers already hold the mutex, and during
        /// transfers the destination's mutex too.
        /// </summary>
        private MatrixPresetSequenceItem BoundAt(int index)
        {
            return ((MatrixPresetSequenceItem.Binding)bindings[index]).Bound;
        }

        private int IndexOfBound(PS.IMatrixPresetSequenceItem item)
        {
            for(int i=0; i<bindings.Count; i++)
                if(BoundAt(i) == item)
                    return i;
            return -1;
        }

        /// <summary>
        /// Used to match items across sequences by profile name; if names repeat, the first match
        /// wins.
        /// </summary>
        private int IndexOfBound(string name)
        {
            for(int i=0; i<bindings.Count; i++)
                if(BoundAt(i).Profile.Name == name)
                    return i;
            return -1;
        }

        /// <summary>
        /// The item is saved before the binding to it is created.
        /// </summary>
        private void AddBinding(MatrixPresetSequenceItem item)
        {
            item.Save();
            bindings.Add(new MatrixPresetSequenceItem.Binding(item));
        }

        private void InsertBinding(int index, MatrixPresetSequenceItem item)
        {
            // index may equal Count, which appends.
            if(0 > index || index > bindings.Count)
                throw new ArgumentOutOfRangeException();

            item.Save();
            bindings.Insert(index, new MatrixPresetSequenceItem.Binding(item));
        }

        /// <summary>
        /// Only the first bound match is removed; IsBoundAt is checked before BoundAt resolves the
        /// item.
        /// </summary>
        private void RemoveBound(MatrixPresetSequenceItem item)
        {
            for(int i=0; i<bindings.Count; i++)
                if(IsBoundAt(i) && BoundAt(i)==item)
                {
                    bindings.RemoveAt(i);
                    item.Remove();
                    return;
                }
        }

        /// <summary>
        /// Takes the item out of the list first, then calls its Remove.
        /// </summary>
        private void RemoveBoundAt(int index)
        {
            if(0 > index || index >= bindings.Count)
                throw new ArgumentOutOfRangeException();

            MatrixPresetSequenceItem    removed = BoundAt(index);
            bindings.RemoveAt(index);
            removed.Remove();
        }

        private void ClearKeyOf(PS.IMatrixPresetSequenceItem target)
        {
            int	index = IndexOfBound(target);
            if(index < 0) return;

            BoundAt(index).Key = null;
        }

        /// <summary>
        /// target gets value, and every other item whose Key (stored key, or profile name when that
        /// is empty) equals value has its stored key cleared. If target is not in the sequence, no
        /// item receives value but matching items still lose their stored keys.
        /// </summary>
        private void AssignKeyTo(PS.IMatrixPresetSequenceItem target, string value)
        {
            for(int i=0, n=bindings.Count; i<n; i++)
            {
                MatrixPresetSequenceItem	item = BoundAt(i);
                if(item == target)
                    item.Key = value;
                else if(item.Key == value)
                    item.Key = null;
            }
        }
        
        /// <summary>
        /// A null array throws ArgumentNullException, and every index must address an existing
        /// slot.
        /// </summary>
        private void AssertInRange(int[] indices)
        {
            if(indices == null)
                throw new ArgumentNullException();

            for(int i=0; i<indices.Length; i++)
                if(indices[i] < 0 || indices[i] >= bindings.Count)
                    throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Only MatrixPresetSequence instances can take part in transfers, since those methods
        /// reach into the destination's mutex and list directly; any other implementation becomes
        /// ArgumentException.
        /// </summary>
        private static MatrixPresetSequence Verify(PS.IMatrixPresetSequence sequence)
        {
            if(sequence == null)
                throw new ArgumentNullException();

            try
            {
                return (MatrixPresetSequence)sequence;
            }
            catch(InvalidCastException x)
            {
                throw new ArgumentException(x.ToString());
            }
        }

        /// <summary>
        /// Array.Sort reorders the caller's array in place, and that same array is returned.
        /// </summary>
        private static int[]  SortAscending(int[] indices)
        {
            Array.Sort(indices);
            return indices;
        }

        /// <summary>
        /// Sorts ascending in place and then reverses, giving descending order.
        /// </summary>
        private static int[]  SortDescending(int[] indices)
        {
            Array.Sort(indices);
            Array.Reverse(indices);
            return indices;
        }
    }
    #endregion
}
