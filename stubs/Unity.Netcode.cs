// A plain stand-in for the parts of Unity Netcode that the game's scripts use. There is no network:
// StartHost makes this process the host, and the RPC attributes do nothing, so an RPC runs locally,
// as it does on a host. It is not Unity Netcode.
using System;
using UnityEngine;

namespace Unity.Netcode
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager Singleton { get; private set; }
		public bool IsListening { get; private set; }
		public bool IsServer { get; private set; }
		public bool IsClient { get; private set; }
		public bool IsHost { get; private set; }

		private void Awake()
		{
			Singleton = this;
		}

		public bool StartHost()
		{
			IsListening = IsServer = IsClient = IsHost = true;
			return true;
		}
	}

	public abstract class NetworkBehaviour : MonoBehaviour
	{
		public NetworkManager NetworkManager => NetworkManager.Singleton;
		public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
		public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
		public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ServerRpcAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ClientRpcAttribute : Attribute { }
}
