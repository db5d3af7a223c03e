namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Xml.Serialization;
    using Instrumentation.Models.AgB1500A.Intrinsics;
    using Instrumentation.Models.AgB1500A.Primitives;
    using Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using ServiceInterface;
    using Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Transport;

    /// <summary>
    /// 掃引出力と測定の指示書クラス
    /// </summary>
    /// <example>
    /// 掃引出力と測定を行う指示書を作成します。
    /// <code>
    /// // SMU5による電流掃引指示書の場合
    /// IList list = new IList();
    /// list.Add(0.001);
    /// list.Add(0.002);
    /// list.Add(0.004);
    /// var scr = new SmuIvListSweepScript();
    /// scr.Smu = SmuDescriptor.Create(SlotDescriptor.Slot05);
    /// scr.Sweep = new SmuIListSweepScript(list);
    /// scr.Sweep.Name = "ID";
    /// scr.ForcingSmu = SmuDescriptor.Create(SlotDescriptor.Slot05);
    /// scr.Monitor = new SmuIMonitorScript();
    /// scr.Monitor.Name = "VD";
    /// </code>
    /// </example>
    [XmlRoot("SmuIvListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIvListSweepScript : SmuIvListSweepSetup, ISmuIvListSweepScript
    {
        /// <summary>
        /// <see cref="SmuIvListSweepScript"/> クラスのインスタンスを初期化する
        /// </summary>
        public SmuIvListSweepScript()
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), new SmuIListSweepScript(), new SmuVListSweepScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvListSweepScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="context">
        ///     セットアップに利用するコンテキスト情報
        /// </param>
        /// <param name="smuDscr">
        ///     スクリプト対象の SMU
        /// </param>
        public SmuIvListSweepScript(ISetupContext context, SmuDescriptor smuDscr)
            : base(context, smuDscr, new SmuIListSweepScript(), new SmuVListSweepScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvListSweepScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="x">
        ///     複製元となる <b>SmuIvListSweepScript</b> オブジェクト
        /// </param>
        protected SmuIvListSweepScript(SmuIvListSweepScript x)
            : base(x)
        {
        }

        /// <summary>
        /// スクリプト可能な電流掃引セットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Sweep"/>プロパティに設定された ISmuIListSweepScript オブジェクト
        /// </value>
        [XmlIgnore]
        ISmuIListSweepScript ISmuIvListSweepScript.ISweep
        {
            // Forwards to the public ISweep so the interface and the class return the same object.
            get { return this.ISweep; }
        }

        /// <summary>
        /// スクリプト可能な電流掃引セットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Sweep"/>プロパティに設定された SmuIListSweepScript オブジェクト
        /// </value>
        [XmlIgnore]
        public new SmuIListSweepScript ISweep
        {
            // The cast throws if base.ISweep holds anything other than a SmuIListSweepScript. Both
            // public constructors pass one.
            get { return (SmuIListSweepScript)base.ISweep; }
        }

        /// <summary>
        /// スクリプト可能な電圧掃引セットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Sweep"/>プロパティに設定された ISmuVListSweepScript オブジェクト
        /// </value>
        [XmlIgnore]
        ISmuVListSweepScript ISmuIvListSweepScript.VSweep
        {
            get { return this.VSweep; }
        }

        /// <summary>
        /// スクリプト可能な電圧掃引セットアップを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Sweep"/>プロパティに設定された SmuVListSweepScript オブジェクト
        /// </value>
        [XmlIgnore]
        public new SmuVListSweepScript VSweep
        {
            // The cast throws if base.VSweep is not a SmuVListSweepScript. Both public
            // constructors pass one.
            get { return (SmuVListSweepScript)base.VSweep; }
        }

        /// <summary>
        /// <see cref="SmuPrimitiveSetup.Clone"/> メソッドを実装する
        /// </summary>
        /// <returns>
        ///     このオブジェクトの完全にコピーされたインスタンス
        /// </returns>
        public override object Clone()
        {
            return new SmuIvListSweepScript(this);
        }

        /// <summary>
        /// SmuIvListSweepScript オブジェクトのスクリプトを評価する
        /// </summary>
        /// <param name="context">
        /// スクリプトの評価に利用するコンテキスト
        /// </param>
        public void Evaluate(IScriptContext context)
        {
            // Rejects a null context before any sweep script runs.
            Throw.ForNull(context);

            this.EvaluateSweep(context);
        }

        /// <summary>
        /// <see cref="SmuIvListSweepSetup"/> を指示書へパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Pack(IParameterPack package, int index)
        {
            // Sweep is compared by reference to find the active child. Only that child writes its
            // parameters at index. If Sweep is neither child, nothing is packed.
            if (this.Sweep == this.ISweep)
            {
                this.ISweep.Pack(package, index);
            }
            else if (this.Sweep == this.VSweep)
            {
                this.VSweep.Pack(package, index);
            }
        }

        /// <summary>
        /// <see cref="SmuIvListSweepSetup"/> を指示書からアンパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Unpack(IParameterPack package, int index)
        {
            // Unpacking does not switch the sweep type. Sweep must already point to the matching
            // child before this call, or the package data is ignored.
            if (this.Sweep == this.ISweep)
            {
                this.ISweep.Unpack(package, index);
            }
            else if (this.Sweep == this.VSweep)
            {
                this.VSweep.Unpack(package, index);
            }
        }

        /// <summary>
        /// 掃引シーケンサとなるオブジェクトのスクリプト実行
        /// </summary>
        /// <param name="context">スクリプトの評価に利用するコンテキスト</param>
        private void EvaluateSweep(IScriptContext context)
        {
            // A Sweep that is null or does not implement IScript is skipped without error.
            IScript script = this.Sweep as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }
    }
}
