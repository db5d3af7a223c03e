/*
 * Represents a named library module that holds a sequence of matrix presets, reached through a
 * binding. Comparison, equality and hashing use only the Name. Rename and copy operations run
 * under a lock on the instance and inside a library transaction. Each one finds the source preset
 * by its profile name, checks that the target name is not already used, changes the sequence,
 * saves the module and commits. The one-argument CopyPreset picks a free name by adding a serial
 * number in parentheses, and shortens the base name when the copy reports the name as too long.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// 行列測定の設定情報のリストを表すクラスです。
    /// </summary>
    [Guid("91F81A48-B0BB-478a-9B4D-187CC725FB6D")]
    [XmlRoot("MatrixPresetList", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class MatrixPresetList : FunctionModule, IMatrixPresetList, IDescriptor, IComparable, ICloneable
    {
        private string name;
        private string description;
        /// <summary>
        /// Binding to the library-held sequence; both Sequence properties resolve through it on
        /// each access.
        /// </summary>
        private MatrixPresetSequence.Binding sequence;

        /// <summary>
        /// MatrixPresetList のインスタンスを初期化します。
        /// </summary>
        public MatrixPresetList()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// 名称と記述を指定して MatrixPresetList のインスタンスを初期化します。
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="description">記述</param>
        public MatrixPresetList(string name, string description)
        {
            // Name and description are stored as given here, without the trimming and null
            // handling done by the property setters.
            this.name = name;
            this.description = description;
            sequence = new MatrixPresetSequence.Binding(new MatrixPresetSequence());
        }

        /// <summary>
        /// 指定インスタンスをもとに MatrixPresetList のインスタンスを初期化します。
        /// </summary>
        /// <param name="x">元にするインスタンス</param>
        protected MatrixPresetList(MatrixPresetList x)
        {
            name = x.name;
            description = x.description;
            // The copy gets the same binding reference, so both lists resolve to the same
            // sequence.
            sequence = x.sequence;
        }

        #region プロパティ

        /// <summary>
        /// 名称を取得または設定します。
        /// </summary>
        public string Name
        {
            get { return name; }
            // The name is trimmed, so "  A  " and "A" count as the same name for comparison,
            // equality and hashing.
            set { name = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// 記述を取得または設定します。
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// タグを取得します。
        /// </summary>
        public string Tag
        {
            // Tag is always null for this module.
            get { return null; }
        }

        /// <summary>
        /// 行列測定の設定情報系列を取得します。
        /// </summary>
        [XmlIgnore]
        IMatrixPresetSequence IMatrixPresetList.Sequence { get { return sequence.Bound; } }


        /// <summary>
        /// 行列測定の設定情報系列を取得します。
        /// </summary>
        public MatrixPresetSequence Sequence { get { return sequence.Bound; } }

        /// <summary>
        /// 関連づけられたバインディングを取得または設定します。
        /// </summary>
        public MatrixPresetSequence.Binding SequenceBinding
        {
            get { return sequence; }
            set
            {
                Throw.ForNotBindable(value);
                // The value is checked by Throw.ForNotBindable before it replaces the current
                // binding.
                sequence = value;
            }
        }

        #endregion

        /// <summary>
        /// 当インスタンスの複製を作成します。 [ICloneable]
        /// </summary>
        /// <returns>複製されたインスタンス</returns>
        public object Clone()
        {
            return new MatrixPresetList(this);
        }

        /// <summary>
        /// 指定オブジェクトと当インスタンスを比較します。 [IComparable]
        /// </summary>
        /// <param name="obj">比較するオブジェクト</param>
        /// <returns>比較結果</returns>
        public int CompareTo(object obj)
        {
            try
            {
                MatrixPresetList lh_matrix_preset_list = obj as MatrixPresetList;
                // A non-list argument gives null from the as-cast, and the resulting
                // NullReferenceException is rethrown as an ArgumentException; names are ordered by
                // string.CompareTo, which is culture-sensitive.
                return Name.CompareTo(lh_matrix_preset_list.Name);
            }
            catch (NullReferenceException)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// 当該インスタンスと指定インスタンスが等価かどうかを判定します。
        /// </summary>
        /// <param name="obj">比較するオブジェクト</param>
        /// <returns>等価ならばtrue, そうでなければfalse</returns>
        public override bool Equals(object obj)
        {
            try
            {
                // Any exception from CompareTo, such as for a null or non-list argument, makes the
                // lists unequal.
                return CompareTo(obj) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 当インスタンスのハッシュコードを計算します。
        /// </summary>
        /// <returns>当該オブジェクトのハッシュコードの値</returns>
        public override int GetHashCode()
        {
            // Hashing by Name matches Equals, which compares only names.
            return Name.GetHashCode();
        }

        /// <summary>
        /// 当インスタンスに対する表示テキストを作成します。
        /// </summary>
        /// <returns>テキスト</returns>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// 指定設定値がこのリストの要素としてユニークであることを検証し、
        /// 非ユニークの場合は例外を発生させます。
        /// </summary>
        /// <param name="setup">ユニーク性を検証する設定値</param>
        public void AssertUniqueness(IMatrixPreset setup)
        {
            // Locking on the instance serializes this check with rename and copy calls on the same
            // list.
            lock (this)
            {
                // A null preset passes the check without error.
                if (setup == null) return;
                // Any entry with the same profile name fails the check, including the preset
                // itself if it is already in the sequence.
                if (sequence.Bound.IndexOf(setup.Profile.Name) >= 0)
                    throw new DuplicateMatrixPresetNameException(setup.Profile.Name, name);
            }
        }

        /// <summary>
        /// 指定設定値がこのリストの要素としてユニークであることを検証し、
        /// 非ユニークの場合は例外を発生させます。
        /// </summary>
        /// <param name="profile">ユニーク性を検証する設定値</param>
        public void AssertUniqueness(IMatrixPresetProfile profile)
        {
            lock (this)
            {
                if (profile == null) return;
                if (sequence.Bound.IndexOf(profile.Name) >= 0)
                    throw new DuplicateMatrixPresetNameException(profile.Name, name);
            }
        }

        /// <summary>
        /// 指定要素に新しい名称を設定します。
        /// </summary>
        /// <param name="profile">設定を変更するプロファイル</param>
        /// <param name="name">新しい名称</param>
        public void RenamePreset(IMatrixPresetProfile profile, string name)
        {
            lock (this)
            {
                // The transaction starts before the argument checks, and each early return below
                // still runs the finally block, so the transaction is committed even when nothing
                // changes.
                ITransaction transaction = LibraryManager.BeginTransaction();
                try
                {
                    Throw.ForNullArgs(profile, name);
                    // Renaming to the current name does nothing.
                    if (profile.Name == name)
                        return;	// Aborts because a new name is equal to the current.
                    MatrixPresetSequence sequence = this.sequence.Bound;
                    int index = sequence.IndexOf(profile.Name);
                    if (index < 0)
                        return; // Aborts because a target was not found.
                    // A duplicate target name is rejected before any change is made to the
                    // sequence.
                    if (sequence.IndexOf(name) >= 0)
                        throw new DuplicateMatrixPresetNameException(name, this.name);
                    sequence[index].Rename(name);
                    // Save runs after the rename so that the module is saved with the new name in
                    // place.
                    Save();
                }
                catch (FunctionLibraryException)
                {
                    // Only library exceptions trigger the rollback, and they are then rethrown;
                    // other exceptions go straight to the finally block.
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 指定設定を現在選択中の要素として複製し、新しい名称で登録します。
        /// </summary>
        /// <param name="profile">複製するプロファイル</param>
        /// <param name="name">新規登録する名称</param>
        public void CopyPreset(IMatrixPresetProfile profile, string name)
        {
            // Unlike RenamePreset, the arguments are checked before the lock is taken and the
            // transaction begins.
            Throw.ForNullArgs(profile, name);
            lock (this)
            {
                ITransaction transaction = LibraryManager.BeginTransaction();
                try
                {
                    MatrixPresetSequence sequence = this.sequence.Bound;
                    int index = sequence.IndexOf(profile.Name);
                    if (index < 0)
                        return; // Aborts because a target was not found.
                    if (sequence.IndexOf(name) >= 0)
                        throw new DuplicateMatrixPresetNameException(name, this.name);
                    // The copy is appended at the end of the sequence under the new name.
                    sequence.Add(sequence[index].Copy(name));
                    Save();
                }
                catch (FunctionLibraryException)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 指定設定を現在選択中の要素として複製し、元の名称を使ったコピーとして登録します。
        /// 名称が重複する場合はシリアル番号をつけて新しい名称で登録します。
        /// </summary>
        /// <param name="profile">複製するプロファイル</param>
        public void CopyPreset(IMatrixPresetProfile profile)
        {
            Throw.ForNull(profile);
            lock (this)
            {
                ITransaction transaction = LibraryManager.BeginTransaction();
                try
                {
                    MatrixPresetSequence sequence = this.sequence.Bound;
                    int index = sequence.IndexOf(profile.Name);
                    if (index < 0)
                        return; // Aborts because a target was not found.
                    // Worked example: copying "Sweep" when "Sweep(1)" already exists first tries
                    // "Sweep(1)", finds it taken, then tries and adds "Sweep(2)".
                    string name = profile.Name;
                    int serial = 1;
                    string serialName;
                    while (true)
                    {
                        serialName = name + "(" + serial.ToString() + ")";
                        if (sequence.IndexOf(serialName) < 0)
                        {
                            try
                            {
                                sequence.Add(sequence[index].Copy(serialName));
                                break;
                            }
                            catch (TooLongMatrixPresetNameException)
                            {
                                // The serial is not advanced: the same number is retried with a
                                // base one character shorter, so "LongName(3)" becomes
                                // "LongNam(3)"; if the base is already empty when this happens,
                                // the base becomes "Copy".
                                name = name.Length == 0 ? "Copy" : name.Substring(0, name.Length - 1);
                                continue;
                            }
                        }
                        // Reached only when the candidate name is already taken in the sequence.
                        ++serial;
                    }
                    // Save runs once, after the loop has added exactly one copy.
                    Save();
                }
                catch (FunctionLibraryException)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// MatrixPresetList のバインディングクラスです。
        /// </summary>
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPresetList")]
        public new class Binding : ModuleBinding, ICloneable
        {
            /// <summary>
            /// Binding のインスタンスを初期化します。
            /// </summary>
            public Binding()
            {
            }

            /// <summary>
            /// バインド対象のインスタンスを指定して MatrixPresetList.Binding のインスタンスを初期化します。
            /// </summary>
            /// <param name="mpl">バインド対象の MatrixPresetList オブジェクト</param>
            public Binding(MatrixPresetList mpl)
                : base(mpl)
            {
            }

            /// <summary>
            /// 指定バインディングをもとに Binding のインスタンスを初期化します。
            /// </summary>
            /// <param name="x">元になるバインディング</param>
            protected Binding(MatrixPresetList.Binding x)
                : base(x.ModuleId)
            {
            }

            /// <summary>
            /// バインディングが表す MatrixPresetList のインスタンスを取得します。
            /// </summary>
            public new MatrixPresetList Bound { get { return (MatrixPresetList)FunctionModule; } }

            /// <summary>
            /// 当該インスタンスの複製を作成します。
            /// </summary>
            /// <returns>複製された新しいインスタンス</returns>
            public new MatrixPresetList.Binding Clone()
            {
                // The copy is built from this binding's module id, so both bindings resolve to the
                // same MatrixPresetList.
                return new MatrixPresetList.Binding(this);
            }

            /// <summary>
            /// 当インスタンスの複製を作成します。 [ICloneable]
            /// </summary>
            /// <returns>複製された新しいインスタンス</returns>
            object ICloneable.Clone()
            {
                // Non-generic ICloneable route to the typed Clone.
                return Clone();
            }
        }
    }
}
