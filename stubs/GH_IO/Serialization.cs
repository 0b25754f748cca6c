// Stand-in for the host (GH_IO): the archive reader/writer interfaces, kept as plain key/value chunks.
namespace GH_IO.Serialization
{
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface GH_IWriter
    {
        void SetInt32(string itemName, int itemValue);
        void SetBoolean(string itemName, bool itemValue);
        void SetGuid(string itemName, System.Guid itemValue);
    }

    public interface GH_IReader
    {
        int GetInt32(string itemName);
        bool GetBoolean(string itemName);
        System.Guid GetGuid(string itemName);
    }
}
