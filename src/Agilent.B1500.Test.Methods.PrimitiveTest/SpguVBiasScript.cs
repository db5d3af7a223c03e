/*
 * Bias setup whose pulse and Alwg bias members are the script variants, and which forwards Pack
 * and Unpack to whichever of them is the current Bias. The constructor gives the base a new
 * SpguVPulseBiasScript and a new SpguVAlwgBiasScript, which is why the PulseBias and AlwgBias
 * getters can downcast. The inherited IO properties are disabled and replaced by
 * ScriptablePulseBiasIO and ScriptableAlwgBiasIO, which expose the concrete script types.
 */
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("SpguVBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class SpguVBiasScript : SpguVBiasSetup, ISpguVBiasScript
	{
		public SpguVBiasScript()
			: this(new NullSetupContext(), SpguDescriptor.CreateVirtual())
		{
		}

		public SpguVBiasScript(ISetupContext context, SpguDescriptor spguDscr)
			: base(context, spguDscr, new SpguVPulseBiasScript(), new SpguVAlwgBiasScript())
		{
		}

		protected SpguVBiasScript(SpguVBiasScript x)
			: base(x)
		{
		}
		
		[XmlIgnore]
		ISpguVPulseBiasScript ISpguVBiasScript.PulseBias
		{
			get
			{
				return this.PulseBias;
			}
		}

		[XmlIgnore]
		public new SpguVPulseBiasScript PulseBias
		{
			get
			{
				// Throws InvalidCastException if the base ever holds a pulse bias of a different
				// type.
				return (SpguVPulseBiasScript)base.PulseBias;
			}
		}

		[XmlIgnore]
		ISpguVAlwgBiasScript ISpguVBiasScript.AlwgBias
		{
			get
			{
				return this.AlwgBias;
			}
		}

		[XmlIgnore]
		public new SpguVAlwgBiasScript AlwgBias
		{
			get
			{
				return (SpguVAlwgBiasScript)base.AlwgBias;
			}
		}

		/// <summary>
		/// Always reads null and ignores writes; ScriptablePulseBiasIO reaches the underlying base
		/// property instead.
		/// </summary>
		[XmlIgnore]
		public override SpguVPulseBiasSetup PulseBiasIO
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// Always reads null and ignores writes; ScriptableAlwgBiasIO reaches the underlying base
		/// property instead.
		/// </summary>
		[XmlIgnore]
		public override SpguVAlwgBiasSetup AlwgBiasIO
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public virtual SpguVPulseBiasScript ScriptablePulseBiasIO
		{
			get
			{
				return (SpguVPulseBiasScript)base.PulseBiasIO;
			}
			set
			{
				base.PulseBiasIO = value;
			}
		}

		public virtual SpguVAlwgBiasScript ScriptableAlwgBiasIO
		{
			get
			{
				return (SpguVAlwgBiasScript)base.AlwgBiasIO;
			}
			set
			{
				base.AlwgBiasIO = value;
			}
		}

		public override object Clone()
		{
			return new SpguVBiasScript(this);
		}

		/// <summary>
		/// Only the null check runs; the nested bias scripts are not evaluated here.
		/// </summary>
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);
		}
		
		public void Pack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			
			// Bias is matched by reference identity. If it is neither member object, nothing is
			// packed.
			if (object.ReferenceEquals(this.Bias, this.PulseBias))
				this.PulseBias.Pack(package, index);
			else if (object.ReferenceEquals(this.Bias, this.AlwgBias))
				this.AlwgBias.Pack(package, index);
		}

		public void Unpack(IParameterPack package, int index)
		{
			Throw.ForNull(package);
			
			// Uses the same reference test as Pack, so a package is read back into the member that
			// wrote it.
			if (object.ReferenceEquals(this.Bias, this.PulseBias))
				this.PulseBias.Unpack(package, index);
			else if (object.ReferenceEquals(this.Bias, this.AlwgBias))
				this.AlwgBias.Unpack(package, index);
		}
	}
}
