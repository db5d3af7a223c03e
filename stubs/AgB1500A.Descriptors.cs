// Stand-in for the B1500A's resource descriptors (SMU, CMU, SPGU), their qualifiers and sets, the generic resource
// descriptor interfaces, the SPA output modes and the setup option exceptions. Written from how the primitive tests plug-in calls them.
// A concrete descriptor is named "SMU1", "CMU1", "SPGU1" (and "GNDU"); Parse reads exactly those names back and throws
// ArgumentException on anything else. A virtual descriptor stands for a unit known only by a script or a placeholder
// number: CreateVirtual(n) is named "VSMU<n>" ("VSPGU<n>", "VCMU<n>"), CreateVirtual() "VSMU", CreateVirtual(text) and
// CreateVirtual(unit, text) the text itself; CreateVirtual(d.ToString()) equals d. Descriptors are equal by type and name.
// A virtual unit made for a placeholder that no script could be (a number before a unit's name, as an import's channel
// bypass names the channels' units for the time of the import) is known from then on: Parse reads its name back too.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
	public interface IResourceQualifier
	{
		string Name { get; }
	}

	public interface IResourceDescriptor : IDescriptor
	{
		IResourceQualifier Qualifier { get; }
	}

	public interface IResourceDescriptorSet
	{
		int Count { get; }
		IResourceDescriptor this[int index] { get; }
		int IndexOf(IResourceDescriptor item);
	}

	public abstract class ResourceDescriptor : IResourceDescriptor, ICloneable
	{
		private readonly string name;
		private readonly string number;
		private readonly IResourceQualifier qualifier;

		protected ResourceDescriptor(string name, string number, IResourceQualifier qualifier)
		{
			if (name == null || qualifier == null) throw new ArgumentNullException();
			this.name = name;
			this.number = number ?? string.Empty;
			this.qualifier = qualifier;
		}

		protected ResourceDescriptor(ResourceDescriptor x)
			: this(x.name, x.number, x.qualifier)
		{
		}

		public string Name
		{
			get { return name; }
		}

		public IResourceQualifier Qualifier
		{
			get { return qualifier; }
		}

		// The unit's number ("1" for SMU1), the suffix of its default data names.
		internal string Number
		{
			get { return number; }
		}

		public abstract ResourceDescriptor Clone();

		object ICloneable.Clone()
		{
			return Clone();
		}

		public override string ToString()
		{
			return name;
		}

		public override bool Equals(object obj)
		{
			ResourceDescriptor other = obj as ResourceDescriptor;
			return other != null && other.GetType() == GetType() && other.name == name;
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		// Reads "<prefix><n>" (n >= 1) and returns n, or throws ArgumentException.
		protected static int ParseNumber(string text, string prefix)
		{
			int n;
			if (text == null || !text.StartsWith(prefix, StringComparison.Ordinal) ||
				!int.TryParse(text.Substring(prefix.Length), System.Globalization.NumberStyles.None,
					System.Globalization.CultureInfo.InvariantCulture, out n) ||
				n < 1 || (prefix + n.ToString(System.Globalization.CultureInfo.InvariantCulture)) != text)
			{
				throw new ArgumentException("Not a resource name: " + (text ?? "(null)"), "text");
			}
			return n;
		}

		// The trailing digits of a virtual descriptor's text, the suffix of its default data names.
		protected static string TrailingDigits(string text)
		{
			int i = text.Length;
			while (i > 0 && char.IsDigit(text[i - 1])) i--;
			return text.Substring(i);
		}

		// Whether a virtual unit of that name was made for a script.
		protected static bool IsScripted(HashSet<string> scripted, string text)
		{
			lock (scripted) return text != null && scripted.Contains(text);
		}

		protected static void AddScripted(HashSet<string> scripted, string name)
		{
			if (name.Length == 0 || !char.IsDigit(name[0])) return;
			lock (scripted) scripted.Add(name);
		}

		protected static string VirtualText(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (text.Trim().Length == 0) throw new ArgumentException("Empty virtual resource name.", "text");
			return text;
		}
	}

	// What every set of descriptors answers, whatever its kind of descriptor.
	public abstract class ResourceDescriptorSetBase
	{
		// The index of the descriptor, or -1.
		public abstract int IndexOf(IDescriptor item);
	}

	// A mutable list of descriptors of one kind.
	public class ResourceDescriptorList<T> : ResourceDescriptorSetBase, IResourceDescriptorSet, IEnumerable<T> where T : ResourceDescriptor
	{
		private readonly List<T> items;

		public ResourceDescriptorList()
		{
			items = new List<T>();
		}

		public ResourceDescriptorList(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		IResourceDescriptor IResourceDescriptorSet.this[int index]
		{
			get { return items[index]; }
		}

		public void Add(T item)
		{
			if (item == null) throw new ArgumentNullException("item");
			items.Add(item);
		}

		public int IndexOf(IResourceDescriptor item)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Equals(item)) return i;
			}
			return -1;
		}

		public override int IndexOf(IDescriptor item)
		{
			return IndexOf(item as IResourceDescriptor);
		}

		public bool Contains(IResourceDescriptor item)
		{
			return IndexOf(item) >= 0;
		}

		public bool Remove(IResourceDescriptor item)
		{
			int index = IndexOf(item);
			if (index < 0) return false;
			items.RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void Clear()
		{
			items.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class ResourceDescriptorSet : ResourceDescriptorList<ResourceDescriptor>
	{
		public ResourceDescriptorSet()
		{
		}

		public ResourceDescriptorSet(IEnumerable<ResourceDescriptor> items)
			: base(items)
		{
		}
	}

	// A unit that the instrument the setup is made for does not have.
	public class InvalidResourceDescriptorException : Agilent.B1500.Nls.NlsException
	{
		private readonly IResourceDescriptor descriptor;

		public InvalidResourceDescriptorException(IResourceDescriptor descriptor)
			: base("No such unit in the instrument: " + (descriptor == null ? "(null)" : descriptor.Name))
		{
			this.descriptor = descriptor;
		}

		public IResourceDescriptor Descriptor
		{
			get { return descriptor; }
		}
	}

	// The ALWG data as the bytes written to the instrument. The stand-in data carries no waveform points: a channel's
	// pattern is its pulse switch state (transition, normal state), the sequence the channels' order.
	public class AlwgDataByteArray
	{
		private readonly Agilent.B1500.Test.Methods.ServiceInterface.IAlwgData source;

		public AlwgDataByteArray(Agilent.B1500.Test.Methods.ServiceInterface.IAlwgData source)
		{
			if (source == null) throw new ArgumentNullException("source");
			this.source = source;
		}

		// ArgumentOutOfRangeException when the channel has no pattern sequence.
		public byte[] WaveformToByteArray(IResourceDescriptor channel)
		{
			if (channel == null) throw new ArgumentNullException("channel");
			Agilent.B1500.Test.Methods.ServiceInterface.IAlwgPatternSequence sequence = source.PatternSequenceList[channel];
			return new byte[] { (byte)(sequence.PulseSwitchTransition ? 1 : 0), (byte)(sequence.PulseSwitchNormalState ? 1 : 0) };
		}

		public byte[] SequenceToByteArray()
		{
			byte[] bytes = new byte[source.PatternSequenceList.Count];
			for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)i;
			return bytes;
		}
	}
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	// The SPA output modes of an SMU channel.
	public sealed class SmuOutputModeDescriptor : IDescriptor
	{
		public static readonly SmuOutputModeDescriptor V = new SmuOutputModeDescriptor("V");
		public static readonly SmuOutputModeDescriptor I = new SmuOutputModeDescriptor("I");
		public static readonly SmuOutputModeDescriptor VPulse = new SmuOutputModeDescriptor("VPULSE");
		public static readonly SmuOutputModeDescriptor IPulse = new SmuOutputModeDescriptor("IPULSE");
		public static readonly SmuOutputModeDescriptor Common = new SmuOutputModeDescriptor("COMMON");

		private readonly string name;

		private SmuOutputModeDescriptor(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			return name;
		}
	}

	// An SMU of the SPA model: a resource with current and voltage data names.
	// IName/VName default to "I<n>"/"V<n>"; setting null (or an empty name) restores the default.
	public abstract class SpaSmuDescriptor : ResourceDescriptor
	{
		private string iName;
		private string vName;

		protected SpaSmuDescriptor(string name, string number, ISmuQualifier qualifier)
			: base(name, number, qualifier)
		{
		}

		protected SpaSmuDescriptor(SpaSmuDescriptor x)
			: base(x)
		{
			iName = x.iName;
			vName = x.vName;
		}

		public new ISmuQualifier Qualifier
		{
			get { return (ISmuQualifier)base.Qualifier; }
		}

		public string IName
		{
			get { return iName ?? "I" + Number; }
			set { iName = string.IsNullOrEmpty(value) ? null : value; }
		}

		public string VName
		{
			get { return vName ?? "V" + Number; }
			set { vName = string.IsNullOrEmpty(value) ? null : value; }
		}
	}

	// A setup value the instrument does not take.
	public class SetupException : Agilent.B1500.Nls.NlsException
	{
		public SetupException(string message)
			: base(message)
		{
		}
	}

	// An SMU power compliance out of the instrument's range.
	public class SmuPwrCmpOutOfRangeException : SetupException
	{
		private readonly double value;

		public SmuPwrCmpOutOfRangeException(double value)
			: base("Power compliance out of range: " + value.ToString(System.Globalization.CultureInfo.InvariantCulture))
		{
			this.value = value;
		}

		public double Value
		{
			get { return value; }
		}
	}

	// A setup text that names none of the options of an item.
	public abstract class SetupOptionException : SetupException
	{
		private readonly string value;
		private readonly IDescriptorSet options;

		protected SetupOptionException(string item, string value, IDescriptorSet options)
			: base(string.Format("{0}: '{1}' is none of {2}.", item, value, Describe(options)))
		{
			this.value = value;
			this.options = options;
		}

		public string Value
		{
			get { return value; }
		}

		public IDescriptorSet Options
		{
			get { return options; }
		}

		private static string Describe(IDescriptorSet options)
		{
			if (options == null) return "(none)";
			string[] names = new string[options.Count];
			for (int i = 0; i < names.Length; i++) names[i] = options[i] == null ? string.Empty : options[i].ToString();
			return string.Join(", ", names);
		}
	}

	public class SmuSweepScaleOutOfOptionsException : SetupOptionException
	{
		public SmuSweepScaleOutOfOptionsException(string value, IDescriptorSet options)
			: base("Sweep scale", value, options)
		{
		}
	}

	public class SmuSweepStopConditionOutOfOptionsException : SetupOptionException
	{
		public SmuSweepStopConditionOutOfOptionsException(string value, IDescriptorSet options)
			: base("Sweep stop condition", value, options)
		{
		}
	}

	public class PostOutputOutOfOptionsException : SetupOptionException
	{
		public PostOutputOutOfOptionsException(string value, IDescriptorSet options)
			: base("Post output", value, options)
		{
		}
	}

	public class BiasRetentionOutOfOptionsException : SetupOptionException
	{
		public BiasRetentionOutOfOptionsException(string value, IDescriptorSet options)
			: base("Bias retention", value, options)
		{
		}
	}

	public class HrAdcIntegModeOutOfOptionsException : SetupOptionException
	{
		public HrAdcIntegModeOutOfOptionsException(string value, IDescriptorSet options)
			: base("High resolution ADC integration mode", value, options)
		{
		}
	}

	public class HsAdcAveragingModeOutOfOptionsException : SetupOptionException
	{
		public HsAdcAveragingModeOutOfOptionsException(string value, IDescriptorSet options)
			: base("High speed ADC averaging mode", value, options)
		{
		}
	}

	public class SmuVmRangingModeOutOfOptionsException : SetupOptionException
	{
		public SmuVmRangingModeOutOfOptionsException(string unit, string value, IDescriptorSet options)
			: base(unit + " voltage measurement ranging", value, options)
		{
		}
	}

	public class SmuImRangingModeOutOfOptionsException : SetupOptionException
	{
		public SmuImRangingModeOutOfOptionsException(string unit, string value, IDescriptorSet options)
			: base(unit + " current measurement ranging", value, options)
		{
		}
	}

	public class SmuImRangeRatingOutOfOptionsException : SetupOptionException
	{
		public SmuImRangeRatingOutOfOptionsException(string unit, string value, IDescriptorSet options)
			: base(unit + " current measurement range rating", value, options)
		{
		}
	}

	public class SelectorSemiconductorRelayOutOfOptionsException : SetupOptionException
	{
		public SelectorSemiconductorRelayOutOfOptionsException(string channel, string value, IDescriptorSet options)
			: base("Selector " + channel + " semiconductor relay", value, options)
		{
		}
	}

	public class SpguPulseTypeOutOfOptionsException : SetupOptionException
	{
		public SpguPulseTypeOutOfOptionsException(string value, IDescriptorSet options, string channel)
			: base(channel + " pulse type", value, options)
		{
		}
	}

	public class SpguPulseSwitchModeOutOfOptionsException : SetupOptionException
	{
		public SpguPulseSwitchModeOutOfOptionsException(string value, IDescriptorSet options, string channel)
			: base(channel + " pulse switch mode", value, options)
		{
		}
	}

	public class SpguPulseSwitchNormalOutOfOptionsException : SetupOptionException
	{
		public SpguPulseSwitchNormalOutOfOptionsException(string value, IDescriptorSet options, string channel)
			: base(channel + " pulse switch normal state", value, options)
		{
		}
	}

	public interface ISmuQualifier : IResourceQualifier
	{
		IDescriptorSet OutputModes { get; }
	}
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface
{
	public interface IVirtualSmuQualifier : ISmuQualifier
	{
	}

	public class SmuQualifier : ISmuQualifier
	{
		private readonly string name;
		private readonly IDescriptorSet outputModes;

		public SmuQualifier()
			: this("SMU", SmuOutputModeDescriptor.V, SmuOutputModeDescriptor.I,
				SmuOutputModeDescriptor.VPulse, SmuOutputModeDescriptor.IPulse, SmuOutputModeDescriptor.Common)
		{
		}

		protected SmuQualifier(string name, params IDescriptor[] outputModes)
		{
			DescriptorSet modes = new DescriptorSet();
			foreach (IDescriptor mode in outputModes) modes.Add(mode);
			this.name = name;
			this.outputModes = modes;
		}

		public string Name
		{
			get { return name; }
		}

		public IDescriptorSet OutputModes
		{
			get { return outputModes; }
		}
	}

	// The ground unit: common only.
	public class GnduQualifier : SmuQualifier
	{
		public GnduQualifier()
			: base("GNDU", SmuOutputModeDescriptor.Common)
		{
		}
	}

	// An SMU that can force a constant or a secondary sweep but no primary sweep.
	public class NullSmuQualifier : SmuQualifier
	{
		public NullSmuQualifier()
			: base("NULL SMU", SmuOutputModeDescriptor.V, SmuOutputModeDescriptor.I, SmuOutputModeDescriptor.Common)
		{
		}
	}

	internal sealed class VirtualSmuQualifier : SmuQualifier, IVirtualSmuQualifier
	{
		public VirtualSmuQualifier()
			: base("VIRTUAL SMU", SmuOutputModeDescriptor.V, SmuOutputModeDescriptor.I,
				SmuOutputModeDescriptor.VPulse, SmuOutputModeDescriptor.IPulse, SmuOutputModeDescriptor.Common)
		{
		}
	}

	public class SmuDescriptor : SpaSmuDescriptor
	{
		private static readonly HashSet<string> scripted = new HashSet<string>();

		private static readonly SmuQualifier smu = new SmuQualifier();
		private static readonly GnduQualifier gndu = new GnduQualifier();
		private static readonly VirtualSmuQualifier virtualSmu = new VirtualSmuQualifier();

		private SmuDescriptor(string name, string number, ISmuQualifier qualifier)
			: base(name, number, qualifier)
		{
		}

		protected SmuDescriptor(SmuDescriptor x)
			: base(x)
		{
		}

		// "SMU<n>" (n >= 1) or "GNDU".
		public static SmuDescriptor Parse(string text)
		{
			if (IsScripted(scripted, text)) return CreateVirtual(text);
			if (text == "GNDU") return new SmuDescriptor(text, string.Empty, gndu);
			int n = ParseNumber(text, "SMU");
			return new SmuDescriptor(text, n.ToString(System.Globalization.CultureInfo.InvariantCulture), smu);
		}

		public static SmuDescriptor CreateVirtual()
		{
			return new SmuDescriptor("VSMU", string.Empty, virtualSmu);
		}

		public static SmuDescriptor CreateVirtual(int number)
		{
			string n = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return new SmuDescriptor("VSMU" + n, n, virtualSmu);
		}

		public static SmuDescriptor CreateVirtual(string text)
		{
			text = VirtualText(text);
			return new SmuDescriptor(text, TrailingDigits(text), virtualSmu);
		}

		// A virtual SMU named by the script that selects it, with the unit's data names.
		public static SmuDescriptor CreateVirtual(ResourceDescriptor unit, string script)
		{
			SmuDescriptor result = CreateVirtual(script);
			SpaSmuDescriptor smuUnit = unit as SpaSmuDescriptor;
			if (smuUnit != null)
			{
				result = new SmuDescriptor(result.Name, smuUnit.Number, virtualSmu);
				result.IName = smuUnit.IName;
				result.VName = smuUnit.VName;
			}
			AddScripted(scripted, result.Name);
			return result;
		}

		public override ResourceDescriptor Clone()
		{
			return new SmuDescriptor(this);
		}
	}

	public class SmuDescriptorSet : ResourceDescriptorList<SmuDescriptor>
	{
		public SmuDescriptorSet()
		{
		}

		public SmuDescriptorSet(IEnumerable<SmuDescriptor> items)
			: base(items)
		{
		}

		// The set of the one unit.
		public SmuDescriptorSet(SmuDescriptor item)
			: base(new SmuDescriptor[] { item })
		{
		}
	}

	public class CmuRangingModeOutOfOptionsException : SetupOptionException
	{
		public CmuRangingModeOutOfOptionsException(string unit, string value, IDescriptorSet options)
			: base(unit + " measurement ranging", value, options)
		{
		}
	}

	public interface IVirtualCmuQualifier : IResourceQualifier
	{
	}

	internal sealed class UnitQualifier : IResourceQualifier
	{
		private readonly string name;

		public UnitQualifier(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}

	internal sealed class VirtualCmuQualifier : IVirtualCmuQualifier
	{
		public string Name
		{
			get { return "VIRTUAL CMU"; }
		}
	}

	// A CMU of an SMU CMU unify unit (SCUU), which shares the unit's SMUs; the configured B1500A has none.
	public class ScuuMfCmuQualifier : IResourceQualifier
	{
		public string Name
		{
			get { return "SCUU MFCMU"; }
		}
	}

	// An SMU used by a setup together with the SCUU's CMU that it shares a unit with.
	public class SimultaneousUseOfScuuResourcesException : Agilent.B1500.Nls.NlsException
	{
		public SimultaneousUseOfScuuResourcesException(string unit)
			: base("The SMU " + unit + " cannot be used together with the CMU of its SMU CMU unify unit.")
		{
		}
	}

	// VName (the DC bias datum) defaults to "VC<n>" (CMU1: "VC1"); setting null restores the default.
	public class CmuDescriptor : ResourceDescriptor
	{
		private static readonly HashSet<string> scripted = new HashSet<string>();

		private static readonly IResourceQualifier mfCmu = new UnitQualifier("MFCMU");
		private static readonly IResourceQualifier virtualCmu = new VirtualCmuQualifier();

		private string vName;

		private CmuDescriptor(string name, string number, IResourceQualifier qualifier)
			: base(name, number, qualifier)
		{
		}

		protected CmuDescriptor(CmuDescriptor x)
			: base(x)
		{
			vName = x.vName;
		}

		public string VName
		{
			get { return vName ?? "VC" + Number; }
			set { vName = string.IsNullOrEmpty(value) ? null : value; }
		}

		// "CMU<n>" (n >= 1).
		public static CmuDescriptor Parse(string text)
		{
			if (IsScripted(scripted, text)) return CreateVirtual(text);
			int n = ParseNumber(text, "CMU");
			return new CmuDescriptor(text, n.ToString(System.Globalization.CultureInfo.InvariantCulture), mfCmu);
		}

		// The multi frequency CMU numbered n.
		public static CmuDescriptor CreateMf(int number)
		{
			string n = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return new CmuDescriptor("CMU" + n, n, mfCmu);
		}

		public static CmuDescriptor CreateVirtual()
		{
			return new CmuDescriptor("VCMU", string.Empty, virtualCmu);
		}

		public static CmuDescriptor CreateVirtual(int number)
		{
			string n = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return new CmuDescriptor("VCMU" + n, n, virtualCmu);
		}

		public static CmuDescriptor CreateVirtual(string text)
		{
			text = VirtualText(text);
			return new CmuDescriptor(text, TrailingDigits(text), virtualCmu);
		}

		public static CmuDescriptor CreateVirtual(ResourceDescriptor unit, string script)
		{
			CmuDescriptor result = CreateVirtual(script);
			CmuDescriptor cmuUnit = unit as CmuDescriptor;
			if (cmuUnit != null)
			{
				result = new CmuDescriptor(result.Name, cmuUnit.Number, virtualCmu);
				result.VName = cmuUnit.VName;
			}
			AddScripted(scripted, result.Name);
			return result;
		}

		public override ResourceDescriptor Clone()
		{
			return new CmuDescriptor(this);
		}
	}

	public class CmuDescriptorSet : ResourceDescriptorList<CmuDescriptor>
	{
		public CmuDescriptorSet()
		{
		}

		public CmuDescriptorSet(IEnumerable<CmuDescriptor> items)
			: base(items)
		{
		}
	}

	public interface ISpguDescriptor : IResourceDescriptor
	{
	}

	public interface IVirtualSpguQualifier : IResourceQualifier
	{
	}

	internal sealed class VirtualSpguQualifier : IVirtualSpguQualifier
	{
		public string Name
		{
			get { return "VIRTUAL SPGU"; }
		}
	}

	// VName defaults to "VP<n>" (SPGU1: "VP1", apart from the SMUs' "V1"); setting null restores the default.
	public class SpguDescriptor : ResourceDescriptor, ISpguDescriptor
	{
		private static readonly HashSet<string> scripted = new HashSet<string>();

		private static readonly IResourceQualifier spgu = new UnitQualifier("SPGU");
		private static readonly IResourceQualifier virtualSpgu = new VirtualSpguQualifier();

		private string vName;

		private SpguDescriptor(string name, string number, IResourceQualifier qualifier)
			: base(name, number, qualifier)
		{
		}

		protected SpguDescriptor(SpguDescriptor x)
			: base(x)
		{
			vName = x.vName;
		}

		public string VName
		{
			get { return vName ?? "VP" + Number; }
			set { vName = string.IsNullOrEmpty(value) ? null : value; }
		}

		// "SPGU<n>" (n >= 1).
		public static SpguDescriptor Parse(string text)
		{
			if (IsScripted(scripted, text)) return CreateVirtual(text);
			int n = ParseNumber(text, "SPGU");
			return new SpguDescriptor(text, n.ToString(System.Globalization.CultureInfo.InvariantCulture), spgu);
		}

		public static SpguDescriptor CreateVirtual()
		{
			return new SpguDescriptor("VSPGU", string.Empty, virtualSpgu);
		}

		public static SpguDescriptor CreateVirtual(int number)
		{
			string n = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return new SpguDescriptor("VSPGU" + n, n, virtualSpgu);
		}

		public static SpguDescriptor CreateVirtual(string text)
		{
			text = VirtualText(text);
			return new SpguDescriptor(text, TrailingDigits(text), virtualSpgu);
		}

		public static SpguDescriptor CreateVirtual(ResourceDescriptor unit, string script)
		{
			SpguDescriptor result = CreateVirtual(script);
			SpguDescriptor spguUnit = unit as SpguDescriptor;
			if (spguUnit != null)
			{
				result = new SpguDescriptor(result.Name, spguUnit.Number, virtualSpgu);
				result.VName = spguUnit.VName;
			}
			AddScripted(scripted, result.Name);
			return result;
		}

		public override ResourceDescriptor Clone()
		{
			return new SpguDescriptor(this);
		}
	}

	public interface ISpguDescriptorSet : IResourceDescriptorSet
	{
	}

	public class SpguDescriptorSet : ResourceDescriptorList<SpguDescriptor>, ISpguDescriptorSet
	{
		public SpguDescriptorSet()
		{
		}

		public SpguDescriptorSet(IEnumerable<SpguDescriptor> items)
			: base(items)
		{
		}

		// The set of the one unit.
		public SpguDescriptorSet(SpguDescriptor item)
			: base(new SpguDescriptor[] { item })
		{
		}
	}
}
