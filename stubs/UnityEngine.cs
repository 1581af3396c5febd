// Stand-in for the Unity engine: only the members this project calls, and Engine, the player loop
// that the example and the tests run in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public static T FindObjectOfType<T>() where T : Component
		{
			foreach (GameObject o in Engine.scene)
			{
				T c = o.GetComponent<T>();
				if (c != null) return c;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component
	{
		List<Transform> children = new List<Transform>();
		/// <summary>
		/// Unlike Unity, the child stays in any earlier parent's children list, and a null parent
		/// throws here instead of making the object a root.
		/// </summary>
		public void SetParent(Transform parent) { parent.children.Add(this); }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string name in path.Split('/'))
				if ((t = t.children.Find(c => c.gameObject.name == name)) == null) return null;
			return t;
		}
	}

	/// <summary>
	/// Engine here never reads enabled, so a disabled behaviour still gets Start, Update and every
	/// sent message, which Unity skips for disabled behaviours.
	/// </summary>
	public class Behaviour : Component { public bool enabled = true; }

	public class Camera : Behaviour { }

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		/// <summary>
		/// Returns nothing here, unlike Unity's Coroutine, so a started routine cannot be handed to
		/// a stop call.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) { Engine.Run(routine); }
		public void StartCoroutine(string methodName) { Engine.Run((IEnumerator)Engine.Call(this, methodName)); }
		public void Invoke(string methodName, float time) { Engine.Run(Invoked(methodName, time)); }
		IEnumerator Invoked(string methodName, float time)
		{
			yield return new WaitForSeconds(time);
			Engine.Call(this, methodName);
		}
	}

	public class GameObject : Object
	{
		public string name;
		public Transform transform;
		internal List<Component> components = new List<Component>();

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.scene.Add(this);
			transform = (Transform)AddComponent(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}
		public static GameObject Find(string name) { return Engine.scene.Find(o => o.name == name); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.Call(c, "Awake");
			return c;
		}
		public T GetComponent<T>() where T : Component { return (T)components.Find(c => c is T); }
	}

	public class WaitForSeconds
	{
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Debug
	{
		// One line a message, as the console's list shows it
		public static void Log(object message)
		{
			// Only the text before the first newline is written, and a null message throws here,
			// where Unity logs the whole message and prints Null for null.
			string s = message.ToString();
			Console.WriteLine(s.IndexOf('\n') < 0 ? s : s.Substring(0, s.IndexOf('\n')).TrimEnd());
		}
	}

	public static class Time { public static float time, deltaTime; }

	public enum KeyCode { None, Escape }

	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return key == Engine.released; }
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application
	{
		public static RuntimePlatform platform;
		public static event Action quitting = delegate { };
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.Send("OnApplicationQuit");
			quitting();
		}
	}

	public static class PlayerPrefs
	{
		static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
		static Dictionary<string, string> prefs;

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, string>();
					if (File.Exists(file))
						foreach (string line in File.ReadAllLines(file))
						{
							string[] pair = line.Split('\t', 2);
							prefs[pair[0]] = pair[1];
						}
				}
				return prefs;
			}
		}
		public static int GetInt(string key, int defaultValue) { return Prefs.ContainsKey(key) ? int.Parse(prefs[key]) : defaultValue; }
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
		public static string GetString(string key, string defaultValue) { return Prefs.ContainsKey(key) ? prefs[key] : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static void Save()
		{
			File.WriteAllLines(file, Prefs.Select(p => p.Key + "\t" + p.Value));
			Debug.Log("PlayerPrefs.Save");
		}
	}

	// The player loop: frames, messages to every behaviour, a key released, and the native plugins' messages
	public static class Engine
	{
		class Routine { public IEnumerator steps; public int frame; public float time; }

		internal static List<GameObject> scene = new List<GameObject>();
		internal static KeyCode released;
		static List<Routine> routines = new List<Routine>();
		static List<Action> posted = new List<Action>();
		static int frame;

		// A native plugin's message (UnitySendMessage), delivered in the next frame
		public static void Post(Action message) { posted.Add(message); }

		public static void Frames(int count)
		{
			for (int n = 0; n < count; n++)
			{
				frame++;
				Time.deltaTime = 1 / 30f;
				Time.time += Time.deltaTime;
				foreach (MonoBehaviour b in Behaviours())
					if (!b.started) { b.started = true; Call(b, "Start"); }
				List<Action> messages = posted;
				posted = new List<Action>();
				foreach (Action m in messages) m();
				Send("Update");
				foreach (Routine r in routines.ToArray())
					if (r.frame <= frame && r.time <= Time.time) Step(r);
			}
		}

		// OnApplicationPause, OnApplicationFocus, OnApplicationQuit... to every behaviour that has it
		public static void Send(string message, params object[] args)
		{
			foreach (MonoBehaviour b in Behaviours()) Call(b, message, args);
		}

		// The key is released in the next frame
		public static void Release(KeyCode key)
		{
			released = key;
			Frames(1);
			released = KeyCode.None;
		}

		internal static void Run(IEnumerator steps)
		{
			Routine r = new Routine();
			r.steps = steps;
			routines.Add(r);
			Step(r);
		}

		static void Step(Routine r)
		{
			if (!r.steps.MoveNext()) { routines.Remove(r); return; }
			WaitForSeconds wait = r.steps.Current as WaitForSeconds;
			r.frame = frame + 1;
			r.time = wait != null ? Time.time + wait.seconds : 0;
		}

		static List<MonoBehaviour> Behaviours() { return scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList(); }

		internal static object Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return m == null ? null : m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}
	}
}
