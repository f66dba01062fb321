// A plain stand-in for Unity's engine (UnityEngine): objects, components, transforms, time, random
// numbers and the console, written from what the game's scripts call. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => ReferenceEquals(this, other);
		public override int GetHashCode() => base.GetHashCode();

		public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Clone(original, null, position, rotation);
		}

		// Instantiating a component clones its GameObject and returns the clone's component. A clone
		// with a parent keeps the original's local position under it; one without keeps its world
		// position unless a position is given.
		private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var copy = source.Copy(parent, source.name + "(Clone)");
			if (parent == null) copy.transform.position = position ?? source.transform.position;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (original is GameObject) return (T)(Object)copy;
			return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
		}

		/// <summary>
		/// Takes effect at once, whereas Unity delays destruction until after the current frame's
		/// update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			obj.destroyed = true;
			if (obj is GameObject gameObject)
			{
				gameObject.components.ForEach(component => component.destroyed = true);
				for (int i = 0; i < gameObject.transform.childCount; i++) Destroy(gameObject.transform.GetChild(i).gameObject);
			}
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return SceneLoop.Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToArray();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = AddComponent<Transform>();
			SceneLoop.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			// No Awake is called here, unlike Unity, which calls it as a component is added to an
			// active object; in this stub Awake runs only from SceneLoop.Begin.
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public void SetActive(bool value) => activeSelf = value;

		internal GameObject Copy(Transform parent, string copyName)
		{
			var copy = new GameObject(copyName) { activeSelf = activeSelf };
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.rotation = transform.rotation;
			foreach (var component in components.Skip(1)) copy.components.Add(component.CloneFor(copy));
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i).gameObject;
				child.Copy(copy.transform, child.name);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal Component CloneFor(GameObject owner)
		{
			// A shallow copy: references to objects inside the original hierarchy still point at
			// the originals, whereas Unity's Instantiate remaps them to the copies.
			var clone = (Component)MemberwiseClone();
			clone.gameObject = owner;
			return clone;
		}
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine) => SceneLoop.StartCoroutine(this, routine);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	// World position is the parent's position plus the local position; rotation and scale are
	// kept per object.
	public class Transform : Component
	{
		private Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}
		public Transform parent
		{
			get => parentTransform;
			set
			{
				var worldPosition = position;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = worldPosition;
			}
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime => SceneLoop.FixedStep;
	}

	public static class Random
	{
		private static System.Random generator = new System.Random();
		public static void InitState(int seed) => generator = new System.Random(seed);
		// The integer form leaves out max.
		public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
		/// <summary>
		/// The float form never returns max, whereas Unity's includes it; a seed also gives a
		/// different sequence from Unity's.
		/// </summary>
		public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored, unlike Unity, which adds the required component.
		/// </summary>
		public RequireComponent(Type type) { }
	}
}
