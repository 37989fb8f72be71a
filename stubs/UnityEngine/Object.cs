// Stand-in for the Unity engine's scene, components, coroutines and frame loop: one scene list of
// GameObjects, scripts' Awake/Start/FixedUpdate/Update called by reflection, and Player, the
// stand-in-only entry that runs frames until Application.Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name = string.Empty;
		internal bool destroyed;

		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj.destroyed;
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Player.destroyQueue.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			GameObject gameObject = obj as GameObject;
			Component component = obj as Component;
			if (gameObject != null)
			{
				foreach (Transform child in gameObject.transform.children.ToArray())
				{
					DestroyImmediate(child.gameObject);
				}
				gameObject.transform.parent = null;
				gameObject.destroyed = true;
				gameObject.components.ForEach(c => c.destroyed = true);
				Player.scene.Remove(gameObject);
			}
			else if (component != null)
			{
				component.destroyed = true;
				component.gameObject.components.Remove(component);
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Player.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which keeps the target from being destroyed
		/// when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool mActive = true;

		public Transform transform { get; }

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Player.scene.Add(this);
		}

		internal bool activeInHierarchy
		{
			get { return mActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			mActive = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			// Awake runs at once here, even on an inactive GameObject; Unity delays it until the
			// object is first active.
			if (component is MonoBehaviour behaviour)
			{
				behaviour.Call("Awake");
			}
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Unlike Unity, which by default returns only components on active GameObjects, this stub
		/// also searches inactive objects, depth first, with the object's own component first.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			foreach (Transform child in transform.children)
			{
				if (found == null)
				{
					found = child.gameObject.GetComponentInChildren<T>();
				}
			}
			return found;
		}

		public T GetComponentInParent<T>()
		{
			T found = GetComponent<T>();
			if (found == null && transform.parent != null)
			{
				found = transform.parent.gameObject.GetComponentInParent<T>();
			}
			return found;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public new string name
		{
			get { return gameObject.name; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInParent<T>()
		{
			return gameObject.GetComponentInParent<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		internal void Call(string method)
		{
			MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			try
			{
				info?.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public void StartCoroutine(IEnumerator routine)
		{
			Player.Resume(new Player.Routine { owner = this, steps = routine });
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		// Game time advances a fixed step each frame.
		public static float deltaTime
		{
			get { return Player.FrameTime; }
		}

		internal static float time;
	}

	public static class Application
	{
		internal static bool quit;

		public static bool runInBackground { get; set; }

		public static string dataPath
		{
			// This stub gives the process's base directory without a trailing slash, while Unity
			// gives the player's data folder.
			get { return AppContext.BaseDirectory.TrimEnd('/'); }
		}

		public static void Quit()
		{
			quit = true;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Fixed to false in this stub; Unity gives true in the Editor and in development
			// builds.
			get { return false; }
		}

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	// Stand-in only: the player's frame loop.
	public static class Player
	{
		public const float FrameTime = 0.02f;

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float resumeAt;
			public WWW request;
		}

		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly List<Routine> routines = new List<Routine>();

		// Runs frames, paced in real time, until Application.Quit.
		public static void Run()
		{
			while (!Application.quit)
			{
				Step();
				System.Threading.Thread.Sleep((int)(FrameTime * 1000));
			}
		}

		// Empties the scene, for tests that build it anew.
		public static void Reset()
		{
			scene.Clear();
			routines.Clear();
			destroyQueue.Clear();
			Application.quit = false;
		}

		// One frame: Start where it has not run, FixedUpdate, Update, coroutines, then destroys.
		public static void Step()
		{
			List<MonoBehaviour> behaviours = scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && b))
			{
				behaviour.started = true;
				behaviour.Call("Start");
			}
			behaviours.ForEach(b => { if (b) b.Call("FixedUpdate"); });
			behaviours.ForEach(b => { if (b) b.Call("Update"); });
			foreach (Routine routine in routines.ToArray())
			{
				if (!routine.owner || Time.time >= routine.resumeAt && (routine.request == null || routine.request.isDone))
				{
					routines.Remove(routine);
					Resume(routine);
				}
			}
			Time.time += FrameTime;
			destroyQueue.ForEach(Object.DestroyImmediate);
			destroyQueue.Clear();
		}

		// As in the engine, an exception in a script is logged and ends only that call or coroutine.
		internal static void Resume(Routine routine)
		{
			try
			{
				if (!routine.owner || !routine.steps.MoveNext())
				{
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return;
			}
			WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
			routine.resumeAt = Time.time + (wait != null ? wait.seconds : FrameTime / 2);
			routine.request = routine.steps.Current as WWW;
			routines.Add(routine);
		}
	}
}
