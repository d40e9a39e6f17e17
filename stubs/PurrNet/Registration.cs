// Stand-in for PurrNet's registration of remote calls and packers, which its code generator's
// files (src/PurrNet, src/System, src/UnityEngine) call when the network starts.
using System;
using System.Collections.Generic;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;

namespace PurrNet
{
    public static class Manifest
    {
        public static readonly Dictionary<(Type type, int id), RPCSignature> rpcs = new Dictionary<(Type, int), RPCSignature>();

        /// <summary>Records a remote call of the type under its id; the type must have the method.</summary>
        public static void RegisterRPC(Type type, int id, RPCSignature signature)
        {
            if (type.GetMethod(signature.rpcName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) == null)
                throw new MissingMethodException(type.Name, signature.rpcName);
            rpcs[(type, id)] = signature;
        }
    }
}

namespace PurrNet.Modules
{
    public enum RPCType { ServerRpc, ObserversRpc, TargetRpc }
    public enum CompressionLevel { None }
    public enum MTUBehaviour { None }

    public readonly record struct RPCSignature(RPCType type, string rpcName)
    {
        public static RPCSignature Make(RPCType type, Channel channel, bool runLocally, bool requireServer, bool excludeSender,
            bool toObservers, bool isStatic, string rpcName, bool isAsync, float timeout, CompressionLevel compression,
            bool isGeneric, bool returnsValue, MTUBehaviour mtu, bool isEditorOnly) => new RPCSignature(type, rpcName);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GeneratedByIL : Attribute { }

    /// <summary>Marks a static method that the network runs once when it starts, by order.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RegisterPackersAttribute : Attribute
    {
        public readonly int order;
        public RegisterPackersAttribute(int order = 0) => this.order = order;
    }
}

namespace PurrNet.Transports
{
    public enum Channel { ReliableOrdered }
}

namespace PurrNet.Steam
{
    // The generated files import this namespace; nothing of it is called.
    internal static class Imported { }
}

namespace PurrNet.Packing
{
    /// <summary>A small byte buffer that packers write to and read from.</summary>
    public class BitPacker
    {
        private readonly List<byte> _bytes = new List<byte>();
        private int _position;

        public int length => _bytes.Count;
        public bool isAtEnd => _position >= _bytes.Count;

        public void WriteInt(int value) => _bytes.AddRange(BitConverter.GetBytes(value));

        public int ReadInt()
        {
            int value = BitConverter.ToInt32(_bytes.GetRange(_position, 4).ToArray());
            _position += 4;
            return value;
        }
    }

    public delegate void WriteFunc<T>(BitPacker packer, T value);
    public delegate void ReadFunc<T>(BitPacker packer, ref T value);
    /// <summary>Writes what changed from oldValue to newValue; returns false when it wrote nothing.</summary>
    public delegate bool DeltaWriteFunc<T>(BitPacker packer, T oldValue, T newValue);
    public delegate void DeltaReadFunc<T>(BitPacker packer, T oldValue, ref T value);

    public static class Packer<T>
    {
        private static WriteFunc<T> _writer;
        private static ReadFunc<T> _reader;

        public static void RegisterWriter(WriteFunc<T> writer) => _writer = writer;
        public static void RegisterReader(ReadFunc<T> reader) => _reader = reader;

        public static void Write(BitPacker packer, T value) =>
            (_writer ?? throw new InvalidOperationException($"No packer for {typeof(T)}"))(packer, value);

        public static T Read(BitPacker packer)
        {
            T value = default;
            (_reader ?? throw new InvalidOperationException($"No packer for {typeof(T)}"))(packer, ref value);
            return value;
        }
    }

    public static class DeltaPacker<T>
    {
        private static DeltaWriteFunc<T> _writer;
        private static DeltaReadFunc<T> _reader;

        public static void RegisterWriter(DeltaWriteFunc<T> writer) => _writer = writer;
        public static void RegisterReader(DeltaReadFunc<T> reader) => _reader = reader;

        public static bool Write(BitPacker packer, T oldValue, T newValue) => _writer(packer, oldValue, newValue);

        public static T Read(BitPacker packer, T oldValue)
        {
            T value = default;
            _reader(packer, oldValue, ref value);
            return value;
        }
    }

    /// <summary>The delta packer for unmanaged types; here the same one as DeltaPacker.</summary>
    public static class NativeDeltaPacker<T>
    {
        public static void RegisterWriter(DeltaWriteFunc<T> writer) => DeltaPacker<T>.RegisterWriter(writer);
        public static void RegisterReader(DeltaReadFunc<T> reader) => DeltaPacker<T>.RegisterReader(reader);
    }

    public static class PackNetworkIdentity
    {
        /// <summary>Packs a spawned object as its network id (0 for none).</summary>
        public static void RegisterIdentity<T>() where T : NetworkIdentity
        {
            Packer<T>.RegisterWriter((packer, value) => packer.WriteInt(value != null ? value.id : 0));
            Packer<T>.RegisterReader((BitPacker packer, ref T value) =>
                value = NetworkManager.spawned.TryGetValue(packer.ReadInt(), out var found) ? found as T : null);
        }
    }

    public static class PackCollections
    {
        /// <summary>Packs a list as its count, then each element with its own packer.</summary>
        public static void RegisterList<T>()
        {
            Packer<List<T>>.RegisterWriter((packer, list) =>
            {
                packer.WriteInt(list.Count);
                foreach (T item in list) Packer<T>.Write(packer, item);
            });
            Packer<List<T>>.RegisterReader((BitPacker packer, ref List<T> list) =>
            {
                int count = packer.ReadInt();
                list = new List<T>(count);
                for (int i = 0; i < count; i++) list.Add(Packer<T>.Read(packer));
            });
        }

        public static void RegisterArray<T>()
        {
            Packer<T[]>.RegisterWriter((packer, array) => Packer<List<T>>.Write(packer, new List<T>(array)));
            Packer<T[]>.RegisterReader((BitPacker packer, ref T[] array) => array = Packer<List<T>>.Read(packer).ToArray());
        }
    }
}
