// Stand-in for UMKBCoreAPI's response records: only the members OntologyTool.Core reads.
namespace UMKBCoreAPI.Models.API.Responses.Fields
{
    public class FieldsConceptDB
    {
        public uint Id { get; set; }
        /// <summary>
        /// Null or 0 marks a root.
        /// </summary>
        public uint? ParentId { get; set; }
    }

    /// <summary>
    /// One graph record: an edge from UlongIdA to UlongIdB, whose library and id within it are
    /// LibB and IdB.
    /// </summary>
    public class FieldsGraphDB
    {
        public uint Id { get; set; }
        public ushort Level { get; set; }
        public ulong UlongIdA { get; set; }
        public ulong UlongIdB { get; set; }
        public ushort LibB { get; set; }
        public uint IdB { get; set; }
        public int? ValueA { get; set; }
        public int Sort { get; set; }
    }

    public class FieldsBooleanDB
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        /// <summary>
        /// The 64-bit id of the item the value belongs to.
        /// </summary>
        public ulong MasterId { get; set; }
        public string Field { get; set; }
        public bool Value { get; set; }
    }

    public class FieldsDoubleDB
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public ulong MasterId { get; set; }
        public string Field { get; set; }
        public double Value { get; set; }
    }
}
