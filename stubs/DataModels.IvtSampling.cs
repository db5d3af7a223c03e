// Stand-in for the host's stop conditions of a data stream (Agilent.B1500.DataModels): what a sampling measurement's
// stream judges each row by, to refuse the rows after the one on which its condition holds (Library.TestDataStream).
// Written from how the primitive tests plug-in calls them.
using System;
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
	// A condition judged on the rows of a stream, one after another; it may count what it has seen.
	public interface IStopCondition
	{
		// Whether the condition holds on the row: the values of the data, in the order of data.
		bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row);
	}

	// Never holds.
	public class FalseStopCondition : IStopCondition
	{
		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			return false;
		}
	}

	// Counts events, a row each time it is judged, and holds once it has counted count of them (at once for 0).
	public class EventStopCondition : IStopCondition
	{
		private readonly int count;
		private int events;

		public EventStopCondition(int count)
		{
			this.count = count;
		}

		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			Count();
			return events >= count;
		}

		// Counts the row unless the count is reached already; true when it counted it.
		internal bool Count()
		{
			if (events >= count) return false;
			events++;
			return true;
		}

		internal bool Reached
		{
			get { return events >= count; }
		}
	}

	// Holds when either condition holds; both judge every row.
	public class OrStopCondition : IStopCondition
	{
		private readonly IStopCondition first;
		private readonly IStopCondition second;

		public OrStopCondition(IStopCondition first, IStopCondition second)
		{
			if (first == null) throw new ArgumentNullException("first");
			if (second == null) throw new ArgumentNullException("second");
			this.first = first;
			this.second = second;
		}

		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			bool a = first.Judge(data, row);
			bool b = second.Judge(data, row);
			return a || b;
		}
	}

	// Conditions judged in turn: each judges a row only when the ones before it hold on it, and the group holds when the
	// last one does. The rows an event counter counts are its own: the conditions after it judge the rows that come once
	// it has counted them all (a delay of so many rows).
	public class StopConditionGroup : IStopCondition
	{
		private readonly List<IStopCondition> conditions = new List<IStopCondition>();

		public StopConditionGroup(IStopCondition first)
		{
			Add(first);
		}

		public void Add(IStopCondition condition)
		{
			if (condition == null) throw new ArgumentNullException("condition");
			conditions.Add(condition);
		}

		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			for (int i = 0; i < conditions.Count; i++)
			{
				EventStopCondition counter = conditions[i] as EventStopCondition;
				if (counter != null && counter.Count())
				{
					return i == conditions.Count - 1 && counter.Reached;
				}
				if (!conditions[i].Judge(data, row)) return false;
			}
			return true;
		}
	}

	// Holds when the datum is not a number (or not in the row).
	public class NanStopCondition : IStopCondition
	{
		private readonly IDatumDescriptor datum;

		public NanStopCondition(IDatumDescriptor datum)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			this.datum = datum;
		}

		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			return double.IsNaN(DatumStopCondition.ValueOf(datum, data, row));
		}
	}

	// Holds when the datum compares with the threshold: greater, less, or greater or less in absolute value.
	// A datum that is not a number (or not in the row) never does.
	public class DatumStopCondition : IStopCondition
	{
		private readonly IDatumDescriptor datum;
		private readonly double threshold;
		private readonly Func<double, double, bool> holds;

		private DatumStopCondition(IDatumDescriptor datum, IQualifiedDouble threshold, Func<double, double, bool> holds)
		{
			if (datum == null) throw new ArgumentNullException("datum");
			if (threshold == null) throw new ArgumentNullException("threshold");
			this.datum = datum;
			this.threshold = threshold.Value;
			this.holds = holds;
		}

		public static DatumStopCondition CreateDatumGreaterStopCondition(IDatumDescriptor datum, IQualifiedDouble threshold)
		{
			return new DatumStopCondition(datum, threshold, (v, th) => v > th);
		}

		public static DatumStopCondition CreateDatumLessStopCondition(IDatumDescriptor datum, IQualifiedDouble threshold)
		{
			return new DatumStopCondition(datum, threshold, (v, th) => v < th);
		}

		public static DatumStopCondition CreateDatumAbsoluteGreaterStopCondition(IDatumDescriptor datum, IQualifiedDouble threshold)
		{
			return new DatumStopCondition(datum, threshold, (v, th) => Math.Abs(v) > Math.Abs(th));
		}

		public static DatumStopCondition CreateDatumAbsoluteLessStopCondition(IDatumDescriptor datum, IQualifiedDouble threshold)
		{
			return new DatumStopCondition(datum, threshold, (v, th) => Math.Abs(v) < Math.Abs(th));
		}

		public bool Judge(DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			double value = ValueOf(datum, data, row);
			return !double.IsNaN(value) && holds(value, threshold);
		}

		// The datum's value in the row, NaN when the row has none.
		internal static double ValueOf(IDatumDescriptor datum, DatumDescriptorSet data, IQualifiedDouble[] row)
		{
			int i = data.IndexOf(datum);
			return i < 0 || i >= row.Length || row[i] == null ? double.NaN : row[i].Value;
		}
	}
}
