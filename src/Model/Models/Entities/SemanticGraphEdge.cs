using System.Collections.Generic;

namespace OntologyTool.Model.Models.Entities
{
    /// <summary>
    /// One edge of the semantic graph: a concept placed on an item of the library. IdA is the
    /// start point's id at layer 0 and the parent edge's Id on later layers.
    /// </summary>
    public class SemanticGraphEdge
    {
        public ulong Id { get; set; }
        public ulong OnthologyId { get; set; }
        public ulong Level { get; set; }
        public ulong Lib { get; set; }
        public ulong IdA { get; set; }
        public ulong LevelA { get; set; }
        public ulong IdB { get; set; }
        public ushort Layer { get; set; }
        public string Val { get; set; }
        public string NameConcept { get; set; }
        public HashSet<int> NumberWords { get; set; } = new HashSet<int>();
        public double Chance { get; set; }
        public SemanticGraphVertexSeroid ValueA { get; set; }
        public SemanticGraphVertexSeroid ValueB { get; set; }
        public SemanticGraphVertexSeroid ValueC { get; set; }
        public SemanticGraphVertexSeroid ValueD { get; set; }
    }
}
