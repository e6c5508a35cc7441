// Stand-in for the Unity engine's platform services: PlayerPrefs, Resources, Application, SystemInfo,
// Input, Mathf, Random, Debug and its logger, and the Android bridge (AndroidJavaClass with the
// url-scheme activity stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>Key-value store; in memory, or kept in the JSON file at FilePath (saved on each change).</summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		private static readonly object gate = new object();
		private static string filePath;

		/// <summary>Host side: null keeps prefs in memory; setting a path loads that file and saves to it.</summary>
		public static string FilePath
		{
			get => filePath;
			set
			{
				lock (gate)
				{
					filePath = value;
					values.Clear();
					if (value == null || !File.Exists(value)) return;
					using var document = JsonDocument.Parse(File.ReadAllText(value));
					foreach (var property in document.RootElement.EnumerateObject())
						values[property.Name] = property.Value.GetString();
				}
			}
		}

		public static bool HasKey(string key)
		{
			lock (gate) return values.ContainsKey(key);
		}

		public static void DeleteKey(string key) => change(() => values.Remove(key));

		/// <summary>
		/// Every change is written to the file at once, whereas Unity keeps changes in memory until
		/// PlayerPrefs.Save or quitting; a null value is stored here as an empty string.
		/// </summary>
		public static void SetString(string key, string value) => change(() => values[key] = value ?? "");

		public static string GetString(string key, string defaultValue = "")
		{
			lock (gate) return values.TryGetValue(key, out var value) ? value : defaultValue;
		}

		private static void save()
		{
			lock (gate)
			{
				if (filePath == null) return;
				var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
				Directory.CreateDirectory(directory);
				File.WriteAllText(filePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
			}
		}

		private static void change(Action action)
		{
			lock (gate) action();
			save();
		}

		internal static void resetForHost()
		{
			lock (gate)
			{
				filePath = null;
				values.Clear();
			}
		}
	}

	/// <summary>Loads assets from the Resources folder beside the program.</summary>
	public static class Resources
	{
		private static readonly string[] Text_Extensions = { ".txt", ".json" };

		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>TextAsset from a text file, a ScriptableObject from path.json, a blank Sprite/AudioClip; else null.</summary>
		public static T Load<T>(string path) where T : Object
		{
			var type = typeof(T);
			var fullPath = Path.Combine(Root, path);
			var assetName = Path.GetFileName(path);
			if (typeof(TextAsset).IsAssignableFrom(type))
			{
				// Only .txt and .json files are looked for, while Unity also loads TextAssets from
				// other extensions such as .xml, .csv and .bytes.
				var file = Text_Extensions.Select(e => fullPath + e).FirstOrDefault(File.Exists);
				return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file)) { name = assetName };
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				if (!File.Exists(fullPath + ".json")) return null;
				// A fresh instance is built and sent Awake and OnEnable on every call, whereas
				// Unity hands back the same loaded asset when a path is loaded again.
				var asset = (ScriptableObject)Activator.CreateInstance(type, true);
				using (var document = JsonDocument.Parse(File.ReadAllText(fullPath + ".json")))
					fill(asset, document.RootElement);
				asset.name = assetName;
				ScriptableObject.awaken(asset);
				return (T)(Object)asset;
			}
			// A blank asset is returned whether or not a file exists at the path, and it is named
			// by the whole path, while Unity returns null for a missing asset and names a loaded
			// one by its file name.
			if (type == typeof(Sprite) || type == typeof(AudioClip))
			{
				var placeholder = (T)Activator.CreateInstance(type);
				placeholder.name = path;
				return placeholder;
			}
			return null;
		}

		private static void fill(object target, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object) return;
			var properties = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
			foreach (var property in json.EnumerateObject()) properties.TryAdd(property.Name, property.Value);
			for (var t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (EngineHost.isSerialized(field) && properties.TryGetValue(field.Name, out var value))
						field.SetValue(target, convert(value, field.FieldType));
			}
		}

		private static object convert(JsonElement json, Type type)
		{
			if (json.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
			if (type == typeof(bool)) return json.ValueKind == JsonValueKind.String ? bool.Parse(json.GetString()) : json.GetBoolean();
			if (type.IsEnum)
				return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true) : Enum.ToObject(type, json.GetInt64());
			if (type.IsPrimitive || type == typeof(decimal))
			{
				object number = json.ValueKind == JsonValueKind.String ? json.GetString() : json.TryGetInt64(out long l) ? l : json.GetDouble();
				return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				var elementType = type.GetElementType();
				var items = json.EnumerateArray().Select(e => convert(e, elementType)).ToArray();
				var array = Array.CreateInstance(elementType, items.Length);
				for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var e in json.EnumerateArray()) list.Add(convert(e, type.GetGenericArguments()[0]));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
				var placeholder = (Object)Activator.CreateInstance(type);
				placeholder.name = json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
				return placeholder;
			}
			if (json.ValueKind == JsonValueKind.Object && !type.IsAbstract
				&& (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
			{
				var instance = Activator.CreateInstance(type, true);
				fill(instance, json);
				return instance;
			}
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
	}

	public enum SystemLanguage
	{
		English = 10,
		Japanese = 22,
	}

	public static class Application
	{
		/// <summary>Host side: every URL opened, in order.</summary>
		public static List<string> OpenedUrls { get; } = new List<string>();

		/// <summary>From LANG (ja* is Japanese, else English); settable by the host.</summary>
		public static SystemLanguage systemLanguage { get; set; } = languageFromEnvironment();

		/// <summary>The browser is the host's: prints the URL and records it.</summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
			OpenedUrls.Add(url);
		}

		private static SystemLanguage languageFromEnvironment() =>
			(Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.Japanese : SystemLanguage.English;

		internal static void resetForHost()
		{
			OpenedUrls.Clear();
			systemLanguage = languageFromEnvironment();
		}
	}

	/// <summary>This machine's description.</summary>
	public static class SystemInfo
	{
		public static string deviceModel
		{
			get
			{
				const string product = "/sys/class/dmi/id/product_name";
				var model = File.Exists(product) ? File.ReadAllText(product).Trim() : "";
				return model.Length > 0 ? model : Environment.MachineName;
			}
		}

		public static string operatingSystem => RuntimeInformation.OSDescription;
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
	}

	public static class Mathf
	{
		public static float Floor(float f) => (float)Math.Floor(f);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	}

	public static class Random
	{
		/// <summary>An int in [min, max) (min when max &lt;= min).</summary>
		public static int Range(int min, int max) => max <= min ? min : System.Random.Shared.Next(min, max);
	}

	public enum LogType
	{
		Error = 0,
		Log = 3,
	}

	public interface ILogger
	{
		void Log(object message);

		void Log(LogType logType, object message);
	}

	/// <summary>Writes errors to standard error; plain log lines are dropped.</summary>
	internal sealed class StandInLogger : ILogger
	{
		public void Log(object message) => this.Log(LogType.Log, message);

		public void Log(LogType logType, object message)
		{
			// Unity's default logger also prints LogType.Log messages; here only the other types
			// reach standard error.
			if (logType != LogType.Log) Console.Error.WriteLine($"{logType}: {message}");
		}
	}

	public static class Debug
	{
		public static ILogger logger { get; } = new StandInLogger();
	}

	/// <summary>Android bridge: static calls go to the stand-in object registered for the Java class name.</summary>
	public class AndroidJavaClass
	{
		private static readonly Dictionary<string, object> standIns = new Dictionary<string, object>
		{
			["com.ccs.url_scheme.UrlSchemeActivity"] = new Android.UrlSchemeActivity(),
		};

		private readonly string className;
		private readonly object standIn;

		public AndroidJavaClass(string className)
		{
			if (!standIns.TryGetValue(className, out this.standIn))
				throw new InvalidOperationException("AndroidJavaClass: no stand-in registered for " + className);
			this.className = className;
		}

		public T CallStatic<T>(string methodName, params object[] args) => (T)this.call(methodName, args);

		public void CallStatic(string methodName, params object[] args) => this.call(methodName, args);

		private object call(string methodName, object[] args)
		{
			args ??= Array.Empty<object>();
			var method = this.standIn.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
				?? throw new MissingMethodException(this.className, methodName);
			try
			{
				return method.Invoke(method.IsStatic ? null : this.standIn, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Throw(e.InnerException);
				throw;
			}
		}
	}
}

namespace UnityEngine.Android
{
	/// <summary>Stand-in for the Java activity com.ccs.url_scheme.UrlSchemeActivity: holds the URL the app was opened with.</summary>
	public class UrlSchemeActivity
	{
		/// <summary>Host side: the URL the app was opened with (null when none).</summary>
		public static string OpenedUrl { get; set; }

		public string getUrlScheme() => OpenedUrl;

		public void deleteUrlScheme() => OpenedUrl = null;
	}
}
