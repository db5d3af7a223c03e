namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    using System.Xml.Serialization;
    using Instrumentation.Models.AgB1500A.Primitives;
    using Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
    using Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using ServiceInterface;
    using Instrumentation.Models.Spa.Primitives.ServiceInterface;

    /// <summary>
    /// <see cref="SmuIvListSweepScript"/> のシーケンスを表すクラス
    /// </summary>
    [XmlRoot("SmuIvListSweepScriptSequence", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class SmuIvListSweepScriptSequence : SmuIvListSweepSetupSequence, ISmuIvListSweepScriptSequence
    {
        /// <summary>
        /// <see cref="SmuIvListSweepScriptSequence"/> クラスのインスタンスを初期化する
        /// </summary>
        public SmuIvListSweepScriptSequence()
        {
        }

        /// <summary>
        /// <see cref="SmuIvListSweepScriptSequence"/> クラスのインスタンスを初期化する
        /// </summary>
        /// <param name="x">
        ///     複製元となる <b>SmuIvListSweepScriptSequence</b> オブジェクト
        /// </param>
        protected SmuIvListSweepScriptSequence(SmuIvListSweepScriptSequence x)
            : base(x)
        {
        }

        /// <summary>
        /// <see cref="SmuPrimitiveSequence.Clone"/> メソッドを実装する
        /// </summary>
        /// <returns>
        ///     このオブジェクトの完全にコピーされたインスタンス
        /// </returns>
        public override object Clone()
        {
            // Copying is done by the protected copy constructor, so Clone returns the same
            // concrete type.
            return new SmuIvListSweepScriptSequence(this);
        }

        /// <summary>
        /// 指定した index に含まれている <see cref="ISmuIvListSweepScript"/> を取得する
        /// </summary>
        /// <param name="index">取得する SmuPrimitiveSetup を含んでいるインデックスの位置を 0 から始まるインデックスで指定する</param>
        /// <value>
        /// 指定した位置にあるオブジェクトを表す <see cref="ISmuIvListSweepScript"/>
        /// </value>
        ISmuIvListSweepScript ISmuIvListSweepScriptSequence.this[int index]
        {
            // Returns the element through the typed indexer below, so both views return the same
            // object.
            get { return this[index]; }
        }

        /// <summary>
        /// 指定した index に含まれている <see cref="SmuIvListSweepScript"/> を取得する
        /// </summary>
        /// <param name="index">取得する SmuPrimitiveSetup を含んでいるインデックスの位置を 0 から始まるインデックスで指定する</param>
        /// <value>
        /// 指定した位置にあるオブジェクトを表す <see cref="SmuIvListSweepScript"/>
        /// </value>
        public new SmuIvListSweepScript this[int index]
        {
            // The cast throws if an element is not a SmuIvListSweepScript. Create only produces
            // that type.
            get { return (SmuIvListSweepScript)base[index]; }
        }

        /// <summary>
        /// 指定したリソースに対応する <see cref="SmuIvListSweepScript"/> を作成する
        /// </summary>
        /// <param name="context">SMU のセットアップを行うためのコンテキスト情報</param>
        /// <param name="resDscr">作成対象のリソース</param>
        /// <returns>作成された <see cref="SmuIvListSweepScript"/>。resDscr が SmuDescriptor ではない場合は <b>null</b></returns>
        protected override SmuIvListSweepSetup Create(ISetupContext context, IResourceDescriptor resDscr)
        {
            // Only SMU resources get an entry. For other descriptors this returns null instead of
            // throwing.
            var dscr = resDscr as SmuDescriptor;
            if (dscr != null)
            {
                return new SmuIvListSweepScript(context, dscr);
            }

            return null;
        }
    }
}
