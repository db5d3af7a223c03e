// Stand-in for the host framework's test method base (Agilent.B1500.Test.Methods): code and data modules,
// test setups and profiles. Written from how the primitive tests plug-in calls it.
using System;
using System.Drawing;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods
{
	public class CodeModule
	{
	}

	public class DataModule
	{
	}

	// The private profile marker for the files that name it without importing Agilent.B1500.Library.ServiceInterface
	// (the Multi Channel I/V Sweep test setup, its setup profile and its setup plug-in provider).
	public class PrivateProfile : Agilent.B1500.Library.ServiceInterface.PrivateProfile
	{
	}
}

namespace Agilent.B1500.Test.Methods
{
	/// <summary>
	/// A test: its name, description and icon, as the derived profile tells them.
	/// </summary>
	public abstract class TestProfile
	{
		protected TestProfile()
		{
		}

		public string Name
		{
			get { return GetName(); }
		}

		public string Description
		{
			get { return GetDescription(); }
		}

		public Image Icon
		{
			get { return GetIcon(); }
		}

		protected abstract string GetName();

		protected abstract string GetDescription();

		protected abstract Image GetIcon();

		/// <summary>
		/// The icon of a test that has none: a blank 32 x 32 bitmap.
		/// </summary>
		public static Image GetNullIcon()
		{
			return new Bitmap(32, 32);
		}
	}

	/// <summary>
	/// The profile of one setup of a test (its name and description, and the test it belongs to).
	/// </summary>
	public abstract class TestSetupProfile : ICloneable
	{
		protected TestSetupProfile()
		{
		}

		protected TestSetupProfile(TestSetupProfile x)
		{
		}

		public abstract object Clone();

		protected abstract string GetName();

		protected abstract string SetName(string value);

		protected abstract string GetDescription();

		protected abstract TestProfile GetTestProfile();

		/// <summary>
		/// A setup's name must have a character other than white space; returns the name.
		/// </summary>
		protected static string VerifyName(string name)
		{
			if (name == null) throw new ArgumentNullException("name");
			if (name.Trim().Length == 0) throw new ArgumentException("A test setup name cannot be empty.", "name");
			return name;
		}

		public class Binding : ModuleBinding
		{
			public Binding()
			{
			}

			public Binding(TestSetupProfile target) : base(target)
			{
			}

			protected Binding(Binding x) : base(x)
			{
			}

			public TestSetupProfile Bound
			{
				get { return (TestSetupProfile)FunctionModule; }
			}

			public virtual Binding Clone()
			{
				return new Binding(this);
			}
		}
	}

	/// <summary>
	/// A test setup as the host runs it: bind the output to an analysis suite, run, flush the results
	/// into the host's script context, import and export as a transport envelope.
	/// </summary>
	public abstract class TestSetup : ICloneable
	{
		protected TestSetup()
		{
		}

		protected TestSetup(TestSetup x)
		{
		}

		public abstract event DataEventHandler DataReady;

		public abstract event DataEventHandler DataSealed;

		public abstract object Clone();

		public abstract void Evaluate(IScriptContext context);

		public abstract void SetExternalScriptContextQuery(ScriptContextQuery query);

		public abstract void BindOutput(AnalysisSuiteSelector analysisSelector);

		public abstract bool IsBound(IAnalysisSuite suite);

		public abstract bool Run();

		public abstract void Abort();

		public abstract void Flush(IScriptContext external);

		public abstract void Restore(AnalysisSuite suite, TestDataStream stream);

		public abstract void Import(Agilent.B1500.Transport.TestSetup envelope);

		public abstract void Export(out Agilent.B1500.Transport.TestSetup envelope);

		public virtual void GetSetupInfo(ref SetupInfo info)
		{
		}

		public virtual string[] GetUserFuncDataNames()
		{
			return new string[0];
		}

		public virtual string[] GetAnalysisFuncDataNames()
		{
			return new string[0];
		}

		public virtual string[] GetUserFuncRefDataNames(bool refresh)
		{
			return new string[0];
		}

		public virtual string[] GetAnalysisFuncRefDataNames(bool refresh)
		{
			return new string[0];
		}

		protected abstract TestSetupProfile GetTestSetupProfile();

		protected virtual void OnInitialized()
		{
		}

		protected virtual void OnSave()
		{
		}

		/// <summary>
		/// Writes the setup to the stream as a package image: its export envelope, in the setup file format.
		/// </summary>
		protected void WritePackageImage(System.IO.Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			Agilent.B1500.Transport.TestSetup envelope;
			Export(out envelope);
			using (Agilent.B1500.Transport.PackageTransporter transporter = new Agilent.B1500.Transport.TestSetupPackage(envelope).CreateTransporter())
			{
				transporter.StoreTo(stream);
			}
		}

		/// <summary>
		/// Reads a package image written by WritePackageImage and imports it.
		/// </summary>
		protected void ReadPackageImage(System.IO.Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			using (Agilent.B1500.Transport.PackageTransporter transporter = new Agilent.B1500.Transport.PackageTransporter(stream))
			{
				Import(new Agilent.B1500.Transport.TestSetupPackage(transporter).TestSetup);
			}
		}

		public class Binding : ModuleBinding
		{
			public Binding()
			{
			}

			public Binding(TestSetup target) : base(target)
			{
			}

			protected Binding(Binding x) : base(x)
			{
			}

			public TestSetup Bound
			{
				get { return (TestSetup)FunctionModule; }
			}

			public virtual Binding Clone()
			{
				return new Binding(this);
			}
		}
	}

	/// <summary>
	/// An item of a sequence that packs itself into a parameter pack at a given index. Here rather than in
	/// ServiceInterface: SmuPortScript.cs implements it without importing any namespace but its own.
	/// </summary>
	public interface IPackableItem
	{
		void Pack(Agilent.B1500.Transport.IParameterPack package, int index);

		void Unpack(Agilent.B1500.Transport.IParameterPack package, int index);
	}

	/// <summary>
	/// The plug-in the host keeps for a setup: the setup itself.
	/// </summary>
	public class TestSetupPlugin : ITestSetupPlugin
	{
		private TestSetup setup;

		public TestSetupPlugin(TestSetup setup)
		{
			if (setup == null) throw new ArgumentNullException("setup");
			this.setup = setup;
		}

		public TestSetup TestSetup
		{
			get { return setup; }
		}
	}

	/// <summary>
	/// Creates the setup plug-ins of one test.
	/// </summary>
	public abstract class TestSetupPluginProvider : ICloneable
	{
		protected TestSetupPluginProvider()
		{
		}

		protected TestSetupPluginProvider(TestSetupPluginProvider x)
		{
		}

		public abstract object Clone();

		public abstract ITestSetupPlugin CreateTestSetupPlugin();

		public abstract bool CanCreate(ITestSetupPlugin plugin);

		// The profile of the test whose plug-ins this provider creates.
		public TestProfile TestProfile
		{
			get { return GetTestProfile(); }
		}

		protected abstract TestProfile GetTestProfile();
	}
}

namespace Agilent.B1500.Test.Methods.ServiceInterface
{
	public interface ITestSetupPlugin
	{
		TestSetup TestSetup { get; }
	}

	/// <summary>
	/// What creates a test's setup plug-ins (MultiChannelIvSweepTestSetupPluginProvider names it; nothing calls it).
	/// </summary>
	public interface ITestSetupPluginProvider
	{
	}

	/// <summary>
	/// Arbitrary linear waveform data: one pattern sequence a SPGU channel.
	/// </summary>
	public interface IAlwgData
	{
		IAlwgPatternSequenceList PatternSequenceList { get; }
	}

	public interface IAlwgPatternSequenceList
	{
		int Count { get; }

		IAlwgPatternSequence this[int index] { get; }

		/// <summary>The sequence of the channel; ArgumentOutOfRangeException when it has none.</summary>
		IAlwgPatternSequence this[IResourceDescriptor channel] { get; }

		int IndexOf(IResourceDescriptor channel);

		void Add(IResourceDescriptor channel);

		void MoveTo(int from, int to);

		void RemoveAt(int index);

		void Rename(IResourceDescriptor channel, IResourceDescriptor newChannel);
	}

	public interface IAlwgPatternSequence
	{
		IResourceDescriptor Channel { get; }

		bool PulseSwitchTransition { get; }

		bool PulseSwitchNormalState { get; }
	}

	/// <summary>
	/// A script text a scripting context could not read as the kind of value asked for.
	/// </summary>
	public class ScriptException : NlsException
	{
		private readonly string script;

		public ScriptException(string script, string message) : base(message)
		{
			this.script = script;
		}

		public string Script
		{
			get { return script; }
		}
	}

	public class NonNumericScriptException : ScriptException
	{
		public NonNumericScriptException(string script)
			: base(script, "Not a numeric script: " + script)
		{
		}
	}

	public class NonNumericVectorScriptException : ScriptException
	{
		public NonNumericVectorScriptException(string script)
			: base(script, "Not a numeric vector script: " + script)
		{
		}
	}

	public class NonStringScriptException : ScriptException
	{
		public NonStringScriptException(string script)
			: base(script, "Not a string script: " + script)
		{
		}
	}

	public class NonDescriptorScriptException : ScriptException
	{
		public NonDescriptorScriptException(string script)
			: base(script, "Not a descriptor script: " + script)
		{
		}
	}

	/// <summary>
	/// A unit script that does not evaluate to an instrument unit; Expression is the script.
	/// </summary>
	public class NonResourceDescriptorScriptException : ScriptException
	{
		public NonResourceDescriptorScriptException(string script)
			: base(script, "Not a unit script: " + script)
		{
		}

		public string Expression
		{
			get { return Script; }
		}
	}

	public class NonAlwgDataScriptException : ScriptException
	{
		public NonAlwgDataScriptException(string script)
			: base(script, "Not an ALWG data script: " + script)
		{
		}
	}
}

namespace Agilent.B1500.Test.Methods
{
	/// <summary>The XML namespaces of the test methods libraries' scripts.</summary>
	public static class ScriptNamespace
	{
		public const string PrimitiveTest = "Agilent.B1500.Test.Methods.PrimitiveTest";
	}
}
