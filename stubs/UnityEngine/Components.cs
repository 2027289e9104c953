// Stand-in for the game engine (namespace UnityEngine): cameras, lights, renderers, materials, text,
// sound and render settings as plain data. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object { }

	public class GUISkin : Object { }

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Color color { get => colors.TryGetValue("_Color", out Color c) ? c : Color.white; set => colors["_Color"] = value; }
		public void SetColor(string propertyName, Color value) => colors[propertyName] = value;

		internal override Object Clone()
		{
			Material m = (Material)base.Clone();
			m.colors = new Dictionary<string, Color>(colors);
			return m;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool instanced;

		// The first read makes this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!instanced)
				{
					sharedMaterial = sharedMaterial ? (Material)Object.Instantiate(sharedMaterial) : new Material();
					instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		internal Vector3[] positions = new Vector3[2];
		internal float startWidth, endWidth;
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class ParticleSystem : Component { }

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class Camera : Behaviour
	{
		public float fov = 60f;
		public Rect rect = new Rect(0, 0, 1, 1);
		float? mAspect;

		public float aspect
		{
			get => mAspect ?? Screen.width * rect.width / (Screen.height * rect.height);
			set => mAspect = value;
		}

		public static Camera main => Engine.SceneObjects()
			.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static Color ambientLight;
		public static Material skybox;
	}

	public class AudioClip : Object
	{
		public float length;
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	/// <summary>Play state only: a non-looping clip stops once its length has passed.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		bool playing;
		float startTime;
		internal List<(AudioClip clip, float end)> oneShots = new List<(AudioClip, float)>();

		public bool isPlaying => playing && clip && (loop || Time.realtimeSinceStartup - startTime < clip.length);

		public void Play()
		{
			playing = true;
			startTime = Time.realtimeSinceStartup;
		}

		public void Stop() => playing = false;

		public void PlayOneShot(AudioClip oneShot)
		{
			oneShots.RemoveAll(s => s.end <= Time.realtimeSinceStartup);
			oneShots.Add((oneShot, Time.realtimeSinceStartup + oneShot.length));
		}
	}
}
