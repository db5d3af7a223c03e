// Stand-in for the B2200A switching matrix's CMU compensation (Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives):
// the residuals of the path from the CMU through the matrix to the device (a series short residual Zs = Rs + jwLs and a
// shunt open residual Yo = Go + jwCo), and the open/short correction that removes them from a measured immittance:
// Zdut = (Zm - Zs) / (1 - (Zm - Zs) Yo). Written from how the primitive tests plug-in calls it.
using System;

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives
{
	// Removes the matrix path's residuals from an immittance measured through it at a frequency (Hz).
	public interface IImpedanceCompensator
	{
		// A measured impedance r + jx: the device's rs + jxs.
		void CompensateImpedance(double frequency, double r, double x, out double rs, out double xs);

		// A measured admittance g + jb: the device's gp + jbp.
		void CompensateAdmittance(double frequency, double g, double b, out double gp, out double bp);
	}

	// The CMU compensation of the configured matrix: its path's residuals.
	public class CmuCompensation
	{
		public const double ShortResistance = 1.0;
		public const double ShortInductance = 1e-7;
		public const double OpenConductance = 0.0;
		public const double OpenCapacitance = 1e-13;

		public IImpedanceCompensator GetCompensator()
		{
			return new OpenShortCompensator();
		}

		private sealed class OpenShortCompensator : IImpedanceCompensator
		{
			public void CompensateImpedance(double frequency, double r, double x, out double rs, out double xs)
			{
				double w = 2.0 * Math.PI * frequency;
				// Z = Zm - Zs
				double zr = r - ShortResistance;
				double zi = x - w * ShortInductance;
				// D = 1 - Z Yo
				double dr = 1.0 - (zr * OpenConductance - zi * w * OpenCapacitance);
				double di = -(zr * w * OpenCapacitance + zi * OpenConductance);
				Divide(zr, zi, dr, di, out rs, out xs);
			}

			public void CompensateAdmittance(double frequency, double g, double b, out double gp, out double bp)
			{
				double r, x, rs, xs;
				Divide(1.0, 0.0, g, b, out r, out x);
				CompensateImpedance(frequency, r, x, out rs, out xs);
				Divide(1.0, 0.0, rs, xs, out gp, out bp);
			}

			// (ar + j ai) / (br + j bi)
			private static void Divide(double ar, double ai, double br, double bi, out double cr, out double ci)
			{
				double d = br * br + bi * bi;
				cr = (ar * br + ai * bi) / d;
				ci = (ai * br - ar * bi) / d;
			}
		}
	}
}
