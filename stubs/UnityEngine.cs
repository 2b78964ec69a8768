// Stand-in for the Unity engine (UnityEngine), which no registry serves: only the members that the
// game's scripts call, plus Engine, the host's part (load a level, run frames). Nothing is drawn; the
// clock is simulated, so runs repeat exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		internal bool m_destroyed;

		// A destroyed object is false, as in Unity.
		public static implicit operator bool(Object obj){
			return obj != null && !obj.m_destroyed;
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> s_objects = new List<GameObject>();

		public string name;
		public string tag = "Untagged";
		public readonly Transform transform;
		private bool m_active = true;
		private List<Component> m_components = new List<Component>();

		public GameObject(string name){
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			s_objects.Add(this);
		}

		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy {
			get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value){
			m_active = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : class {
			return GetComponents<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() where T : class {
			return m_components.OfType<T>().ToArray();
		}

		/// <summary>
		/// Sees only objects that are active in the hierarchy.
		/// </summary>
		public static GameObject Find(string name){
			return s_objects.FirstOrDefault(obj => obj.name == name && obj.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag){
			return s_objects.Where(obj => obj.tag == tag && obj.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : class {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component, IEnumerable {
		private Transform m_parent;
		private List<Transform> m_children = new List<Transform>();

		public Transform parent {
			get { return m_parent; }
			set {
				m_parent?.m_children.Remove(this);
				m_parent = value;
				m_parent?.m_children.Add(this);
			}
		}

		/// <summary>
		/// Finds a direct child by name, active or not.
		/// </summary>
		public Transform Find(string name){
			return m_children.FirstOrDefault(child => child.gameObject.name == name);
		}

		public Transform FindChild(string name){
			return Find(name);
		}

		public IEnumerator GetEnumerator(){
			return m_children.GetEnumerator();
		}
	}

	public class MonoBehaviour : Component {
		internal bool m_started;

		/// <summary>
		/// Runs the routine to its first yield now, then one step a frame.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine){
			if(routine.MoveNext()){
				Engine.s_routines.Add(routine);
			}
			return new Coroutine(routine);
		}

		public void StopCoroutine(Coroutine routine){
			Engine.s_routines.Remove(routine.m_routine);
		}
	}

	public class Coroutine {
		internal readonly IEnumerator m_routine;

		internal Coroutine(IEnumerator routine){
			m_routine = routine;
		}
	}

	public class Texture {
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color red { get { return new Color(1, 0, 0, 1); } }
	}

	public record struct Vector4(float x, float y, float z, float w);

	public static class Mathf {
		public static float Min(float a, float b){ return Math.Min(a, b); }
		public static float Max(float a, float b){ return Math.Max(a, b); }
	}

	public static class Time {
		public static float timeScale = 1f;
		public static float deltaTime;
		public static float realtimeSinceStartup;
	}

	public static class Screen {
		public static bool lockCursor;
	}

	public static class Debug {
		public static void Log(object message){
			Console.WriteLine(message);
		}
	}

	public static class PlayerPrefs {
		internal static Dictionary<string, int> s_values = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue){
			return s_values.TryGetValue(key, out int value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value){
			s_values[key] = value;
		}
	}

	public static class Application {
		public static int loadedLevel { get { return 0; } }

		public static void LoadLevel(int index){
			Engine.load();
		}

		public static void Quit(){
			Engine.quit = true;
		}
	}

	public static class Resources {
		/// <summary>
		/// Every live object, active or not.
		/// </summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object {
			return GameObject.s_objects.OfType<T>().ToArray();
		}
	}

	/// <summary>
	/// The host's part of the engine: a fresh start with a level builder, and the frame loop.
	/// </summary>
	public static class Engine {
		public const float frameTime = 1f / 60f;
		public static bool quit;
		internal static List<IEnumerator> s_routines = new List<IEnumerator>();
		private static Action s_level;

		/// <summary>
		/// A fresh run: nothing stored, time running, then the level is built. A reload keeps the time
		/// scale, as Unity does.
		/// </summary>
		public static void boot(Action level){
			s_level = level;
			quit = false;
			Screen.lockCursor = false;
			PlayerPrefs.s_values.Clear();
			Time.realtimeSinceStartup = 0f;
			Time.timeScale = 1f;
			load();
		}

		/// <summary>
		/// Destroys every object and its coroutines, then builds the level again.
		/// </summary>
		internal static void load(){
			foreach(GameObject obj in GameObject.s_objects){
				obj.m_destroyed = true;
			}
			GameObject.s_objects.Clear();
			s_routines.Clear();
			s_level();
		}

		/// <summary>
		/// Each frame calls Start once and then Update on every MonoBehaviour whose object is active,
		/// then steps the coroutines.
		/// </summary>
		public static void runFrames(int count){
			for(int i = 0; i < count; i++){
				Time.realtimeSinceStartup += frameTime;
				Time.deltaTime = frameTime * Time.timeScale;
				foreach(GameObject obj in GameObject.s_objects.ToArray()){
					foreach(MonoBehaviour behaviour in obj.GetComponents<MonoBehaviour>()){
						if(obj.activeInHierarchy){
							if(!behaviour.m_started){
								behaviour.m_started = true;
								call(behaviour, "Start");
							}
							call(behaviour, "Update");
						}
					}
				}
				foreach(IEnumerator routine in s_routines.ToArray()){
					if(!routine.MoveNext()){
						s_routines.Remove(routine);
					}
				}
			}
		}

		private static void call(MonoBehaviour behaviour, string method){
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			behaviour.GetType().GetMethod(method, flags)?.Invoke(behaviour, null);
		}
	}
}
