using UMKBCoreAPI.Models.API.Responses.Fields;

namespace OntologyTool.Model.Models.Entities
{
    /// <summary>
    /// One edge of an item, made from one record of the graph response.
    /// </summary>
    public class SemanticGraphVertexSeroid
    {
        public uint Id { get; set; }
        public ushort Level { get; set; }
        public ushort LibB { get; set; }
        public uint IdB { get; set; }
        public int? ValueA { get; set; }
        public int Sort { get; set; }

        public SemanticGraphVertexSeroid(FieldsGraphDB record)
        {
            Id = record.Id;
            Level = record.Level;
            LibB = record.LibB;
            IdB = record.IdB;
            ValueA = record.ValueA;
            Sort = record.Sort;
        }
    }
}
