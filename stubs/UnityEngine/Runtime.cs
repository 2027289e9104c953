// Stand-in for the game engine (namespace UnityEngine): time, logging, the application, screen, input,
// resources, player prefs and web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		internal static float frameTime, fixedTime, frameDelta, unscaledTime;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		public static float time => Engine.inFixedStep ? fixedTime : frameTime;
		public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : frameDelta;
		public static float realtimeSinceStartup => unscaledTime;

		internal static void BeginFrame(float unscaledDelta)
		{
			unscaledTime += unscaledDelta;
			frameDelta = unscaledDelta * timeScale;
			frameTime += frameDelta;
		}

		internal static void Reset()
		{
			frameTime = fixedTime = frameDelta = unscaledTime = 0f;
			timeScale = 1f;
		}
	}

	public static class Debug
	{
		// A development build.
		public static bool isDebugBuild => true;
		public static void Log(object message) => Console.WriteLine("Log: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public enum RuntimePlatform { WindowsPlayer, WindowsWebPlayer, IPhonePlayer }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static int targetFrameRate;
		public static bool isPlaying => true;
		public static bool isWebPlayer => platform == RuntimePlatform.WindowsWebPlayer;
		/// <summary>
		/// Only prints the address here, where Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
		/// <summary>
		/// Only prints the script here, where Unity runs it in the page hosting the web player.
		/// </summary>
		public static void ExternalEval(string script) => Console.WriteLine("ExternalEval: " + script);
	}

	public static class Screen
	{
		public static int width = 1280, height = 800;
	}

	public enum KeyCode
	{
		Return, Escape, Space, Minus, Equals, S, J, L, R,
		KeypadMinus, KeypadPlus, UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, Mouse0,
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) => Engine.held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => Engine.down.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

		// The project's input settings: button "Action" is the up arrow.
		public static bool GetButton(string name) => name == "Action" && GetKey(KeyCode.UpArrow);
		public static bool GetButtonDown(string name) => name == "Action" && GetKeyDown(KeyCode.UpArrow);

		// Axis "Steering": left arrow -1, right arrow +1.
		public static float GetAxisRaw(string name) =>
			name != "Steering" ? 0f : (GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) ? 1f : 0f);

		// Bottom-left origin.
		public static Vector3 mousePosition => new Vector3(Engine.mouse.x, Screen.height - Engine.mouse.y, 0);
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		// Reads Resources/NAME.xml beside the program.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".xml");
			return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
		}
	}

	/// <summary>Kept in the file that PLAYERPREFS_FILE names: read at first use, written on Save and at quit.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, int> loaded;

		static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-playerprefs");

		static Dictionary<string, int> Values()
		{
			if (loaded == null)
			{
				loaded = new Dictionary<string, int>();
				foreach (string[] pair in File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')) : new string[0][])
				{
					if (pair.Length == 2) loaded[pair[0]] = int.Parse(pair[1]);
				}
			}
			return loaded;
		}

		public static int GetInt(string key, int defaultValue = 0) => Values().TryGetValue(key, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) => Values()[key] = value;
		public static void DeleteAll() => Values().Clear();
		public static void Save() => File.WriteAllLines(FilePath, Values().Select(p => p.Key + "\t" + p.Value));
	}

	/// <summary>The fields of a form that a WWW request posts.</summary>
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	/// <summary>A form posted in the background; a coroutine that yields it waits until it is done.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task<HttpResponseMessage> request;
		string body;

		public WWW(string url, WWWForm form)
		{
			request = client.PostAsync(url, new FormUrlEncodedContent(form.fields));
		}

		public bool isDone => request.IsCompleted;

		public string error
		{
			get
			{
				if (!request.IsCompleted) return null;
				if (request.IsFaulted) return request.Exception.GetBaseException().Message;
				if (request.IsCanceled) return "Request timed out";
				return request.Result.IsSuccessStatusCode ? null : (int)request.Result.StatusCode + " " + request.Result.ReasonPhrase;
			}
		}

		public string text => body ??= isDone && error == null ? request.Result.Content.ReadAsStringAsync().Result : string.Empty;
	}
}
