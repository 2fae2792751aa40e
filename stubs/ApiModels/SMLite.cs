// Stand-in for SMLite's models: only the members OntologyTool.Core calls.
namespace SMLite.Models
{
    /// <summary>
    /// A 64-bit id holds a library number in its upper 32 bits and an id within that library in
    /// its lower 32 bits.
    /// </summary>
    public static class LibId
    {
        public static ulong GetULongId(ushort lib, uint id)
        {
            return ((ulong)lib << 32) | id;
        }

        public static ushort ExtractLibFromULongId(ulong ulongId)
        {
            return (ushort)(ulongId >> 32);
        }
    }

    public enum RouteDB : byte
    {
        AnyFromNode,
        Towards
    }

    public enum BinarizationDB : byte
    {
        NoBinarization
    }
}
