/*
 * Holds one editable name per matrix output port, sized from the configuration's maximum output
 * port count and serialized to XML through the Names array. The context is kept so that a null
 * assignment to Names can rebuild a default array, and Preset only swaps that context. Clone goes
 * through the protected copy constructor, which copies the names array so the clone's entries can
 * change independently of the source's.
 */
using System;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// 行列名を格納するクラスです。
    /// </summary>
    [XmlRoot("MatrixOutputNames", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
    public class MatrixOutputNames
        : Agilent.B1500.InterOpModels.AutoMarshalByRefObject, ICloneable, IMatrixOutputNames
    {
        /// <summary>
        /// Context read by DefaultNames when Names is assigned null; Preset replaces it.
        /// </summary>
        private IMatrixSetupContext context;
        private string[] names;

        /// <summary>
        /// MatrixOutputNames のインスタンスを初期化します。
        /// </summary>
        public MatrixOutputNames()
            : this(new MatrixSetupContext(new MatrixConfiguration()))
        {
        }

        /// <summary>
        /// 指定行列を反映したMatrixOutputNames のインスタンスを初期化します。
        /// </summary>
        /// <param name="context">行列の設定状態</param>
        public MatrixOutputNames(IMatrixSetupContext context)
        {
            Throw.ForNull(context);
            this.context = context;
            names = DefaultNames(context);
        }

        /// <summary>
        /// 指定インスタンスをもとにMatrixOutputNames のインスタンスを初期化します。
        /// </summary>
        /// <param name="x">元にするインスタンス</param>
        protected MatrixOutputNames(MatrixOutputNames x)
        {
            // The array is cloned, so a change made through the indexer on one instance does not
            // show in the other.
            names = (string[])x.names.Clone();
        }

        /// <summary>
        /// 行列出力端子数を取得します。
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return names.Length; }
        }

        /// <summary>
        /// 指定出力端子に対する名称を取得または設定します。
        /// </summary>
        [XmlIgnore]
        public string this[int index]
        {
            get { return names[index]; }
            // A null name is stored as an empty string, so a slot set through the indexer never
            // reads back as null.
            set { names[index] = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// 行列出力端子に対する名称をシリアライズ化用に取得または設定します.
        /// </summary>
        public string[] Names
        {
            get { return names; }
            // A non-null array is taken as it is, even if its length differs from the port count,
            // so Count then follows the assigned array.
            set { names = value == null ? DefaultNames(context) : value; }
        }

        /// <summary>
        /// 当オブジェクトの複製を作成します。
        /// </summary>
        /// <returns>複製された新しいオブジェクト</returns>
        public object Clone()
        {
            return new MatrixOutputNames(this);
        }

        /// <summary>
        /// 指定行列に合わせて初期化します。
        /// </summary>
        /// <param name="context">行列の設定状態</param>
        public void Preset(IMatrixSetupContext context)
        {
            // Only the context changes here; the existing names array keeps its length and
            // contents until Names is next set to null.
            Throw.ForNull(context);
            this.context = context;
        }

        private static string[] DefaultNames(IMatrixSetupContext context)
        {
            // The length is the configuration's maximum output port count; for example, a maximum
            // of 4 gives four empty strings.
            string[] names = new string[context.Configuration.Traits.MaxOutputPortCount];
            for (int index = 0; index < names.Length; index++)
                names[index] = string.Empty;
            return names;
        }
    }
}
