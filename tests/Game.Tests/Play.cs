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
	/// <summary>A clear track has no buildings and spawns no powerups, so a test places what it meets.</summary>
	public static GameState Start(string prefsFile = null, RuntimePlatform platform = RuntimePlatform.WindowsPlayer, int width = 1280, int height = 800, bool clearTrack = false, int day = -1)
	{
		typeof(GameState).GetField("DateCode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, day);
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile ?? Path.GetTempFileName());
		typeof(SaveGame).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Engine.Reset();
		Application.platform = platform;
		Screen.width = width;
		Screen.height = height;
		GameState state = Scene.Build();
		if (clearTrack)
		{
			state.mSpawnManagerPrefab.mStartBuildingsPerChunk = 0;
			state.mSpawnManagerPrefab.mPowerupDistanceFrequency = float.MaxValue;
		}
		Run(2);
		return state;
	}

	/// <summary>Clicks PLAY and flies until the intro is over.</summary>
	public static GameState StartRound(bool clearTrack = true, string prefsFile = null, int day = -1)
	{
		GameState state = Start(prefsFile, clearTrack: clearTrack, day: day);
		Do("run 30", "click PLAY");
		Until(() => state.mPlayer.Distance() > 400);
		return state;
	}

	/// <summary>Puts a copy of a prefab on the ground, ahead of the ship and to its side (+z).</summary>
	public static GameObject PlaceAhead(GameObject prefab, float ahead, float side = 0f)
	{
		Vector3 p = GameState.Instance().mPlayer.transform.position;
		return (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(p.x + ahead, 0, p.z + side), prefab.transform.rotation);
	}

	public static GameObject Tower => GameState.Instance().spawnManager.BuildingClasses[0].BuildingStyles[0].Prefab;

	public static GameObject PowerupPrefab(int index) => GameState.Instance().spawnManager.mPowerupPrefabs[index].Prefab;

	public static int RoundStat(PlayerStatType type)
	{
		Player p = GameState.Instance().mPlayer;
		return p.mStatsTemplate.GetStat(p.Stats(), type, false);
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

	/// <summary>Presses a key that the game reads in its physics step, in a frame that has one.</summary>
	public static void PressForPhysics(string key)
	{
		while (Time.frameTime + Time.timeScale / 60f - Time.fixedTime < Time.fixedDeltaTime) Engine.Step();
		Do("press " + key);
	}

	public static bool Shows(string text) => Engine.Drawn.Any(d => d.text == text);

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

	public static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
}
