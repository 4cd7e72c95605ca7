// Stand-in of Unity's networking and Addressables (not the engines' code): NetworkServer/NetworkClient
// activity that the host sets, NetworkWriter/NetworkReader writing and reading values, and an
// Addressables key registry for the game's assets.
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active; }
    public static class NetworkClient { public static bool active; }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(int value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public int ReadInt32() => reader.ReadInt32();
        public bool ReadBoolean() => reader.ReadBoolean();
        public float ReadSingle() => reader.ReadSingle();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public T Result { get; internal set; }
        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public sealed class ResourceLocator
    {
        internal readonly Dictionary<object, object> assets = new Dictionary<object, object>();
        public IEnumerable<object> Keys => assets.Keys;
    }

    public static class Addressables
    {
        static readonly ResourceLocator gameContent = new ResourceLocator();
        public static IEnumerable<ResourceLocator> ResourceLocators => new[] { gameContent };
        /// <summary>Stand-in only: the game registers its addressable assets under their keys.</summary>
        public static void Register(string key, object asset) => gameContent.assets[key] = asset;
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            // An unknown key throws KeyNotFoundException at once in this stub, whereas
            // Addressables returns a handle whose operation fails with an InvalidKeyException; a
            // known key gives a handle that is already complete.
            if (!gameContent.assets.TryGetValue(key, out object asset)) throw new KeyNotFoundException("Invalid key: " + key);
            return new AsyncOperationHandle<T> { Result = (T)asset };
        }
    }
}
