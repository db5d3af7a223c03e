namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Xml.Serialization;
    using Instrumentation.Models.AgB1500A.Primitives;
    using Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using ServiceInterface;
    using Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Transport;

    /// <summary>
    /// 出力の設定を行うスクリプト
    /// </summary>
    /// <example>
    /// 電圧パルス出力で使用できる指示書を作成します。
    /// <code>
    /// var scr = new SmuIvPulseChannelScript();
    /// // シーケンスを操作できるオブジェクトの作成
    /// var holdList = new PulsedSparseList();
    /// holdList.Add(0, 2);
    /// holdList.Add(10, 4);
    /// holdList.Add(20, 10);
    /// scr.VPulse.HoldList = holdList;
    /// </code>
    /// </example>
    [XmlRoot("SmuIvPulseChannelScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIvPulseChannelScript : SmuIvPulseChannelSetup, ISmuIvPulseChannelScript
    {
        /// <summary>
        /// <see cref="SmuIvPulseChannelScript"/> クラスのインスタンスを初期化する
        /// </summary>
        public SmuIvPulseChannelScript() 
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), new SmuIPulseChannelScript(), new SmuVPulseChannelScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvPulseChannelScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="context">
        ///     セットアップに利用するコンテキスト情報
        /// </param>
        /// <param name="smuDscr">
        ///     スクリプト対象の SMU
        /// </param>
        public SmuIvPulseChannelScript(ISetupContext context, SmuDescriptor smuDscr)
            : base(context, smuDscr, new SmuIPulseChannelScript(), new SmuVPulseChannelScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvPulseChannelScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="x">
        ///     複製元となる <b>SmuIvPulseChannelScript</b> オブジェクト
        /// </param>
        protected SmuIvPulseChannelScript(SmuIvPulseChannelScript x)
            : base(x)
        {
        }

        /// <summary>
        /// 電流パルスのチャネルのセットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された ISmuIPulseChannelScript オブジェクト
        /// </value>
        [XmlIgnore]
        ISmuIPulseChannelScript ISmuIvPulseChannelScript.IPulse
        {
            // Casts the public IPulse, which itself casts base.IPulse. Both throw if the child is
            // not a SmuIPulseChannelScript.
            get { return (ISmuIPulseChannelScript)this.IPulse; }
        }

        /// <summary>
        /// 電流パルスのチャネルのセットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された SmuIPulseChannelScript オブジェクト
        /// </value>
        [XmlIgnore]
        public new SmuIPulseChannelScript IPulse
        {
            get { return (SmuIPulseChannelScript)base.IPulse; }
        }

        /// <summary>
        /// <see cref="ISmuIvPulseChannelScript.IPulse"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuIPulseChannelSetup IPulseIO
        {
            // Always null with an empty setter, so XML uses ScriptableIPulseIO for this value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="ISmuIvPulseChannelScript.IPulse"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された SmuIPulseChannelScript オブジェクト
        /// </value>
        public virtual SmuIPulseChannelScript ScriptableIPulseIO
        {
            // base.IPulseIO calls the inherited implementation, not the null override above, so
            // the real pulse setup is stored and read here.
            get { return (SmuIPulseChannelScript)base.IPulseIO; }
            set { base.IPulseIO = value; }
        }

        /// <summary>
        /// 電圧パルスのチャネルのセットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された ISmuVPulseChannelScript オブジェクト
        /// </value>
        [XmlIgnore]
        ISmuVPulseChannelScript ISmuIvPulseChannelScript.VPulse
        {
            get { return (ISmuVPulseChannelScript)this.VPulse; }
        }

        /// <summary>
        /// 電圧パルスのチャネルのセットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された SmuVPulseChannelScript オブジェクト
        /// </value>
        [XmlIgnore]
        public new SmuVPulseChannelScript VPulse
        {
            get { return (SmuVPulseChannelScript)base.VPulse; }
        }

        /// <summary>
        /// <see cref="ISmuIvPulseChannelScript.VPulse"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuVPulseChannelSetup VPulseIO
        {
            // Always null with an empty setter, so XML uses ScriptableVPulseIO for this value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="ISmuIvPulseChannelScript.VPulse"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Pulse"/>プロパティに設定された SmuVPulseChannelScript オブジェクト
        /// </value>
        public virtual SmuVPulseChannelScript ScriptableVPulseIO
        {
            // Uses the inherited VPulseIO and bypasses the null override above.
            get { return (SmuVPulseChannelScript)base.VPulseIO; }
            set { base.VPulseIO = value; }
        }

        /// <summary>
        /// <see cref="SmuPrimitiveSetup.Clone"/> メソッドを実装する
        /// </summary>
        /// <returns>
        ///     このオブジェクトの完全にコピーされたインスタンス
        /// </returns>
        public override object Clone()
        {
            return new SmuIvPulseChannelScript(this);
        }

        /// <summary>
        /// SmuIvPulseChannelScript オブジェクトのスクリプトを評価する
        /// </summary>
        /// <param name="context">
        /// スクリプトの評価に利用するコンテキスト
        /// </param>
        public void Evaluate(IScriptContext context)
        {
            // Rejects a null context before the pulse script runs.
            Throw.ForNull(context);

            this.EvaluatePulseScript(context);
        }

        /// <summary>
        /// SimpleSpotメソッドで、出力生成部のスクリプト実行
        /// </summary>
        /// <param name="context">スクリプトの評価に利用するコンテキスト</param>
        public void EvaluateForSingle(IScriptContext context)
        {
            Throw.ForNull(context);

            // Takes a separate path from Evaluate: it calls EvaluateForSingle on the typed child
            // instead of IScript.Evaluate.
            this.EvaluatePulseScriptForSingle(context);
        }

        /// <summary>
        /// <see cref="SmuIvPulseChannelSetup"/> を指示書へパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Pulse is compared by reference to find the active child. If Pulse is neither child,
            // nothing is packed.
            if (this.Pulse == this.IPulse)
            {
                this.IPulse.Pack(package, index);
            }
            else if (this.Pulse == this.VPulse)
            {
                this.VPulse.Pack(package, index);
            }
        }

        /// <summary>
        /// <see cref="SmuIvPulseChannelSetup"/> を指示書からアンパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Unpacking does not change which pulse child is active. Pulse must already be the
            // matching child, or the package data is ignored.
            if (this.Pulse == this.IPulse)
            {
                this.IPulse.Unpack(package, index);
            }
            else if (this.Pulse == this.VPulse)
            {
                this.VPulse.Unpack(package, index);
            }
        }

        /// <summary>
        /// 出力生成部のスクリプト実行
        /// </summary>
        /// <param name="context">スクリプトの評価に利用するコンテキスト</param>
        private void EvaluatePulseScript(IScriptContext context)
        {
            // A Pulse that is null or does not implement IScript is skipped without error.
            IScript script = this.Pulse as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }

        /// <summary>
        /// SimpleSpotメソッドで、出力生成部のスクリプト実行
        /// </summary>
        /// <param name="context">スクリプトの評価に利用するコンテキスト</param>
        private void EvaluatePulseScriptForSingle(IScriptContext context)
        {
            // The active child is found by reference. If Pulse is neither IPulse nor VPulse,
            // nothing is evaluated.
            if (this.Pulse == this.IPulse)
            {
                this.IPulse.EvaluateForSingle(context);
            }
            else if (this.Pulse == this.VPulse)
            {
                this.VPulse.EvaluateForSingle(context);
            }
        }
    }
}
