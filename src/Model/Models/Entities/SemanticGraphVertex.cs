using System.Collections.Generic;
using UMKBCoreAPI.Models.API.Responses.Fields;

namespace OntologyTool.Model.Models.Entities
{
    /// <summary>
    /// One item of the library with its edges, sorted by level. The maps are keyed by the edge's
    /// IdB, except ValueABCD, ValueA to ValueD and GenericRelationsRule, which are keyed by the
    /// 64-bit id of the edge's target.
    /// </summary>
    public class SemanticGraphVertex
    {
        public uint Id { get; set; }
        public uint? ParentId { get; set; }

        public SemanticGraphVertexSeroid Beloid { get; set; }
        public SemanticGraphVertexSeroid EdgeType { get; set; }
        public Dictionary<ulong, SemanticGraphVertexSeroid> BaseSeroid { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> KeySeroid { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> LeftVertex { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> RightVertex { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public HashSet<ulong> RightVertexId { get; set; } = new HashSet<ulong>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> GenericRelationsRule { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();

        /// <summary>
        /// Left and right sides as the item's EdgeType orients them. Each points at one of the maps
        /// above.
        /// </summary>
        public Dictionary<ulong, SemanticGraphVertexSeroid> LeftLib { get; set; }
        public Dictionary<ulong, SemanticGraphVertexSeroid> RightLib { get; set; }
        public Dictionary<ulong, SemanticGraphVertexSeroid> LeftLevel { get; set; }
        public Dictionary<ulong, SemanticGraphVertexSeroid> RightLevel { get; set; }

        /// <summary>
        /// The value edges (level 1990) as loaded, and then sorted by their ValueA into ValueA to
        /// ValueD.
        /// </summary>
        public Dictionary<ulong, SemanticGraphVertexSeroid> ValueABCD { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> ValueA { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> ValueB { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> ValueC { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();
        public Dictionary<ulong, SemanticGraphVertexSeroid> ValueD { get; set; } = new Dictionary<ulong, SemanticGraphVertexSeroid>();

        public Dictionary<ulong, SatelliteBoolean> SatelliteBoolean { get; set; } = new Dictionary<ulong, SatelliteBoolean>();
        public Dictionary<ulong, SatelliteDouble> SatelliteDouble { get; set; } = new Dictionary<ulong, SatelliteDouble>();

        public SemanticGraphVertex(FieldsConceptDB concept)
        {
            Id = concept.Id;
            ParentId = concept.ParentId;
        }

        /// <summary>
        /// ValueA 0 of a value edge sorts it into ValueA, 1 into ValueB, 2 into ValueC and 3 into
        /// ValueD. Other values are left out.
        /// </summary>
        public void ConstructValueParams()
        {
            foreach (var _key in ValueABCD.Keys)
            {
                switch (ValueABCD[_key].ValueA)
                {
                    case 0:
                        ValueA[_key] = ValueABCD[_key];
                        break;
                    case 1:
                        ValueB[_key] = ValueABCD[_key];
                        break;
                    case 2:
                        ValueC[_key] = ValueABCD[_key];
                        break;
                    case 3:
                        ValueD[_key] = ValueABCD[_key];
                        break;
                }
            }
        }

        /// <summary>
        /// The four maps are keyed by item id. Each sets its value edge for the edge's item on the
        /// edge, or null where it holds none.
        /// </summary>
        public SemanticGraphEdge SetValuesToConcept(SemanticGraphEdge edge, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueADictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueBDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueCDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueDDictionary)
        {
            edge.ValueA = valueADictionary.GetValueOrDefault(edge.OnthologyId);
            edge.ValueB = valueBDictionary.GetValueOrDefault(edge.OnthologyId);
            edge.ValueC = valueCDictionary.GetValueOrDefault(edge.OnthologyId);
            edge.ValueD = valueDDictionary.GetValueOrDefault(edge.OnthologyId);
            return edge;
        }
    }
}
