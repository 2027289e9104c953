// Stand-in for the game engine (namespace UnityEngine): immediate-mode GUI. Nothing is drawn; each call is
// recorded with its screen rectangle (Engine.Drawn), and a button is pressed when mouse button 0 goes down
// inside it as the matrix and the groups place it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public Texture image;
		public GUIContent(string text, Texture image = null) { this.text = text; this.image = image; }
	}

	public class GUIStyle
	{
		public string name;
		public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };
	}

	public enum EventType { KeyDown, Repaint }

	public class Event
	{
		public EventType type;

		// KeyDown in a frame where a key went down.
		public static Event current => new Event { type = Engine.down.Count > 0 ? EventType.KeyDown : EventType.Repaint };
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static Matrix4x4 matrix
		{
			get => mMatrix.isSet ? mMatrix : Matrix4x4.identity;
			set => mMatrix = value;
		}

		public static GUISkin skin;
		public static int depth;
		public static Color color = Color.white;

		static Matrix4x4 mMatrix;
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		static string nextName, focused;
		static bool clickUsed;

		internal static void Reset()
		{
			focused = null;
			BeginFrame();
		}

		internal static void BeginFrame()
		{
			clickUsed = false;
			BeginCall();
		}

		internal static void BeginCall()
		{
			mMatrix = Matrix4x4.identity;
			color = Color.white;
			groups.Clear();
			groups.Push(Vector2.zero);
			nextName = null;
		}

		static Rect Record(string kind, string text, Rect r)
		{
			Vector2 o = groups.Peek();
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			for (int i = 0; i < 4; i++)
			{
				Vector3 p = matrix.MultiplyPoint(new Vector3(o.x + r.x + (i % 2) * r.width, o.y + r.y + (i / 2) * r.height, 0));
				minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
			}
			Rect screen = new Rect(minX, minY, maxX - minX, maxY - minY);
			Engine.Drawn.Add((kind, text, screen));
			return screen;
		}

		static string Describe(GUIContent c) => string.IsNullOrEmpty(c.text) && c.image ? c.image.name : c.text;

		static bool Pressed(Rect r)
		{
			if (!Input.GetMouseButtonDown(0) || clickUsed) return false;
			Vector3 p = matrix.inverse.MultiplyPoint(new Vector3(Engine.mouse.x, Engine.mouse.y, 0));
			Vector2 o = groups.Peek();
			return clickUsed = r.Contains(new Vector2(p.x - o.x, p.y - o.y));
		}

		public static void BeginGroup(Rect position)
		{
			Vector2 o = groups.Peek();
			groups.Push(new Vector2(o.x + position.x, o.y + position.y));
		}

		public static void EndGroup() => groups.Pop();

		public static void Label(Rect position, string text, GUIStyle style = null) => Record("label", text, position);
		public static void Box(Rect position, string text, GUIStyle style = null) => Record("box", text, position);
		public static void DrawTexture(Rect position, Texture image) => Record("texture", image ? image.name : null, position);
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);

		public static bool Button(Rect position, string text, GUIStyle style = null) => Button(position, new GUIContent(text), style);

		public static bool Button(Rect position, GUIContent content, GUIStyle style = null)
		{
			nextName = null;
			Record("button", Describe(content), position);
			return Pressed(position);
		}

		public static string TextField(Rect position, string text)
		{
			string controlName = nextName;
			nextName = null;
			if (controlName != null && controlName == focused)
			{
				text += Engine.typed;
				Engine.typed = string.Empty;
			}
			Record("textfield", text, position);
			return text;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			BeginGroup(clientRect);
			func(id);
			EndGroup();
			return clientRect;
		}

		public static void FocusWindow(int windowID) { }
		public static void BringWindowToFront(int windowID) { }
		public static void SetNextControlName(string name) => nextName = name;
		public static void FocusControl(string name) => focused = name;
		public static string GetNameOfFocusedControl() => focused ?? string.Empty;
	}
}
