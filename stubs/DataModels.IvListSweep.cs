// Stand-in for the host framework's table of qualified doubles (Agilent.B1500.DataModels.QualifiedDoubleTable): rows of
// values that share one qualifier, as the list sweeps keep their lists. Written from how the primitive tests plug-in calls it.
using System;

namespace Agilent.B1500.DataModels
{
	public class QualifiedDoubleTable
	{
		private readonly double[][] rows;
		private readonly IQualifiedDouble qualifier;

		// A table of one row.
		public QualifiedDoubleTable(double[] values, IQualifiedDouble qualifier)
		{
			if (values == null) throw new ArgumentNullException("values");
			rows = new double[][] { (double[])values.Clone() };
			this.qualifier = qualifier;
		}

		// The number of rows.
		public int Count
		{
			get { return rows.Length; }
		}

		// The values of a row.
		public double[] this[int row]
		{
			get { return rows[row]; }
		}

		// The qualifier the values share.
		public IQualifiedDouble Qualifier
		{
			get { return qualifier; }
		}
	}
}
