// Stand-in for the B1500A instrument's primitive setups (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives): the SPGU
// control's monitor setup, the progress display and the bias retention after the output. A plain data holder.
// Written from how the primitive tests plug-in calls it.
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
	public class SpguControlMonitorSetup : Setup
	{
		private bool graphEnabled;
		private bool listEnabled;
		private IDescriptor biasRetention;

		public SpguControlMonitorSetup(ISetupContext context)
			: base(context)
		{
			graphEnabled = true;
			listEnabled = true;
			biasRetention = Switch.Off;
		}

		protected SpguControlMonitorSetup(SpguControlMonitorSetup x)
			: base(x)
		{
			graphEnabled = x.graphEnabled;
			listEnabled = x.listEnabled;
			biasRetention = x.biasRetention;
		}

		// Whether the progress of the output is shown on the graph.
		public bool GraphEnabled
		{
			get { return graphEnabled; }
			set { graphEnabled = value; }
		}

		// Whether the progress of the output is listed.
		public bool ListEnabled
		{
			get { return listEnabled; }
			set { listEnabled = value; }
		}

		// Whether the SPGUs keep their output after the run: Switch.On or Switch.Off.
		public virtual IDescriptor BiasRetention
		{
			get { return biasRetention; }
			set { biasRetention = value; }
		}

		public override object Clone()
		{
			return new SpguControlMonitorSetup(this);
		}
	}
}
