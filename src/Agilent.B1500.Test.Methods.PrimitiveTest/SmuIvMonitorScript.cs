namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Xml.Serialization;
    using Instrumentation.Models.AgB1500A.Intrinsics;
    using Instrumentation.Models.AgB1500A.Primitives;
    using Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using ServiceInterface;
    using Transport;

    /// <summary>
    /// 測定に使用するユニットと、キー波形の測定と測定傾斜のための設定を行うスクリプト
    /// </summary>
    /// <example>
    /// 電流測定で使用できる指示書を作成します。
    /// <code>
    /// var scr = new SmuIvMonitorScript();
    /// scr.Monitor = new SmuIMonitorScript();
    /// </code>
    /// </example>
    [XmlRoot("SmuIvMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIvMonitorScript : SmuIvMonitorSetup, ISmuIvMonitorScript
    {
        /// <summary>
        /// <see cref="SmuIvMonitorScript"/> クラスのインスタンスを初期化する
        /// </summary>
        public SmuIvMonitorScript()
            : base(
            new NullSetupContext(), 
            SmuDescriptor.CreateVirtual(),
            new SmuIMonitorScript(),
            new SmuVMonitorScript(),
            new SmuIPulseMonitorScript(),
            new SmuVPulseMonitorScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="context">
        /// セットアップに利用するコンテキスト情報
        /// </param>
        /// <param name="smuDscr">
        /// スクリプト対象の SMU
        /// </param>
        public SmuIvMonitorScript(ISetupContext context, SmuDescriptor smuDscr)
            : base(
            context, 
            smuDscr,
            new SmuIMonitorScript(), 
            new SmuVMonitorScript(), 
            new SmuIPulseMonitorScript(),
            new SmuVPulseMonitorScript())
        {
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="x">
        /// 複製元となる <b>SmuIvMonitorScript</b> オブジェクト
        /// </param>
        protected SmuIvMonitorScript(SmuIvMonitorScript x)
            : base(x)
        {
        }

        /// <summary>
        /// I 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// I 測定用であった場合は、 SmuIMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        ISmuIMonitorScript ISmuIvMonitorScript.IMonitor
        {
            // Reads through GetIMonitorOfEffectivePair, not base.IMonitor as the public IMonitor
            // does. The interface and the class view can therefore differ in what they return.
            get { return (ISmuIMonitorScript)this.GetIMonitorOfEffectivePair(); }
        }

        /// <summary>
        /// I 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// I 測定用であった場合は、 SmuIMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        public new SmuIMonitorScript IMonitor
        {
            // The cast throws if base.IMonitor holds a setup that is not a SmuIMonitorScript.
            get { return (SmuIMonitorScript)base.IMonitor; }
        }

        /// <summary>
        /// <see cref="ISmuIvMonitorScript.IMonitor"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuIMonitorSetup IMonitorIO
        {
            // Hides the inherited property from XML: the getter always returns null and the setter
            // discards the value. The value is carried by ScriptableIMonitorIO with the script
            // type instead.
            get { return null; }
            set {  }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="ISmuIvMonitorScript.IMonitor"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// I 測定用であった場合は、 SmuIMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        public virtual SmuIMonitorScript ScriptableIMonitorIO
        {
            // base.IMonitorIO calls the inherited implementation, not the null override above, so
            // the real monitor is stored and read here. The cast throws if it is not a
            // SmuIMonitorScript.
            get { return (SmuIMonitorScript)base.IMonitorIO; }
            set { base.IMonitorIO = value; }
        }

        /// <summary>
        /// IPulse 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// IPulse 測定用であった場合は、 SmuIPulseMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        public new SmuIPulseMonitorScript IPulseMonitor
        {
            get { return (SmuIPulseMonitorScript)base.IPulseMonitor; }
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript.IPulseMonitor"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuIPulseMonitorSetup IPulseMonitorIO
        {
            // Always null with an empty setter, so XML uses ScriptableIPulseMonitorIO for this
            // value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="SmuIvMonitorScript.IPulseMonitor"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// IPulse 測定用であった場合は、 SmuIPulseMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        public virtual SmuIPulseMonitorScript ScriptableIPulseMonitorIO
        {
            // Uses the inherited IPulseMonitorIO and bypasses the null override above.
            get { return (SmuIPulseMonitorScript)base.IPulseMonitorIO; }
            set { base.IPulseMonitorIO = value; }
        }

        /// <summary>
        /// V 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// V 測定用であった場合は、 SmuVMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        ISmuVMonitorScript ISmuIvMonitorScript.VMonitor
        {
            // Uses GetVMonitorOfEffectivePair, not base.VMonitor as the public VMonitor does.
            get { return (ISmuVMonitorScript)this.GetVMonitorOfEffectivePair(); }
        }

        /// <summary>
        /// V 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// V 測定用であった場合は、 SmuVMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        public new SmuVMonitorScript VMonitor
        {
            get { return (SmuVMonitorScript)base.VMonitor; }
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript.VMonitor"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuVMonitorSetup VMonitorIO
        {
            // Always null with an empty setter, so XML uses ScriptableVMonitorIO for this value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="SmuIvMonitorScript.VMonitor"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// V 測定用であった場合は、 SmuVMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        public virtual SmuVMonitorScript ScriptableVMonitorIO
        {
            // Uses the inherited VMonitorIO and bypasses the null override above.
            get { return (SmuVMonitorScript)base.VMonitorIO; }
            set { base.VMonitorIO = value; }
        }

        /// <summary>
        /// VPulse 測定用のスクリプトを取得する
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// VPulse 測定用であった場合は、 SmuVPulseMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        [XmlIgnore]
        public new SmuVPulseMonitorScript VPulseMonitor
        {
            get { return (SmuVPulseMonitorScript)base.VPulseMonitor; }
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript.VPulseMonitor"/> のシリアライズ処理を制御する。
        /// 本メソッドでは、常に <c>null</c> を返却するため、XMLでシリアライズを行った場合は生成されない
        /// </summary>
        /// <value>
        /// 常に <c>null</c> を返却
        /// </value>
        [XmlIgnore]
        public override SmuVPulseMonitorSetup VPulseMonitorIO
        {
            // Always null with an empty setter, so XML uses ScriptableVPulseMonitorIO for this
            // value.
            get { return null; }
            set { }
        }

        /// <summary>
        /// XMLのシリアライズ/デシリアライズ用のプロパティ <see cref="SmuIvMonitorScript.VPulseMonitor"/>
        /// </summary>
        /// <value>
        /// <see cref="ScriptableResourceSetupBase.Monitor"/>プロパティが
        /// VPulse 測定用であった場合は、 SmuVPulseMonitorScript オブジェクト。
        /// それ以外の場合は <b>null</b>。
        /// </value>
        public virtual SmuVPulseMonitorScript ScriptableVPulseMonitorIO
        {
            // Uses the inherited VPulseMonitorIO and bypasses the null override above.
            get { return (SmuVPulseMonitorScript)base.VPulseMonitorIO; }
            set { base.VPulseMonitorIO = value; }
        }

        /// <summary>
        /// <see cref="SmuPrimitiveSetup.Clone"/> メソッドを実装する
        /// </summary>
        /// <returns>
        ///     このオブジェクトの完全にコピーされたインスタンス
        /// </returns>
        public override object Clone()
        {
            return new SmuIvMonitorScript(this);
        }

        /// <summary>
        /// SmuIvMonitorScript オブジェクトのスクリプトを評価する
        /// </summary>
        /// <param name="context">
        /// スクリプトの評価に利用するコンテキスト
        /// </param>
        public void Evaluate(IScriptContext context)
        {
            // Rejects a null context before any monitor script runs.
            Throw.ForNull(context);

            this.EvaluateMonitorScripts(context);
        }

        /// <summary>
        /// <see cref="SmuIvMonitorSetup"/> を指示書へパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Pack(IParameterPack package, int index)
        {
            // Monitor must be non-null, because its AdcType is written before the mode-specific
            // parameters.
            Throw.ForNull(package);

            package.AddParameter(
                "Measurement.Monitor.Adc", 
                index, 
                this.Monitor.AdcType.ToString());

            // Monitor is compared by reference to the four children in the order I, V, IPulse,
            // VPulse. If none matches, only the Adc parameter is packed.
            if (this.Monitor == this.IMonitor)
            {
                this.IMonitor.Pack(package, index);
            }
            else if (this.Monitor == this.VMonitor)
            {
                this.VMonitor.Pack(package, index);
            }
            else if (this.Monitor == this.IPulseMonitor)
            {
                this.IPulseMonitor.Pack(package, index);
            }
            else if (this.Monitor == this.VPulseMonitor)
            {
                this.VPulseMonitor.Pack(package, index);
            }
        }

        /// <summary>
        /// <see cref="SmuIvMonitorScript"/> を指示書からアンパックする
        /// </summary>
        /// <param name="package">指示書</param>
        /// <param name="index">インデックス</param>
        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            // Must use the same key as Pack. A missing parameter leaves AdcType unchanged.
            var adcParam = package.Parameters["Measurement.Monitor.Adc", index];
            if (adcParam != null)
            {
                string adcName = null;
                adcParam.GetValue(ref adcName);
                // A name not found in the AdcType set is ignored, and the current AdcType is kept.
                var adcType = AdcType.FindInSet(adcName);
                if (adcType != null)
                {
                    this.Monitor.AdcType = adcType;
                }
            }

            // Unpacking does not change which monitor is active. Monitor must already be the
            // matching child, or its parameters are not read.
            if (this.Monitor == this.IMonitor)
            {
                this.IMonitor.Unpack(package, index);
            }
            else if (this.Monitor == this.VMonitor)
            {
                this.VMonitor.Unpack(package, index);
            }
            else if (this.Monitor == this.IPulseMonitor)
            {
                this.IPulseMonitor.Unpack(package, index);
            }
            else if (this.Monitor == this.VPulseMonitor)
            {
                this.VPulseMonitor.Unpack(package, index);
            }
        }

        /// <summary>
        /// 測定シーケンサとなるオブジェクトのスクリプト実行
        /// </summary>
        /// <param name="context">スクリプトの評価に利用するコンテキスト</param>
        private void EvaluateMonitorScripts(IScriptContext context)
        {
            // A Monitor that is null or does not implement IScript is skipped without error.
            IScript script = this.Monitor as IScript;
            if (script != null)
            {
                script.Evaluate(context);
            }
        }
    }
}
