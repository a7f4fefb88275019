// Stand-in of Unity's networking (a single-player host; writer and reader over real bytes), RoR2.Networking and Addressables.
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active => true; }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkWriter
    {
        readonly MemoryStream m = new();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(m); }
        public short Position => (short)m.Position;
        public byte[] ToArray() => m.ToArray();
        public void Write(float value) => w.Write(value);
        public void Write(byte value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(uint value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(string value) => w.Write(value ?? "");
        public void Write(Vector3 value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); }
        public void Write(Quaternion value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); w.Write(value.w); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public float ReadSingle() => r.ReadSingle();
        public byte ReadByte() => r.ReadByte();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public bool ReadBoolean() => r.ReadBoolean();
        public string ReadString() => r.ReadString();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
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
        public bool IsDone => true;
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
