// Stand-in for FishNet's network manager, server and client managers, time manager and
// InstanceFinder, in host mode: one process is the server and its own client. More connections
// can join, and the local client (whose calls the server receives) can be switched to any of them.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.Spawning;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static FishNet.Managing.NetworkManager NetworkManager { get; internal set; }
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
        public static TimeManager TimeManager => NetworkManager?.TimeManager;
        public static bool IsServerStarted => ServerManager?.Started == true;
        public static bool IsClientStarted => ClientManager?.Started == true;
    }
}

namespace FishNet.Managing
{
    public sealed class NetworkManager : MonoBehaviour
    {
        public ServerManager ServerManager { get; } = new();
        public ClientManager ClientManager { get; } = new();
        public TimeManager TimeManager { get; } = new();

        private void Awake() => InstanceFinder.NetworkManager = this;

        private void Update() => TimeManager.Advance(Time.deltaTime);

        private void OnDestroy()
        {
            if (InstanceFinder.NetworkManager == this) InstanceFinder.NetworkManager = null;
        }
    }
}

namespace FishNet.Managing.Timing
{
    /// <summary>Ticks at a fixed rate as frame time passes.</summary>
    public sealed class TimeManager
    {
        public const int TickRate = 30;
        private double _carry;

        public uint Tick { get; private set; }
        public double TickDelta => 1.0 / TickRate;

        public uint TimeToTicks(double seconds) => (uint)Math.Ceiling(seconds * TickRate - 1e-6);

        internal void Advance(double seconds)
        {
            _carry += seconds;
            var ticks = (uint)Math.Floor(_carry * TickRate + 1e-6);
            Tick += ticks;
            _carry -= ticks * TickDelta;
        }
    }
}

namespace FishNet.Managing.Server
{
    public sealed class ServerManager
    {
        internal readonly List<NetworkObject> Spawned = new();
        internal readonly List<NetworkConnection> Clients = new();
        public bool Started { get; private set; }

        /// <summary>Starts the server and spawns the scene's network objects.</summary>
        public void StartConnection()
        {
            if (Started) return;
            Started = true;
            foreach (var nob in UnityEngine.Object.FindObjectsByType<NetworkObject>(FindObjectsSortMode.None)) Spawn(nob);
        }

        public void Spawn(NetworkObject nob, NetworkConnection owner = null)
        {
            if (Spawned.Contains(nob)) return;
            nob.Owner = owner ?? NetworkConnection.Empty;
            if (nob.Owner.IsValid && nob.Owner.FirstObject == null) nob.Owner.FirstObject = nob;
            Spawned.Add(nob);
            nob.StartServer();
            if (InstanceFinder.IsClientStarted) nob.StartClient();
        }

        /// <summary>A new client connects; the scene's PlayerSpawner gives it its player.</summary>
        internal NetworkConnection Connect(bool local)
        {
            var conn = new NetworkConnection(Clients.Count);
            Clients.Add(conn);
            if (local) InstanceFinder.ClientManager.Connection = conn;
            UnityEngine.Object.FindAnyObjectByType<PlayerSpawner>()?.SpawnFor(conn);
            return conn;
        }
    }
}

namespace FishNet.Managing.Client
{
    public sealed class ClientManager
    {
        public bool Started { get; private set; }
        /// <summary>The local client's connection; an invalid one before the client starts.</summary>
        public NetworkConnection Connection { get; internal set; } = NetworkConnection.Empty;

        /// <summary>Starts the local client on the host: every spawned object starts on it, then client 0 connects.</summary>
        public void StartConnection()
        {
            var server = InstanceFinder.ServerManager;
            if (Started || server == null || !server.Started) return;
            Started = true;
            foreach (var nob in server.Spawned.ToList()) nob.StartClient();
            Join(makeLocal: true);
        }

        /// <summary>Another client joins and gets its player; it becomes the local one when asked.</summary>
        public NetworkConnection Join(bool makeLocal = false) => InstanceFinder.ServerManager.Connect(makeLocal);

        /// <summary>Makes another joined client the local one, as if its window were in front.</summary>
        public bool SwitchTo(int clientId)
        {
            var conn = InstanceFinder.ServerManager.Clients.FirstOrDefault(c => c.ClientId == clientId);
            if (conn == null) return false;
            Connection = conn;
            return true;
        }
    }
}

namespace FishNet.Component.Spawning
{
    /// <summary>Spawns each connection's player at the next spawn point; the factory stands in for the prefab.</summary>
    public sealed class PlayerSpawner : MonoBehaviour
    {
        private int _next;
        public Transform[] Spawns = Array.Empty<Transform>();
        public Func<GameObject> PlayerFactory;

        internal void SpawnFor(NetworkConnection conn)
        {
            if (PlayerFactory == null) return;
            var player = PlayerFactory();
            var spawns = Spawns.Where(t => t != null).ToArray();
            if (spawns.Length > 0)
            {
                var point = spawns[_next++ % spawns.Length];
                player.transform.SetPositionAndRotation(point.position, point.rotation);
            }
            InstanceFinder.ServerManager.Spawn(player.GetComponent<NetworkObject>(), conn);
        }
    }
}
