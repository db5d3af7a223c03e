// Stand-in for the host framework's function module library store (Agilent.B1500.Library): function modules saved
// and recalled by id, the default module of a type, and the library's transactions. A module is stored as an
// XmlSerializer file <id>.xml in a folder named by its type's full name, under the folder named by the environment
// variable PRIMITIVE_TEST_MODULES (default: PrimitiveTestModules under the temp directory); the module of a type saved
// last is the type's default. Saving a module first saves the modules its bindings hold that differ from their stored
// copy. A transaction journals what the store overwrites or deletes and puts it back on Rollback.
// Written from how the primitive tests plug-in calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Library
{
	/// <summary>
	/// What the library keeps about a saved module.
	/// </summary>
	[Flags]
	public enum ModuleProperties
	{
		None = 0,
		// The module is the library's own: the user does not edit it.
		Protected = 1,
		// The module carries the version of the library that saved it.
		VersionInfoStamped = 2,
	}

	/// <summary>
	/// A module of the function library: saved to and recalled from the library's store by its id.
	/// </summary>
	public class FunctionModule : IDisposable
	{
		private Guid moduleId = Guid.NewGuid();
		private ModuleProperties properties;

		protected FunctionModule()
		{
		}

		public Guid ModuleId
		{
			get { return moduleId; }
		}

		/// <summary>
		/// True when the module differs from its stored copy, or has none.
		/// </summary>
		public bool IsModified
		{
			get { return ModuleStore.IsModified(this); }
		}

		/// <summary>
		/// Stores the module (and the modules its bindings hold that differ from their stored copy); it becomes the
		/// default module of its type. FunctionLibraryException when the store cannot write it.
		/// </summary>
		public void Save()
		{
			ModuleStore.Save(this, new HashSet<Guid>());
		}

		/// <summary>
		/// Removes the module's stored copy.
		/// </summary>
		public void Remove()
		{
			ModuleStore.Remove(this);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A new instance of the type's default module, read from the store; ModuleNotFoundException when none of
		/// the type is saved.
		/// </summary>
		public static FunctionModule CreateDefaultModuleInstance(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			return ModuleStore.LoadDefault(type);
		}

		protected void SetProperty(ModuleProperties value)
		{
			properties |= value;
		}

		// Called before the module is written.
		protected virtual void OnSave()
		{
		}

		// Called after the module is written.
		protected virtual void OnSaved()
		{
		}

		// Called after the module is read from the store.
		protected virtual void OnInitialized()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		internal void Initialize(Guid id)
		{
			moduleId = id;
			OnInitialized();
		}

		internal void RaiseSave()
		{
			OnSave();
		}

		internal void RaiseSaved()
		{
			OnSaved();
		}
	}

	/// <summary>
	/// The library could not store or recall a module.
	/// </summary>
	public class FunctionLibraryException : Exception
	{
		public FunctionLibraryException(string message)
			: base(message)
		{
		}

		public FunctionLibraryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// No module of the id, or no default module of the type, is stored.
	/// </summary>
	public class ModuleNotFoundException : FunctionLibraryException
	{
		public ModuleNotFoundException(string message)
			: base(message)
		{
		}
	}

	public static class LibraryManager
	{
		/// <summary>
		/// Begins a transaction on the store; transactions begun within it join it when they commit.
		/// </summary>
		public static ITransaction BeginTransaction()
		{
			return ModuleStore.BeginTransaction();
		}
	}

	/// <summary>
	/// The store: the files, their XmlSerializers, and the journal of the open transactions.
	/// </summary>
	internal static class ModuleStore
	{
		public const string FolderVariable = "PRIMITIVE_TEST_MODULES";
		private const string DefaultFile = "default";

		private static readonly object sync = new object();
		private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();
		private static readonly List<Transaction> transactions = new List<Transaction>();

		public static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable(FolderVariable);
				return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "PrimitiveTestModules") : folder;
			}
		}

		public static bool Contains(Guid id)
		{
			lock (sync)
			{
				return Find(id) != null;
			}
		}

		public static void Save(FunctionModule module, HashSet<Guid> saving)
		{
			lock (sync)
			{
				if (!saving.Add(module.ModuleId)) return;
				foreach (ModuleBinding binding in BindingsOf(module))
				{
					FunctionModule bound = binding.Held as FunctionModule;
					if (bound != null && IsModified(bound)) Save(bound, saving);
				}
				module.RaiseSave();
				string folder = Path.Combine(Folder, module.GetType().FullName);
				try
				{
					Directory.CreateDirectory(folder);
					Write(Path.Combine(folder, module.ModuleId + ".xml"), Serialize(module));
					Write(Path.Combine(folder, DefaultFile), module.ModuleId.ToString());
				}
				catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is InvalidOperationException)
				{
					throw new FunctionLibraryException("The library cannot store the module " + module.ModuleId + ".", x);
				}
			}
			module.RaiseSaved();
		}

		public static void Remove(FunctionModule module)
		{
			lock (sync)
			{
				string file = Find(module.ModuleId);
				if (file == null) return;
				Journal(file);
				File.Delete(file);
			}
		}

		public static bool IsModified(FunctionModule module)
		{
			lock (sync)
			{
				string file = Find(module.ModuleId);
				return file == null || File.ReadAllText(file) != Serialize(module);
			}
		}

		public static FunctionModule Load(Guid id)
		{
			string file;
			lock (sync)
			{
				file = Find(id);
			}
			if (file == null) throw new ModuleNotFoundException("No module " + id + " is stored.");
			return Read(TypeOf(Path.GetFileName(Path.GetDirectoryName(file))), id, file);
		}

		public static FunctionModule LoadDefault(Type type)
		{
			string folder = Path.Combine(Folder, type.FullName);
			string file = Path.Combine(folder, DefaultFile);
			Guid id;
			lock (sync)
			{
				if (!File.Exists(file) || !File.Exists(Path.Combine(folder, (id = new Guid(File.ReadAllText(file).Trim())) + ".xml")))
				{
					throw new ModuleNotFoundException("No module of " + type.FullName + " is stored.");
				}
			}
			return Read(type, id, Path.Combine(folder, id + ".xml"));
		}

		public static ITransaction BeginTransaction()
		{
			lock (sync)
			{
				Transaction transaction = new Transaction();
				transactions.Add(transaction);
				return transaction;
			}
		}

		// The bindings the module's XmlSerializer writes: its public read/write binding and binding array properties.
		private static IEnumerable<ModuleBinding> BindingsOf(FunctionModule module)
		{
			foreach (PropertyInfo property in module.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0) continue;
				if (property.IsDefined(typeof(XmlIgnoreAttribute), true)) continue;
				if (typeof(ModuleBinding).IsAssignableFrom(property.PropertyType))
				{
					ModuleBinding binding = (ModuleBinding)property.GetValue(module, null);
					if (binding != null) yield return binding;
				}
				else if (property.PropertyType.IsArray && typeof(ModuleBinding).IsAssignableFrom(property.PropertyType.GetElementType()))
				{
					Array bindings = (Array)property.GetValue(module, null);
					if (bindings == null) continue;
					foreach (ModuleBinding binding in bindings)
					{
						if (binding != null) yield return binding;
					}
				}
			}
		}

		private static FunctionModule Read(Type type, Guid id, string file)
		{
			FunctionModule module;
			try
			{
				using (StreamReader reader = new StreamReader(file))
				{
					module = (FunctionModule)SerializerOf(type).Deserialize(reader);
				}
			}
			catch (Exception x) when (x is IOException || x is InvalidOperationException)
			{
				throw new FunctionLibraryException("The library cannot read the module " + id + ".", x);
			}
			module.Initialize(id);
			return module;
		}

		private static string Serialize(FunctionModule module)
		{
			StringWriter text = new Utf8StringWriter();
			SerializerOf(module.GetType()).Serialize(text, module);
			return text.ToString();
		}

		// Text that declares the encoding the store writes its files in.
		private sealed class Utf8StringWriter : StringWriter
		{
			public override Encoding Encoding
			{
				get { return new UTF8Encoding(false); }
			}
		}

		private static XmlSerializer SerializerOf(Type type)
		{
			lock (serializers)
			{
				XmlSerializer serializer;
				if (!serializers.TryGetValue(type, out serializer))
				{
					serializers.Add(type, serializer = new XmlSerializer(type));
				}
				return serializer;
			}
		}

		private static string Find(Guid id)
		{
			if (id == Guid.Empty || !Directory.Exists(Folder)) return null;
			string[] files = Directory.GetFiles(Folder, id + ".xml", SearchOption.AllDirectories);
			return files.Length > 0 ? files[0] : null;
		}

		// The module type of the full name, from the assemblies loaded.
		private static Type TypeOf(string fullName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(fullName);
				if (type != null && typeof(FunctionModule).IsAssignableFrom(type)) return type;
			}
			throw new FunctionLibraryException("No module type " + fullName + " is loaded.");
		}

		private static void Write(string file, string text)
		{
			Journal(file);
			File.WriteAllText(file, text, new UTF8Encoding(false));
		}

		// Keeps the file's content (or its absence) as of before the open transactions touched it.
		private static void Journal(string file)
		{
			foreach (Transaction transaction in transactions)
			{
				transaction.Keep(file);
			}
		}

		private sealed class Transaction : ITransaction
		{
			private readonly Dictionary<string, string> kept = new Dictionary<string, string>();
			private bool open = true;

			public void Keep(string file)
			{
				if (!kept.ContainsKey(file)) kept.Add(file, File.Exists(file) ? File.ReadAllText(file) : null);
			}

			// Puts back every file the store changed since the transaction began.
			public void Rollback()
			{
				lock (sync)
				{
					if (!open) return;
					foreach (KeyValuePair<string, string> file in kept)
					{
						if (file.Value == null) File.Delete(file.Key);
						else File.WriteAllText(file.Key, file.Value, new UTF8Encoding(false));
					}
					Close();
				}
			}

			// Keeps the changes; a commit after a rollback does nothing.
			public void Commit()
			{
				lock (sync)
				{
					if (open) Close();
				}
			}

			private void Close()
			{
				open = false;
				kept.Clear();
				transactions.Remove(this);
			}
		}
	}
}

namespace Agilent.B1500.Library.ServiceInterface
{
	public interface ITransaction
	{
		void Commit();

		void Rollback();
	}
}
