/*
 * Links one MatrixPreset to the instrument's live matrix: it applies or reads switch settings and
 * opens all ports, each inside a new matrix session. It listens for main-frame changes on the
 * global matrix configuration. A change replaces the preset with a fresh one and makes
 * RefreshRequired true until Refresh is called. The inputs get resource labels through GetLabels,
 * which forwards to a replaceable delegate, with an empty label table as the fallback. Dispose
 * removes the event subscription.
 */
using System;

using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// 行列測定の設定情報を本体とやりとりするためのフィクスチャです。
    /// </summary>
    public class MatrixPresetFixture : Agilent.B1500.InterOpModels.AutoMarshalByRefObject, IMatrixPresetFixture, IDisposable
    {
        #region フィールド

        private MatrixPreset preset;
        private bool mainFrameChanged;

        #endregion
        #region コンストラクタ

        /// <summary>
        /// MatrixPresetFixture のインスタンスを初期化します。
        /// </summary>
        public MatrixPresetFixture()
        {
            preset = new MatrixPreset(GlobalContext.Context.Matrix);
            // The inputs receive GetLabels rather than the delegate itself, so a later
            // SetQueryResourceLabelsDelegate takes effect without attaching anything to the inputs
            // again.
            preset.Inputs.SetQueryResourceLabelsDelegate(GetLabels);
            mainFrameChanged = false;
            queryResourceLabels = Fallback;
            // The subscription keeps this fixture reachable from the configuration until Dispose
            // removes it.
            GlobalContext.Context.Matrix.Configuration.MainFrameChanged += ChangeMainFrame;
        }

        /// <summary>
        /// 本体構成変更イベントの購読を解除します。
        /// </summary>
        public void Dispose()
        {
            GlobalContext.Context.Matrix.Configuration.MainFrameChanged -= ChangeMainFrame;
        }

        #endregion
        #region プロパティ

        IMatrixPreset IMatrixPresetFixture.Preset { get { return preset; } }

        /// <summary>行列測定の設定</summary>
        public MatrixPreset Preset { get { return preset; } }

        /// <summary>
        /// 保持情報の更新要求の有無を取得します。
        /// </summary>
        /// <value>更新要求がある場合は true, ない場合は false</value>
        public bool RefreshRequired { get { return mainFrameChanged; } }

        #endregion
        #region メソッド

        /// <summary>行列のスイッチ設定を反映します。</summary>
        public void ApplySwitchSetup()
        {
            ExecuteOnlineMethod(ApplySwitchSetupImpl);
        }

        /// <summary>行列のスイッチ設定を読み込みます。</summary>
        public void ReadSwitchSetup()
        {
            ExecuteOnlineMethod(ReadSwitchSetupImpl);
        }

        /// <summary>すべての端子をオープンにします。</summary>
        public void OpenAll()
        {
            ExecuteOnlineMethod(OpenAllImpl);
        }

        /// <summary>このインスタンスの保持する情報を本体の実リソースからリフレッシュします。</summary>
        public void Refresh()
        {
            // Clears the flag set by ChangeMainFrame, then reloads the input state.
            mainFrameChanged = false;
            preset.Inputs.Refresh();
        }

        /// <summary>
        /// 指定行列の設定をセットアップします。
        /// 未初期化状態のリソースへのプリセットは、本メソッドで指定する必要があります。
        /// </summary>
        /// <param name="item">初期化する行列の設定情報</param>
        public void SetUp(MatrixPreset item)
        {
            // The given preset replaces the current one, is retargeted at the global matrix
            // context, and its inputs are given GetLabels so that label lookups go through this
            // fixture.
            preset = (MatrixPreset)Verify.NotNull(item);
            preset.Preset(GlobalContext.Context.Matrix);
            preset.Inputs.SetQueryResourceLabelsDelegate(GetLabels);
        }

        /// <summary>
        /// リソースラベルのマップを取得するためのデリゲートを設定します。
        /// </summary>
        /// <param name="value">リソースラベルマップ取得デリゲート</param>
        public void SetQueryResourceLabelsDelegate(QueryResourceLabelsDelegate value)
        {
            // Null restores the fallback, so GetLabels always has a delegate to call.
            queryResourceLabels = value == null ? Fallback : value;
        }

        private delegate void OnlineMethod();

        private void ExecuteOnlineMethod(OnlineMethod onlineMethod)
        {
            if (onlineMethod == null) throw new ArgumentNullException();
            // The session is disposed when the method returns or throws.
            using (GlobalContext.Context.Matrix.OpenNewSession(0))
                onlineMethod();
        }

        private void ApplySwitchSetupImpl()
        {
            preset.Inputs.Setup();
        }

        private void ReadSwitchSetupImpl()
        {
            preset.Inputs.Read();
            // After the read, the profile name is blanked, so the preset no longer carries the
            // name it had before.
            preset.Profile.Name = string.Empty;
        }

        private void OpenAllImpl()
        {
            MatrixSetup setup = new OpenAllSetup(GlobalContext.Context.Matrix);
            // Dispatch, wait, then check: errors are raised only after the operation has finished.
            setup.Dispatch();
            setup.WaitForCompletion();
            setup.ThrowOnError();
        }

        private void ChangeMainFrame(object sender, EventArgs args)
        {
            // The old preset is dropped rather than retargeted; RefreshRequired then reports true
            // until Refresh is called.
            preset = new MatrixPreset(GlobalContext.Context.Matrix);
            preset.Inputs.SetQueryResourceLabelsDelegate(GetLabels);
            mainFrameChanged = true;
        }

        private ResourceLabelTable GetLabels()
        {
            return queryResourceLabels();
        }

        private static ResourceLabelTable Fallback()
        {
            // Returns an empty table, used whenever no delegate has been set.
            return new ResourceLabelTable();
        }

        #endregion

        /// <summary>
        /// マッピング情報取得デリゲートです。
        /// </summary>
        /// <returns>リソースラベルマップ</returns>
        public delegate ResourceLabelTable QueryResourceLabelsDelegate();
        private QueryResourceLabelsDelegate queryResourceLabels;
    }
}
