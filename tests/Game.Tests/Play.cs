using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start program does, each time with its own prefs file, and drives it by its commands.</summary>
public static class Play
{
	public static GameState Start(string prefsFile = null, RuntimePlatform platform = RuntimePlatform.WindowsPlayer, int width = 1280, int height = 800)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile ?? Path.GetTempFileName());
		typeof(SaveGame).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Engine.Reset();
		Application.platform = platform;
		Screen.width = width;
		Screen.height = height;
		GameState state = Scene.Build();
		Run(2);
		return state;
	}

	public static void Run(int frames) => Do("run " + frames);

	public static void Do(params string[] commands)
	{
		foreach (string c in commands) Program.Run(c);
	}

	/// <summary>Runs frames until the condition holds; fails after the limit.</summary>
	public static void Until(Func<bool> condition, int maxFrames = 20000)
	{
		for (int i = 0; !condition(); i++)
		{
			Assert.True(i < maxFrames, "condition not reached");
			Engine.Step();
		}
	}

	public static bool Shows(string text) => Engine.Drawn.Any(d => d.text == text);

	public static bool ShowsStart(string text) => Engine.Drawn.Any(d => d.text != null && d.text.StartsWith(text));

	public static string Output(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter capture = new StringWriter();
		Console.SetOut(capture);
		try { action(); }
		finally { Console.SetOut(old); }
		return capture.ToString();
	}

	public static T Private<T>(object target, string field) =>
		(T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
}
