using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Modules;
using PurrNet.Transports;
using UnityEngine;
using PurrNet;
using UnityEngine.Serialization;
using PurrNet.Steam;
#pragma warning disable CS0612
#pragma warning disable CS0618
#pragma warning disable CS0108
#pragma warning disable CS0114
#pragma warning disable CS0109
#pragma warning disable CS0169
#pragma warning disable CS8019
#pragma warning disable CS8021

namespace PurrNet.CodeGen.Manifest
{
    /// <summary>
    /// Health's two calls: the client-to-server request for damage, then the death broadcast as
    /// id 1. Healing and shield are applied by the server alone.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class Health_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // Ids follow registration order, 0 to 1. Both ends must register the same list for an
            // id to reach the same method.
            PurrNet.Manifest.RegisterRPC(typeof(global::Health), 0, RPCSignature.Make(RPCType.ServerRpc, Channel.ReliableOrdered, false, true, false, false, false, "RequestTakeDamageServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.None, false));
            // The death broadcast is the only observers call here. It has the same flags as the
            // EnemyBall and Obstacle broadcasts.
            PurrNet.Manifest.RegisterRPC(typeof(global::Health), 1, RPCSignature.Make(RPCType.ObserversRpc, Channel.ReliableOrdered, true, false, false, true, false, "BroadcastDeathObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.None, false));
        }
    }
}
