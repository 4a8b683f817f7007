// Stand-in for LabFusion, the multiplayer mod: modules, module messages and their serializer, network props.
// The wire is the console: a relayed message is printed as one line, and the host hands such a line back
// to MessageRelay.Receive as another client of the server would get it.
using System;
using System.Collections.Generic;
using System.IO;
using Il2CppSLZ.Marrow;
using LabFusion.Network.Serialization;
using LabFusion.SDK.Modules;

namespace LabFusion.SDK.Modules
{
    public abstract class Module
    {
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract Version Version { get; }
        public abstract ConsoleColor Color { get; }
    }

    public static class ModuleManager
    {
        internal static readonly List<Module> Modules = new();
        public static void RegisterModule<T>() where T : Module, new() => Modules.Add(new T());
    }

    public abstract class ModuleMessageHandler
    {
        protected abstract void OnHandleMessage(LabFusion.Network.ReceivedMessage received);
        internal void Handle(LabFusion.Network.ReceivedMessage received) => OnHandleMessage(received);
    }

    public static class ModuleMessageManager
    {
        internal static readonly Dictionary<string, ModuleMessageHandler> Handlers = new();
        public static void RegisterHandler<T>() where T : ModuleMessageHandler, new() => Handlers[typeof(T).Name] = new T();
    }
}

namespace LabFusion.Network.Serialization
{
    public interface INetSerializer
    {
        void SerializeValue(ref bool value);
        void SerializeValue(ref ushort value);
        void SerializeValue(ref float value);
        void SerializeValue(ref string value);
    }

    public interface INetSerializable
    {
        void Serialize(INetSerializer serializer);
        int? GetSize();
    }

    // Writes the values in order, or reads them back in the same order.
    public sealed class NetSerializer : INetSerializer
    {
        private readonly BinaryWriter? _writer;
        private readonly BinaryReader? _reader;
        public NetSerializer(BinaryWriter writer) { _writer = writer; }
        public NetSerializer(BinaryReader reader) { _reader = reader; }

        public void SerializeValue(ref bool value) { if (_reader != null) value = _reader.ReadBoolean(); else _writer!.Write(value); }
        public void SerializeValue(ref ushort value) { if (_reader != null) value = _reader.ReadUInt16(); else _writer!.Write(value); }
        public void SerializeValue(ref float value) { if (_reader != null) value = _reader.ReadSingle(); else _writer!.Write(value); }
        public void SerializeValue(ref string value) { if (_reader != null) value = _reader.ReadString(); else _writer!.Write(value); }
    }
}

namespace LabFusion.Network
{
    public static class NetworkInfo
    {
        // Set by the host: whether a server is running.
        public static bool HasServer { get; set; }
    }

    public sealed record MessageRoute(string Name);

    public static class CommonMessageRoutes
    {
        public static readonly MessageRoute ReliableToOtherClients = new("ReliableToOtherClients");
    }

    public sealed class ReceivedMessage
    {
        private readonly byte[] _bytes;
        public ReceivedMessage(byte[] bytes) { _bytes = bytes; }

        public T ReadData<T>() where T : INetSerializable, new()
        {
            var data = new T();
            data.Serialize(new NetSerializer(new BinaryReader(new MemoryStream(_bytes))));
            return data;
        }
    }

    public static class MessageRelay
    {
        private const string Prefix = "[LabFusion relay]";

        // While a server runs, sends the data to the route's clients: here, one printed line.
        public static void RelayModule<THandler, TData>(TData data, MessageRoute route)
            where THandler : ModuleMessageHandler where TData : INetSerializable
        {
            if (!NetworkInfo.HasServer) return;
            var stream = new MemoryStream();
            data.Serialize(new NetSerializer(new BinaryWriter(stream)));
            Console.WriteLine($"{Prefix} {route.Name} {typeof(THandler).Name} {Convert.ToBase64String(stream.ToArray())}");
        }

        // Hands a printed relay line to its registered handler; false when the line is no such message.
        public static bool Receive(string line)
        {
            string[] parts = line.Trim().Split(' ');
            if (parts.Length != 5 || parts[0] + " " + parts[1] != Prefix || !ModuleMessageManager.Handlers.TryGetValue(parts[3], out var handler)) return false;
            try { handler.Handle(new ReceivedMessage(Convert.FromBase64String(parts[4]))); }
            catch (FormatException) { return false; }
            return true;
        }
    }
}

namespace LabFusion.Entities
{
    public class NetworkEntity
    {
        internal readonly List<object> Extenders = new();
        public bool IsDestroyed { get; set; }
        public T? GetExtender<T>() where T : class => Extenders.Find(e => e is T) as T;
    }

    public class NetworkProp
    {
        public NetworkProp(NetworkEntity entity, MarrowEntity marrowEntity)
        {
            MarrowEntity = marrowEntity;
            entity.Extenders.Add(this);
        }
        public MarrowEntity MarrowEntity { get; }
    }

    public class EntityIdList
    {
        public Dictionary<ushort, NetworkEntity> IDEntityLookup { get; } = new();
    }

    public class EntityIdManager
    {
        public EntityIdList RegisteredEntities { get; } = new();
    }

    public static class NetworkEntityManager
    {
        public static EntityIdManager IDManager { get; } = new();
    }
}
