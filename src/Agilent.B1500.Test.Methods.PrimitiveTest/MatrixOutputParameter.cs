/*
 * Holds the output-port operand of a matrix script step, either as a fixed port number or as a
 * script string that is evaluated later to a number. Setting Value checks the range 0 through the
 * configuration's maximum output port count and clears the script, so a later Evaluate keeps that
 * value. On Evaluate, a non-empty script replaces the value, and a blank script resets it to zero.
 * Values lists every port number that Value would accept.
 */
using System;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    /// <summary>
    /// スクリプト用行列測定出力情報を表すクラスです。
    /// </summary>
    public class MatrixOutputParameter : MatrixScript, IMatrixOutputParameter, ICloneable
    {
        /// <summary>オペランド</summary>
        public QualifiedDouble value;
        /// <summary>数値評価用スクリプト文字列を格納するフィールド</summary>
        public string script;

        /// <summary>
        /// MatrixOutputParameter のインスタンスを初期化します。
        /// </summary>
        public MatrixOutputParameter(IMatrixSetupContext context)
            : base(context)
        {
            value = new QualifiedDouble(0);
            script = string.Empty;
        }

        /// <summary>
        /// 指定インスタンスを基に MatrixOutputParameter のインスタンスを初期化します。
        /// </summary>
        public MatrixOutputParameter(MatrixOutputParameter x)
            : base(x)
        {
            // The value is cloned so the copy can be changed apart from the source, while the
            // script string is shared.
            value = (QualifiedDouble)x.value.Clone();
            script = x.script;
        }

        /// <summary>
        /// オペランドを取得または設定します。
        /// </summary>
        public IQualifiedDouble Value
        {
            get { return value; }
            // Verify runs before SetValue, so a null or out-of-range value throws and leaves both
            // the value and the script unchanged.
            set { SetValue(Verify(value)); }
        }

        /// <summary>
        /// 設定可能なオペランドのリストを取得します。
        /// </summary>
        public IQualifiedDouble[] Values
        {
            get
            {
                // The array has one more entry than the maximum port count because zero is
                // included; for example, a maximum of 8 yields 0 through 8, which is nine entries.
                IQualifiedDouble[] values = new QualifiedDouble[context.Configuration.Traits.MaxOutputPortCount + 1];
                for (int i = 0; i < values.Length; i++)
                    values[i] = new QualifiedDouble(i);
                return values;
            }
        }

        /// <summary>
        /// 数値評価用スクリプトを取得するかまたは設定します。
        /// </summary>
        public string Script
        {
            get { return script; }
            set { script = value; }
        }

        /// <summary>
        /// オペランドを数値評価形式で評価します。
        /// </summary>
        /// <param name="context">スクリプト環境を表すコンテキスト</param>
        public override void Evaluate(IScriptContext context)
        {
            // A null script means Value was set directly through SetValue, so the stored value is
            // kept.
            if (script == null) return;
            if (script.Trim() == string.Empty)
            {
                // A script of only whitespace counts as empty and resets the operand to port 0.
                value = new QualifiedDouble(0);
                return;
            }
            try
            {
                IQualifiedDouble evalResult = context.EvaluateAsNumeric(script);
                // The evaluated number is stored as it is; the range check in Verify is not
                // applied on this path.
                value = new QualifiedDouble(evalResult.Value);
            }
            catch (NlsException)
            {
                // Evaluation errors reach the caller as a port-resolution failure that carries the
                // script text.
                throw new MatrixOutputPortResolveFailException(script);
            }
        }

        /// <summary>
        /// 当オブジェクトの複製を作成します。
        /// </summary>
        public override object Clone()
        {
            return new MatrixOutputParameter(this);
        }

        private QualifiedDouble Verify(IQualifiedDouble value)
        {
            if (value == null) throw new ArgumentNullException();
            // The cast truncates toward zero, so 2.7 becomes port 2, and -0.5 becomes 0 and passes
            // the check.
            int i = (int)value.Value;
            if (i < 0 || i > context.Configuration.Traits.MaxOutputPortCount)
                throw new OutputPortOutOfRangeException(i, 0, context.Configuration.Traits.MaxOutputPortCount);
            return new QualifiedDouble(i);
        }

        private void SetValue(QualifiedDouble value)
        {
            this.value = value;
            // Nulling the script marks the value as directly set, which Evaluate relies on to
            // leave it alone.
            script = null;
        }
    }
}
