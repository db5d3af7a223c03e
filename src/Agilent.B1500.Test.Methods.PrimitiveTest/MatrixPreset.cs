/*
 * Represents a stored matrix preset: a library-bound profile holding the name, the input-port
 * status set and the output-port names, all tied to one matrix setup context. The constructors
 * default to the global matrix context. Preset later retargets the context and passes it on to the
 * inputs and the output names. Cloning copies the bound profile, the inputs and the names, and
 * CreateMatrixTestSetup turns the preset into a test setup from the profile name and the input
 * sequence data. PrepareForStoring prepares the profile before storing, and OnSave marks the
 * module protected before saving.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// 行列測定の設定情報を表すクラスです。
    /// </summary>
    [Guid("A048EFDB-5EC8-4e17-812E-27C6ECB188C9")]
    [XmlRoot("MatrixPreset", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class MatrixPreset : FunctionModule, ICloneable, IMatrixPreset
    {
        /// <summary>
        /// Binding to the library-held profile; reads go through GetMatrixPresetProfile, which
        /// copes with a binding that does not resolve.
        /// </summary>
        private MatrixPresetProfile.Binding profile;
        /// <summary>
        /// Context shared by inputSet and outputNames, and used to rebuild either of them when null
        /// is assigned.
        /// </summary>
        private IMatrixSetupContext context;
        private MatrixInputStatusSet inputSet;
        private MatrixOutputNames outputNames;

        /// <summary>
        /// MatrixPreset のインスタンスを初期化します。
        /// </summary>
        public MatrixPreset()
            : this(new MatrixPresetProfile())
        {
        }

        /// <summary>
        /// 指定行列を反映した MatrixPreset のインスタンスを初期化します。
        /// </summary>
        /// <param name="context">行列の設定状態</param>
        public MatrixPreset(IMatrixSetupContext context)
            : this(new MatrixPresetProfile())
        {
            // The chained constructor has already built the inputs and names for the global
            // context; after the null check they are rebuilt for the given context.
            Throw.ForNull(context);
            this.context = context;
            inputSet = new MatrixInputStatusSet(this.context);
            outputNames = new MatrixOutputNames(this.context);
        }

        /// <summary>
        /// 指定プロファイルをもつ MatrixPreset のインスタンスを初期化します。
        /// </summary>
        /// <param name="profile">プロファイル</param>
        protected MatrixPreset(MatrixPresetProfile profile)
        {
            this.profile = new MatrixPresetProfile.Binding(profile);
            // The global matrix context is the default until the context constructor or Preset
            // replaces it.
            context = GlobalContext.Context.Matrix;
            inputSet = new MatrixInputStatusSet(context);
            outputNames = new MatrixOutputNames(context);
        }

        /// <summary>
        /// 指定インスタンスを元に MatrixPreset のインスタンスを初期化します。
        /// </summary>
        /// <param name="x">元にするインスタンス</param>
        protected MatrixPreset(MatrixPreset x)
        {
            // The bound profile is cloned and wrapped in a new binding, so a change to the copy's
            // profile does not alter the source; the context object itself is shared.
            profile = new MatrixPresetProfile.Binding((MatrixPresetProfile)x.profile.Bound.Clone());
            context = x.context;
            inputSet = (MatrixInputStatusSet)x.inputSet.Clone();
            outputNames = (MatrixOutputNames)x.outputNames.Clone();
        }

        #region プロパティ

        /// <summary>
        /// このインスタンスのプロファイルを取得します。
        /// </summary>
        [XmlIgnore]
        IMatrixPresetProfile IMatrixPreset.Profile { get { return GetMatrixPresetProfile(); } }

        /// <summary>
        /// このインスタンスのプロファイルを取得します。
        /// </summary>
        public MatrixPresetProfile Profile { get { return GetMatrixPresetProfile(); } }

        /// <summary>
        /// このインスタンスに関連づけられているプロファイルを取得または設定します。
        /// </summary>
        public MatrixPresetProfile.Binding ProfileBinding
        {
            get { return profile; }
            set
            {
                // The value is checked by Throw.ForNotBindable before it replaces the current
                // binding.
                Throw.ForNotBindable(value);
                profile = value;
            }
        }

        /// <summary>
        /// このインスタンスの入力ポートセットを取得します。
        /// </summary>
        [XmlIgnore]
        IMatrixInputStatusSet IMatrixPreset.Inputs { get { return inputSet; } }

        /// <summary>
        /// このインスタンスの入力ポートセットを取得または設定します。
        /// 設定値が null の場合はデフォルトの値になります。
        /// </summary>
        public MatrixInputStatusSet Inputs
        {
            get { return inputSet; }
            // Null is replaced by a default set built from the current context, so this property
            // does not return null after a null assignment.
            set { inputSet = value == null ? new MatrixInputStatusSet(context) : value; }
        }

        /// <summary>
        /// このインスタンスの行列設定を取得します。
        /// </summary>
        [XmlIgnore]
        IMatrixOutputNames IMatrixPreset.OutputNames { get { return outputNames; } }

        /// <summary>
        /// このインスタンスの行列設定を取得します。
        /// 設定値が null の場合はデフォルトの値になります。
        /// </summary>
        public MatrixOutputNames OutputNames
        {
            get { return outputNames; }
            // As with Inputs, null yields default names sized from the current context.
            set { outputNames = value == null ? new MatrixOutputNames(context) : value; }
        }

        #endregion

        /// <summary>
        /// 当オブジェクトの複製を作成します。 [ICloneable]
        /// </summary>
        /// <returns>複製された新しいオブジェクト</returns>
        public object Clone()
        {
            return new MatrixPreset(this);
        }

        /// <summary>
        /// このインスタンスをストア可能な形に調整します。
        /// </summary>
        /// <returns>このオブジェクト自身</returns>
        public MatrixPreset PrepareForStoring()
        {
            // Only the profile is prepared; the method returns this instance so the call can be
            // used inside an expression.
            GetMatrixPresetProfile().PrepareForStoring();
            return this;
        }

        /// <summary>
        /// 指定行列に合わせて初期化します。
        /// </summary>
        /// <param name="context">行列の設定状態</param>
        public void Preset(IMatrixSetupContext context)
        {
            Throw.ForNull(context);
            // The context is stored first so that later null assignments to Inputs or OutputNames
            // build defaults for the new matrix; the inputs and names are then retargeted too.
            this.context = context;
            inputSet.Preset(context);
            outputNames.Preset(context);
        }

        /// <summary>
        /// このインスタンスに反映されている行列設定情報に対応する行列セットアップ情報を生成します。
        /// </summary>
        /// <returns>生成された行列セットアップ情報</returns>
        public MatrixTestSetup CreateMatrixTestSetup()
        {
            MatrixTestSetup setup = new MatrixTestSetup();
            // Only the profile name and the input sequence data go into the setup; the output
            // names are not used here.
            setup.Profile.Name = Profile.Name;
            setup.SequeceData = inputSet.CreateDataForMatrixTestSetup();
            return setup;
        }

        /// <summary>
        /// 当インスタンスをFunctionLibrary内に保存するにあたって、保存先の設定をします.
        /// </summary>
        protected override void OnSave()
        {
            // The protected module property is set before base.OnSave runs.
            SetProperty(ModuleProperties.Protected);
            base.OnSave();
        }

        private MatrixPresetProfile GetMatrixPresetProfile()
        {
            try
            {
                // If the binding or its bound module is missing, the NullReferenceException is
                // caught and a new default profile is returned; it is not stored in the binding,
                // so each such call yields a fresh one and edits to it are not kept.
                return profile.Bound;
            }
            catch (NullReferenceException)
            {
                return new MatrixPresetProfile();
            }
        }

        /// <summary>
        /// MatrixPreset のバインディングクラスです。
        /// </summary>
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.MatrixPreset")]
        public new class Binding : ModuleBinding, ICloneable
        {
            /// <summary>
            /// Binding のインスタンスを初期化します。
            /// </summary>
            public Binding()
            {
            }

            /// <summary>
            /// 指定インスタンスをもとにBinding のインスタンスを初期化します。
            /// </summary>
            /// <param name="target">バインド対象のインスタンス</param>
            public Binding(MatrixPreset target)
                : base(target)
            {
            }

            /// <summary>
            /// 指定インスタンスをもとにBinding のインスタンスを初期化します。
            /// </summary>
            /// <param name="x">元にするインスタンス</param>
            protected Binding(MatrixPreset.Binding x)
                : base(x.ModuleId)
            {
            }

            /// <summary>
            /// バインディングが表す MatrixPreset のインスタンスを取得します。
            /// </summary>
            public new MatrixPreset Bound { get { return (MatrixPreset)FunctionModule; } }

            /// <summary>
            /// 当該インスタンスの複製を作成します。
            /// </summary>
            /// <returns>複製された新しいインスタンス</returns>
            public new MatrixPreset.Binding Clone()
            {
                // The copy is built from this binding's module id, so both bindings resolve to the
                // same MatrixPreset.
                return new MatrixPreset.Binding(this);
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
