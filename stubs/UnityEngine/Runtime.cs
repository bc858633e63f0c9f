// Stand-in for the Unity engine: time, input, the console and the player loop that runs the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
	}

	public static class Input
	{
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static readonly HashSet<string> keysDown = new HashSet<string>();

		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
		public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;
		public static bool GetKeyDown(string name) => keysDown.Contains(name);
		public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString().ToLowerInvariant());

		// Host side: holds an axis or button at a value until it is set again.
		public static void SetAxis(string name, float value) => axes[name] = value;

		// Host side: the key counts as pressed for the next frame only.
		public static void PressKey(string name) => keysDown.Add(name);

		internal static void EndFrame() => keysDown.Clear();
		internal static void Clear() { axes.Clear(); keysDown.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);

		// There is no renderer, so lines are not drawn.
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	// The HUD's screen is the console.
	public static class GUI
	{
		public static void Box(Rect position, string text) => Console.WriteLine(text);
		public static void Label(Rect position, string text) => Console.WriteLine("  " + text);
	}

	// The engine's part that runs a scene: each call is one frame.
	public static class PlayerLoop
	{
		public static readonly List<GameObject> Objects = new List<GameObject>();

		public static void RunFrame()
		{
			List<MonoBehaviour> scripts = Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			List<MonoBehaviour> fresh = scripts.FindAll(s => !s.started);
			fresh.ForEach(s => s.Call("Awake", null));
			fresh.ForEach(s => { s.started = true; s.Call("Start", null); });
			scripts.RemoveAll(s => !s.enabled);
			Time.deltaTime = Time.fixedDeltaTime;
			Time.time += Time.deltaTime;
			scripts.ForEach(s => s.Call("FixedUpdate", null));
			Physics.Simulate(Time.fixedDeltaTime);
			scripts.ForEach(s => s.Call("Update", null));
			scripts.ForEach(s => s.Call("LateUpdate", null));
			Input.EndFrame();
		}

		// Clears the scene, Time and Input.
		public static void Reset()
		{
			Objects.Clear();
			Time.time = Time.deltaTime = 0f;
			Time.fixedDeltaTime = 0.02f;
			Time.timeScale = 1f;
			Input.Clear();
			Physics.Clear();
		}
	}
}
