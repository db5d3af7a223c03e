// Stand-in for the host's program editor components (Agilent.B1500.Scripting.Program): the program components
// that a test setup plug-in puts into a program, their providers and the groups the editor lists them by.
// Written from how the primitive tests plug-in calls it.
using System;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Scripting.Program.ServiceInterface
{
	/// <summary>A part of a program: here, a test setup plug-in placed in a program.</summary>
	public interface IProgramComponent
	{
	}

	/// <summary>Creates program components of one kind, known to the editor by its keyword.</summary>
	public interface IProgramComponentProvider
	{
		string Keyword { get; }

		IProgramComponent CreateProgramComponent();
	}

	public interface IProgramComponentProviderGroup
	{
		string Name { get; }

		bool HasProgramComponentProvider(IProgramComponent component);

		bool HasProgramComponentProvider(string providerKeyword);

		IProgramComponentProvider GetProgramComponentProvider(string providerKeyword);
	}

	/// <summary>A group whose providers the editor offers by default.</summary>
	public interface IDefaultProgramComponentProviderGroup : IProgramComponentProviderGroup
	{
		IProgramComponentProvider[] GetProviderList();
	}
}

namespace Agilent.B1500.Scripting.Program
{
	/// <summary>A test setup plug-in in a program.</summary>
	public class PluginSocket : IProgramComponent
	{
		private readonly ITestSetupPlugin plugin;

		public PluginSocket(ITestSetupPlugin plugin)
		{
			if (plugin == null) throw new ArgumentNullException("plugin");
			this.plugin = plugin;
		}

		public ITestSetupPlugin Plugin
		{
			get { return plugin; }
		}
	}

	/// <summary>
	/// Makes a test setup plug-in provider a program component provider: its keyword is the prefix and the test's
	/// name, and its components are sockets holding the plug-ins it creates.
	/// </summary>
	public class PluginSocketProvider : IProgramComponentProvider
	{
		private readonly TestSetupPluginProvider provider;
		private string keywordPrefix = "";

		public PluginSocketProvider(TestSetupPluginProvider provider)
		{
			if (provider == null) throw new ArgumentNullException("provider");
			this.provider = provider;
		}

		public string KeywordPrefix
		{
			get { return keywordPrefix; }
			set { keywordPrefix = value ?? ""; }
		}

		public string Keyword
		{
			get { return keywordPrefix.Length == 0 ? provider.TestProfile.Name : keywordPrefix + " " + provider.TestProfile.Name; }
		}

		public IProgramComponent CreateProgramComponent()
		{
			return new PluginSocket(provider.CreateTestSetupPlugin());
		}

		public bool IsProgramComponentProvider(IProgramComponent component)
		{
			PluginSocket socket = component as PluginSocket;
			return socket != null && provider.CanCreate(socket.Plugin);
		}
	}
}
