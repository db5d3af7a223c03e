/*
 * Bias setup made of per-channel bias scripts. It serializes its channel setups under
 * ScriptSequenceIO and evaluates each script item against a script context. It packs and unpacks
 * each packable item by its position in the sequence. The base receives a null setup context and a
 * BiasScriptSequence, and CreateSequence builds rebuilt sequences as BiasScriptSequence too.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using TI=Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Ops=Agilent.B1500.ObjectModels;
using TM=System.Reflection;
using BM=Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using TSA=Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Uts=Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	[
	XmlRoot("MultiChannelBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")
	]
	public class MultiChannelBiasScript : MultiChannelBiasSetup, Uts.IMultiChannelBiasScript {

		public MultiChannelBiasScript() : base(new NullSetupContext(), new BiasScriptSequence()) {}

		protected MultiChannelBiasScript(MultiChannelBiasScript x) : base(x) {}

		[XmlIgnore]
		public override ChannelUnitBiasSetup[] SetupSequenceIO {
			// XML serialization ignores this property, reads return null and writes are discarded.
			// ScriptSequenceIO reads and writes the base value instead, with the three script item
			// types registered.
			get { return null; }
			set {}
		}

		[
		XmlArrayItem(typeof(SpguVBiasScript)),
		XmlArrayItem(typeof(SmuIvBiasScript)),
		XmlArrayItem(typeof(CmuVBiasScript))
		]
		public virtual ChannelUnitBiasSetup[] ScriptSequenceIO {
			get { return base.SetupSequenceIO; }
			set { base.SetupSequenceIO = value; }
		}

		[XmlIgnore]
		Uts.IBiasScriptSequence Uts.IMultiChannelBiasScript.Sequence {
			get { return (Uts.IBiasScriptSequence) this.Sequence; }
		}

		public override object Clone() {
			return new MultiChannelBiasScript(this);
		}

		#region IScript

		public void Evaluate(IScriptContext context) {

			Throw.ForNull(context);

			for (int i = 0; i < this.Sequence.Count; i++) {
				// Items that are not IScript are skipped without error.
				var setup = this.Sequence[i] as IScript;
				if (setup != null) setup.Evaluate(context);
			}
		}
		#endregion

		#region IPackable Members

		public void Pack(IParameterPack package) {

			for (int i = 0; i < this.Sequence.Count; i++) {
				var item = this.Sequence[i] as IPackableItem;
				// The item's position i in the sequence is used as its parameter index in the
				// pack.
				if (item != null) item.Pack(package, i);
			}
		}

		public void Unpack(IParameterPack package) {

			// Items are matched to Measurement.Bias.Source entries in order, and the i-th item
			// receives the Index of the i-th source. With 3 sources and 2 items, only 2 items are
			// unpacked and the third source is ignored; with fewer sources than items, the extra
			// items keep their values.
			var sources = package.Parameters.IndicesOf("Measurement.Bias.Source");
			for (int i = 0, count = Math.Min(sources.Length, this.Sequence.Count); i < count; i++) {
				var item = this.Sequence[i] as IPackableItem;
				if (item == null) continue;
				var param = package.Parameters[sources[i]];
				item.Unpack(package, param.Index);
			}
		}
		#endregion

		protected override BiasSetupSequence CreateSequence(ChannelUnitBiasSetup[] setups) {
			return new BiasScriptSequence(setups);
		}
	}
}
