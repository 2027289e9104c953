// The start program: does the engine's part. Builds the scene, runs frames, takes the player's keys and
// clicks from standard input (one command a line) and shows what the GUI drew.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--platform") Application.platform = Enum.Parse<RuntimePlatform>(args[i + 1]);
			if (args[i] == "--screen")
			{
				string[] size = args[i + 1].Split('x');
				Screen.width = int.Parse(size[0]);
				Screen.height = int.Parse(size[1]);
			}
		}
		Scene.Build();
		string line;
		while ((line = Console.ReadLine()) != null && Run(line.Trim()))
		{
		}
		Engine.Quit();
	}

	/// <summary>Carries out one command; false when it is quit.</summary>
	public static bool Run(string line)
	{
		string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = words.Length > 1 ? words[1] : string.Empty;
		switch (words.FirstOrDefault())
		{
			case null:
				break;
			case "run":
				for (int i = int.Parse(arg); i > 0; i--) Engine.Step();
				break;
			case "press":
				Press(Enum.Parse<KeyCode>(arg));
				break;
			case "hold":
				Engine.Hold(Enum.Parse<KeyCode>(arg));
				break;
			case "release":
				Engine.Release(Enum.Parse<KeyCode>(arg));
				break;
			case "mouse":
				float[] xy = arg.Split(' ').Select(float.Parse).ToArray();
				Engine.SetMouse(xy[0], xy[1]);
				break;
			case "click":
				if (arg.Length > 0 && !Aim(arg))
				{
					Console.WriteLine("no button: " + arg);
					break;
				}
				Press(KeyCode.Mouse0);
				break;
			case "type":
				Engine.Type(arg);
				Engine.Step();
				break;
			case "screen":
				foreach (var d in Engine.Drawn) Console.WriteLine($"{d.kind} \"{d.text}\" {d.rect}");
				break;
			case "scene":
				PrintScene(arg);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + line);
				break;
		}
		return true;
	}

	static void Press(KeyCode key)
	{
		bool wasHeld = Input.GetKey(key);
		Engine.Hold(key);
		Engine.Step();
		if (!wasHeld) Engine.Release(key);
	}

	/// <summary>Points at the button last drawn with this text or image name, at a spot no other button covers.</summary>
	static bool Aim(string text)
	{
		var buttons = Engine.Drawn.Where(d => d.kind == "button").ToList();
		var target = buttons.LastOrDefault(d => d.text == text);
		if (target.kind == null) return false;
		Rect r = target.rect;
		for (int i = 0; i < 81; i++)
		{
			int k = (i + 40) % 81;
			Vector2 p = new Vector2(r.x + r.width * (0.1f + 0.1f * (k % 9)), r.y + r.height * (0.1f + 0.1f * (k / 9)));
			if (!buttons.Any(b => b.text != text && b.rect.Contains(p)))
			{
				Engine.SetMouse(p.x, p.y);
				return true;
			}
		}
		Engine.SetMouse(r.x + r.width / 2, r.y + r.height / 2);
		return true;
	}

	static void PrintScene(string filter)
	{
		Console.WriteLine($"render: fog {RenderSettings.fog}, fog colour {RenderSettings.fogColor}, ambient {RenderSettings.ambientLight}");
		foreach (GameObject g in Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name.Contains(filter)).ToList())
		{
			string text = g.name + " " + g.transform.position + " rotation " + g.transform.eulerAngles;
			TextMesh mesh = g.GetComponent<TextMesh>();
			if (mesh) text += $" text \"{mesh.text}\"";
			foreach (AudioSource a in g.components.OfType<AudioSource>())
			{
				text += $" audio {(a.clip ? a.clip.name : "none")} volume {a.volume:F2} {(a.isPlaying ? "playing" : "stopped")}";
				a.oneShots.RemoveAll(s => s.end <= Time.realtimeSinceStartup);
				foreach (var s in a.oneShots) text += " one-shot " + s.clip.name;
			}
			if (g.GetComponent<Camera>()) text += " view " + g.GetComponent<Camera>().rect;
			if (g.renderer) text += " renderer " + (g.renderer.enabled ? "on" : "off");
			if (g.collider) text += " collider " + (g.collider.enabled ? "on" : "off");
			Console.WriteLine(text);
		}
	}
}
