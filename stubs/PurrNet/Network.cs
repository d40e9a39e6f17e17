// Stand-in for the PurrNet networking library, in host mode in one process: this machine is the
// server and its own client at once, so a remote call made here runs at once (no weaving).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PurrNet.Modules;
using UnityEngine;

namespace PurrNet
{
    public readonly record struct PlayerID(ushort id);

    public class NetworkIdentity : MonoBehaviour
    {
        public int id { get; private set; }
        public PlayerID? owner { get; private set; }
        public bool isSpawned { get; private set; }
        public bool isServer => NetworkManager.isServerStatic;
        public bool isOwner => owner == NetworkManager.localPlayer;

        internal void Spawn(PlayerID? spawnOwner)
        {
            id = ++NetworkManager.lastId;
            owner = spawnOwner;
            isSpawned = true;
            NetworkManager.spawned[id] = this;
            OnSpawned();
        }

        protected virtual void OnSpawned() { }

        protected virtual void OnDestroy() => NetworkManager.spawned.Remove(id);
    }

    public class NetworkBehaviour : NetworkIdentity { }

    public class NetworkManager : MonoBehaviour
    {
        internal static readonly Dictionary<int, NetworkIdentity> spawned = new Dictionary<int, NetworkIdentity>();
        internal static int lastId;
        private static PlayerID? _spawnOwner;

        public static bool isServerStatic { get; private set; }
        public static PlayerID localPlayer { get; private set; }

        /// <summary>Starts as host (server and local player 1): registers every packer and remote
        /// call, then spawns the network objects of the scene.</summary>
        public void StartHost()
        {
            isServerStatic = true;
            localPlayer = new PlayerID(1);
            spawned.Clear();
            string purrNet = typeof(NetworkManager).Assembly.GetName().Name;
            var registrations = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == purrNet)).SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RegisterPackersAttribute>()))
                .Where(r => r.attribute != null).OrderBy(r => r.attribute.order).ToList();
            foreach (var (method, _) in registrations) method.Invoke(null, null);
            Debug.Log($"[NetworkManager] host started: {registrations.Count} registrations, {Manifest.rpcs.Count} remote calls");
            foreach (var identity in FindObjectsByType<NetworkIdentity>(FindObjectsSortMode.None)) identity.Spawn(null);
        }

        public static void StopHost() => isServerStatic = false;

        /// <summary>Spawns a copy of the prefab owned by the given player.</summary>
        public GameObject Spawn(GameObject prefab, PlayerID owner)
        {
            _spawnOwner = owner;
            try { return Instantiate(prefab, prefab.transform.position, Quaternion.identity); }
            finally { _spawnOwner = null; }
        }

        internal static void OnAwake(Component component)
        {
            if (isServerStatic && component is NetworkIdentity identity) identity.Spawn(_spawnOwner);
        }
    }

    /// <summary>A value that the server sets; a change raises onChanged with the new value.</summary>
    [Serializable]
    public class SyncVar<T>
    {
        private T _value;
        public event Action<T> onChanged;

        public SyncVar(T initialValue = default) => _value = initialValue;

        public T value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                onChanged?.Invoke(value);
            }
        }
    }

    /// <summary>A countdown that the server starts; every copy counts the time left on its own
    /// clock, so no copy compares the server's clock with its own.</summary>
    [Serializable]
    public class SyncTimer
    {
        private float _endTime;

        public float remaining => Mathf.Max(0f, _endTime - Time.time);

        public void StartTimer(float seconds) => _endTime = Time.time + seconds;
    }

    [Serializable]
    public class SyncList<T> : List<T> { }

    /// <summary>A change of a SyncList; the generated files only register its packer.</summary>
    public struct SyncListChange<T> { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool requireOwnership;
        public ServerRpcAttribute(bool requireOwnership = true) => this.requireOwnership = requireOwnership;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObserversRpcAttribute : Attribute
    {
        public ObserversRpcAttribute(bool runLocally = false, bool bufferLast = false) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    /// <summary>Marks a method that only the server runs.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }

    public static class UnityProxy
    {
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            UnityEngine.Object.Instantiate(original, position, rotation);

        public static void Destroy(UnityEngine.Object obj, float t = 0f) => UnityEngine.Object.Destroy(obj, t);
    }
}
