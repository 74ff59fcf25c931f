// Stand-in for ToolboxFX's framework library Com.HP.App.HPTools: start-up modules, preferences,
// persistence, OS helpers and debug output, as HPFaxUtilities calls them.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Com.HP.App.HPTools
{
	/// <summary>A module that ToolboxFX's AppController starts and shuts down.</summary>
	public interface IStartupModule
	{
		void InitializeModule(Hashtable modules);
		void ShutDown();
	}

	/// <summary>An object that PersistenceManager keeps.</summary>
	public interface IObjectPersistence
	{
		Version Version { get; }
	}

	/// <summary>Values the host application sets.</summary>
	public class Preferences
	{
		private static Hashtable _values = Hashtable.Synchronized(new Hashtable());

		public static object GetValue(string name)
		{
			return _values[name];
		}

		public static void SetValue(string name, object value)
		{
			_values[name] = value;
		}
	}

	/// <summary>
	/// Keeps each object of a device in a file of its own, serialized with the object's own
	/// serialization code, under the application data folder of the application named by the
	/// AppName preference.
	/// </summary>
	public class PersistenceManager
	{
		private static readonly object _lock = new object();

		private static string GetFileName(string devRef, string name)
		{
			string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"HPToolboxFX"), Path.Combine((string)Preferences.GetValue("AppName") ?? string.Empty, "Persistence"));
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				devRef = devRef.Replace(c, '_');
			}
			return Path.Combine(folder, devRef + "_" + name + ".bin");
		}

		public static object GetObject(string devRef, string name)
		{
			string file = GetFileName(devRef, name);
			lock (_lock)
			{
				if (!File.Exists(file))
				{
					return null;
				}
				using (Stream stream = File.OpenRead(file))
				{
					return new BinaryFormatter().Deserialize(stream);
				}
			}
		}

		public static void SetObject(string devRef, string name, IObjectPersistence value)
		{
			string file = GetFileName(devRef, name);
			lock (_lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (Stream stream = File.Create(file))
				{
					new BinaryFormatter().Serialize(stream, value);
				}
			}
		}
	}

	/// <summary>A persisted on/off value.</summary>
	[Serializable]
	public class PersistedBoolean : IObjectPersistence, ISerializable
	{
		private bool _value;
		private Version _version = new Version("1.0.0.0");

		public PersistedBoolean(bool value)
		{
			_value = value;
		}

		protected PersistedBoolean(SerializationInfo info, StreamingContext context)
		{
			_version = (Version)info.GetValue("Version", typeof(Version));
			_value = info.GetBoolean("Value");
		}

		public bool BooleanValue
		{
			get { return _value; }
		}

		public Version Version
		{
			get { return _version; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", _version);
			info.AddValue("Value", _value);
		}
	}

	/// <summary>
	/// File system helpers. Windows access rights have no meaning here: a missing folder is
	/// created, a missing file is no error.
	/// </summary>
	public class OSUtils
	{
		public static void SetEveryoneFullAccessDirectorySecurity(string path)
		{
			Directory.CreateDirectory(path);
		}

		public static void SetEveryoneFullAccessFileSecurity(string path)
		{
		}
	}
}

namespace Com.HP.App.HPTools.HPDebug
{
	/// <summary>Debug output, written to standard error.</summary>
	public class DebugOutput
	{
		public static void WriteLine(string message, int level, params object[] args)
		{
			Console.Error.WriteLine(args == null || args.Length == 0 ? message : string.Format(message, args));
		}
	}

	/// <summary>Detail levels of the debug output.</summary>
	public struct DbgDetail
	{
		public const int NORMAL = 1;
		public const int VERBOSE = 5;
	}

	/// <summary>Component levels of the debug output.</summary>
	public struct DebugBitConstants
	{
		public const int SYSTEM_INFO = 1;
		public const int SYSTEM_COMPONENTRY = 3;
		public const int SYSTEM_DATA = 5;
	}
}
