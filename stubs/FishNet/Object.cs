// Stand-in for FishNet's connections, network objects and behaviours, RPC attributes and synced
// types. One process is server and client: each spawned object is shared by both sides.
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Connection
{
    public sealed class NetworkConnection
    {
        internal static readonly NetworkConnection Empty = new(-1);
        internal NetworkConnection(int clientId) { ClientId = clientId; }

        public int ClientId { get; }
        public bool IsValid => ClientId >= 0;
        /// <summary>The first object spawned with this connection as owner: its player.</summary>
        public NetworkObject FirstObject { get; internal set; }
        /// <summary>Read by the woven [TargetRpc] methods: they run only for the local client.</summary>
        public bool IsLocalClient => IsValid && InstanceFinder.IsClientStarted && InstanceFinder.ClientManager.Connection == this;
    }
}

namespace FishNet.Object
{
    using FishNet.Connection;

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    public sealed class NetworkObject : MonoBehaviour
    {
        internal bool ServerStarted;
        internal bool ClientStarted;
        public NetworkConnection Owner { get; internal set; } = NetworkConnection.Empty;

        internal void StartServer()
        {
            ServerStarted = true;
            foreach (var b in gameObject.GetComponents<NetworkBehaviour>()) b.OnStartNetwork();
            foreach (var b in gameObject.GetComponents<NetworkBehaviour>()) b.OnStartServer();
        }

        internal void StartClient()
        {
            if (ClientStarted || !ServerStarted) return;
            ClientStarted = true;
            foreach (var b in gameObject.GetComponents<NetworkBehaviour>()) b.OnStartClient();
        }

        private void OnDestroy()
        {
            if (!ServerStarted) return;
            // Only OnStopNetwork runs here; FishNet also calls OnStopServer and OnStopClient when
            // an object despawns.
            foreach (var b in gameObject.GetComponents<NetworkBehaviour>()) b.OnStopNetwork();
            ServerStarted = ClientStarted = false;
            InstanceFinder.ServerManager?.Spawned.Remove(this);
            if (Owner.FirstObject == this) Owner.FirstObject = null;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject NetworkObject => GetComponent<NetworkObject>();

        public bool IsServerInitialized => NetworkObject?.ServerStarted == true;
        public bool IsClientInitialized => NetworkObject?.ClientStarted == true;
        public NetworkConnection Owner => NetworkObject?.Owner ?? NetworkConnection.Empty;
        public bool IsOwner => IsClientInitialized && Owner.IsLocalClient;
        public TimeManager TimeManager => InstanceFinder.TimeManager;

        public virtual void Awake() { }
        public virtual void OnStartNetwork() { }
        public virtual void OnStopNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }
}

namespace FishNet.Object.Synchronizing
{
    public struct SyncTypeSettings { }

    public class SyncVar<T>
    {
        public SyncVar() { }
        public SyncVar(T value) { Value = value; }
        /// <summary>
        /// The settings are ignored in this stub, while FishNet applies them to how the value is
        /// sent.
        /// </summary>
        public SyncVar(SyncTypeSettings settings) { }
        /// <summary>
        /// A set here only stores the value; in FishNet, setting it on the server raises the
        /// SyncVar's OnChange and sends the value to clients.
        /// </summary>
        public T Value { get; set; }
    }

    public enum SyncListOperation { Add, Insert, Set, RemoveAt, Clear }

    public delegate void SyncListChanged<T>(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);

    /// <summary>A list that raises OnChange on every change; host and client share it.</summary>
    public class SyncList<T> : IReadOnlyList<T>
    {
        private readonly List<T> _items = new();
        public event SyncListChanged<T> OnChange;

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                var old = _items[index];
                _items[index] = value;
                // asServer is always true in this stub; in FishNet a host gets each callback
                // twice, once with true and once with false.
                OnChange?.Invoke(SyncListOperation.Set, index, old, value, true);
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            OnChange?.Invoke(SyncListOperation.Add, _items.Count - 1, default, item, true);
        }

        public void RemoveAt(int index)
        {
            var old = _items[index];
            _items.RemoveAt(index);
            OnChange?.Invoke(SyncListOperation.RemoveAt, index, old, default, true);
        }

        public void Clear()
        {
            _items.Clear();
            OnChange?.Invoke(SyncListOperation.Clear, -1, default, default, true);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
