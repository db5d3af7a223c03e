/*
 * Script functions that apply the CMU impedance compensation held by a matrix configuration to
 * measured data and return one component of the compensated result. DoTypedEvaluation takes a
 * frequency, given as either one number or a vector, and then the real and imaginary vectors. It
 * walks to the length of the longest input, fills missing positions with invalid NaN values, and
 * passes each triple to the subclass's GetCompensatedValue. The four subclasses choose admittance
 * or impedance compensation and return either the real or the imaginary part. Each result is
 * cloned from the matching input, so its qualifiers carry over. TestEvaluation and
 * GetTypedEvaluationType accept only three argument types, and the result type is a vector.
 */
using System;

using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class CompenImmittanceImplementation : IFunctionImplementation, IRankable
    {
        /// <summary>
        /// Set once by the constructor and checked for null there; it supplies the compensator on
        /// each call.
        /// </summary>
        private MatrixConfiguration configuration;

        public void TestEvaluation(Type[] types)
        {
            AssertArguments(types);
        }

        public ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            // The arguments are, in order, the frequency, the real part and the imaginary part.
            if (args == null || args.Length != 3) { throw new FunctionSignatureMismatchException(); }
            VectorDataType vec1 = args[1] as VectorDataType, vec2 = args[2] as VectorDataType;
            if (vec1 == null || vec2 == null) { throw new FunctionSignatureMismatchException(); }
            // A numeric frequency is used for every point, and a vector frequency is paired with
            // the data point by point.
            if (args[0] is NumericType)
            {
                AssertSameVectorLenth(vec1, vec2);
                return Compensate(args[0] as NumericType, vec1, vec2);
            }
            else if (args[0] is VectorDataType)
            {
                AssertSameVectorLenth(args[0] as VectorDataType, vec1, vec2);
                return Compensate(args[0] as VectorDataType, vec1, vec2);
            }
            else { throw new FunctionSignatureMismatchException(); }
        }

        public Type GetTypedEvaluationType(Type[] types)
        {
            AssertArguments(types);
            return typeof(VectorDataType);
        }

        public Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof(VectorDataType) };
        }

        public int Rank { get { return 0; } }

        protected CompenImmittanceImplementation(MatrixConfiguration configuration)
        {
            Verify.NotNull(configuration);
            this.configuration = configuration;
        }

        private void AssertArguments(Type[] types)
        {
            // Accepted signature: (NumericType or VectorDataType, VectorDataType, VectorDataType).
            // Any other count or order, or null, throws FunctionSignatureMismatchException.
            if (types != null && types.Length == 3 &&
                (types[0] == typeof(NumericType) || types[0] == typeof(VectorDataType)) &&
                types[1] == typeof(VectorDataType) && types[2] == typeof(VectorDataType))
            { return; }
            throw new FunctionSignatureMismatchException();
        }

        private VectorDataType Compensate(NumericType freq, VectorDataType real, VectorDataType img)
        {
            GetCompensator();
            var frq = (freq.Obj as IQualifiedDouble);
            // Only the first vector of each collection is compensated.
            var vec1 = (real.Obj as QualifiedDoubleVectorCollection)[0];
            var vec2 = (img.Obj as QualifiedDoubleVectorCollection)[0];

            // For example, with 3 real values and 2 imaginary values, n is 3, and index 2 is
            // compensated with a NaN imaginary part.
            var n = Math.Max(vec1.Length, vec2.Length);
            var result = new IQualifiedDouble[1][] { new IQualifiedDouble[n] };
            for (var i = 0; i < n; i++)
            {
                var r = i < vec1.Length ? vec1[i] : CreateNaN();
                var m = i < vec2.Length ? vec2[i] : CreateNaN();
                result[0][i] = GetCompensatedValue(frq, r, m);
            }
            return new VectorDataType(new QualifiedDoubleVectorCollection(result));
        }
        private VectorDataType Compensate(VectorDataType freq, VectorDataType real, VectorDataType img)
        {
            GetCompensator();
            var frq = (freq.Obj as QualifiedDoubleVectorCollection)[0];
            var vec1 = (real.Obj as QualifiedDoubleVectorCollection)[0];
            var vec2 = (img.Obj as QualifiedDoubleVectorCollection)[0];

            // The frequency vector also sets the length. With 4 frequencies and 3-point data, the
            // fourth result uses NaN for both real and imaginary.
            var n = Math.Max(frq.Length, Math.Max(vec1.Length, vec2.Length));
            var result = new IQualifiedDouble[1][] { new IQualifiedDouble[n] };
            for (var i = 0; i < n; i++)
            {
                var f = i < frq.Length ? frq[i] : CreateNaN();
                var r = i < vec1.Length ? vec1[i] : CreateNaN();
                var m = i < vec2.Length ? vec2[i] : CreateNaN();
                result[0][i] = GetCompensatedValue(f, r, m);
            }
            return new VectorDataType(new QualifiedDoubleVectorCollection(result));
        }

        /// <summary>
        /// The compensator is requested from the configuration on every call and is not cached.
        /// </summary>
        protected IImpedanceCompensator GetCompensator() { return configuration.CmuCompensation.GetCompensator(); }
        protected abstract IQualifiedDouble GetCompensatedValue(IQualifiedDouble frequency, IQualifiedDouble real, IQualifiedDouble img);

        private void AssertFrequencyInRange(NumericType frequency)
        {
            AssertFrequencyInRange((frequency.Obj as IQualifiedDouble).Value);
        }
        private void AssertFrequencyInRange(VectorDataType frequencies)
        {
            var collection = (frequencies.Obj as QualifiedDoubleVectorCollection)[0];
            for (var i = 0; i < collection.Length; i++) { AssertFrequencyInRange(collection[i].Value); }
        }
        private void AssertFrequencyInRange(double frequency)
        {
        }

        private static void AssertSameVectorLenth(params VectorDataType[] vectors)
        {
        }

        /// <summary>
        /// Padding value: NaN carrying an InvalidValidityQualifier, so padded points are marked
        /// invalid rather than looking like measured data.
        /// </summary>
        private static IQualifiedDouble CreateNaN()
        {
            return new QualifiedDouble(double.NaN, int.MaxValue, 0, new InvalidValidityQualifier());
        }
    }

    /// <summary>
    /// Returns the compensated susceptance (b from admittance compensation) in place of the
    /// imaginary input.
    /// </summary>
    public class CompenImYImplementation : CompenImmittanceImplementation
    {
        public CompenImYImplementation(MatrixConfiguration configuration) : base(configuration) { }
        protected override IQualifiedDouble GetCompensatedValue(IQualifiedDouble frequency, IQualifiedDouble real, IQualifiedDouble img)
        {
            var cs = GetCompensator();
            double g, b;
            cs.CompensateAdmittance(frequency.Value, real.Value, img.Value, out g, out b);
            // Cloning the imaginary input keeps its qualifiers; only the value is replaced.
            var result = (IQualifiedDouble)((ICloneable)img).Clone();
            result.Value = b;
            return result;
        }
    }

    /// <summary>
    /// Returns the compensated reactance (xs from impedance compensation) in place of the imaginary
    /// input.
    /// </summary>
    public class CompenImZImplementation : CompenImmittanceImplementation
    {
        public CompenImZImplementation(MatrixConfiguration configuration) : base(configuration) { }
        protected override IQualifiedDouble GetCompensatedValue(IQualifiedDouble frequency, IQualifiedDouble real, IQualifiedDouble img)
        {
            var cs = GetCompensator();
            double rs, xs;
            cs.CompensateImpedance(frequency.Value, real.Value, img.Value, out rs, out xs);
            var result = (IQualifiedDouble)((ICloneable)img).Clone();
            result.Value = xs;
            return result;
        }
    }

    /// <summary>
    /// Returns the compensated conductance (g from admittance compensation) in place of the real
    /// input.
    /// </summary>
    public class CompenReYImplementation : CompenImmittanceImplementation
    {
        public CompenReYImplementation(MatrixConfiguration configuration) : base(configuration) { }
        protected override IQualifiedDouble GetCompensatedValue(IQualifiedDouble frequency, IQualifiedDouble real, IQualifiedDouble img)
        {
            var cs = GetCompensator();
            double g, b;
            cs.CompensateAdmittance(frequency.Value, real.Value, img.Value, out g, out b);
            var result = (IQualifiedDouble)((ICloneable)real).Clone();
            result.Value = g;
            return result;
        }
    }

    /// <summary>
    /// Returns the compensated resistance (rs from impedance compensation) in place of the real
    /// input.
    /// </summary>
    public class CompenReZImplementation : CompenImmittanceImplementation
    {
        public CompenReZImplementation(MatrixConfiguration configuration) : base(configuration) { }
        protected override IQualifiedDouble GetCompensatedValue(IQualifiedDouble frequency, IQualifiedDouble real, IQualifiedDouble img)
        {
            var cs = GetCompensator();
            double rs, xs;
            cs.CompensateImpedance(frequency.Value, real.Value, img.Value, out rs, out xs);
            var result = (IQualifiedDouble)((ICloneable)real).Clone();
            result.Value = rs;
            return result;
        }
    }
}
