// A plain stand-in for Unity's UnityEvent: listeners are called in the order they were added. It is
// not Unity.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void Invoke()
		{
			foreach (var call in listeners.ToArray()) call();
		}
	}
}
