// Stand-in of Unity's networking (a single-player host; writer and reader over real bytes), RoR2.Networking and Addressables.
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Always true in this stub; in Unity it is true only while a server is running.
    /// </summary>
    public static class NetworkServer { public static bool active => true; }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkWriter
    {
        readonly MemoryStream m = new();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(m); }
        public byte[] ToArray() => m.ToArray();
        public void Write(float value) => w.Write(value);
        public void Write(byte value) => w.Write(value);
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public float ReadSingle() => r.ReadSingle();
        public byte ReadByte() => r.ReadByte();
    }
}

namespace RoR2.Networking
{
    public static class NetworkManagerSystem { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result;
        /// <summary>
        /// Returns the result at once, because this stub loads during LoadAssetAsync; Unity loads
        /// asynchronously.
        /// </summary>
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject> { Result = StandIn.GameContent.Load(key?.ToString(), typeof(TObject)) is TObject t ? t : default };
    }
}
