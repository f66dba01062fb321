// Not a Unity API: the stand-in's own small loop that does the engine's part. It holds the scene's
// objects, calls Awake on every component of the scene, then Start, then runs fixed steps of 0.02 s
// of game time, each calling FixedUpdate and advancing the coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class SceneLoop
	{
		public const float FixedStep = 0.02f;
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Routine> routines = new List<Routine>();
		private static int steps;

		internal static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);
		internal static void Add(GameObject gameObject) => objects.Add(gameObject);

		/// <summary>Destroys the scene before, as loading a new scene does, and sets the clock to 0.</summary>
		public static void NewScene()
		{
			objects.ForEach(Object.Destroy);
			objects.Clear();
			routines.Clear();
			steps = 0;
			Time.time = 0;
		}

		/// <summary>Awake on every component of the scene, then Start.</summary>
		public static void Begin()
		{
			Call("Awake");
			Call("Start");
		}

		public static void Step()
		{
			steps++;
			Time.time = steps * FixedStep;
			Call("FixedUpdate");
			foreach (var routine in routines.ToList())
			{
				if (routine.owner.destroyed) routines.Remove(routine);
				else if (routine.step < steps && Time.time >= routine.resumeAt) Advance(routine);
			}
		}

		public static void Run(float seconds)
		{
			for (int i = Mathf.RoundToInt(seconds / FixedStep); i > 0; i--) Step();
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			Advance(new Routine { owner = owner, body = body });
		}

		// Runs the coroutine to its next yield: null waits for the next step, WaitForSeconds for game time.
		private static void Advance(Routine routine)
		{
			routines.Remove(routine);
			if (!routine.body.MoveNext()) return;
			routine.step = steps;
			routine.resumeAt = Time.time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0);
			routines.Add(routine);
		}

		private static void Call(string method)
		{
			foreach (var behaviour in Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
			{
				if (behaviour.destroyed) continue;
				behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}

		private sealed class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int step;
			public float resumeAt;
		}
	}
}
