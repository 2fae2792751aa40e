// Stand-in for UMKBCoreAPI's responses: only the members OntologyTool.Core reads.
using System.Collections.Generic;
using UMKBCoreAPI.Models.API.Responses.Fields;

namespace UMKBCoreAPI.Models.API.Responses
{
    public class ResponseConceptDictionaryDB
    {
        public Dictionary<ulong, FieldsConceptDB> Result { get; set; } = new Dictionary<ulong, FieldsConceptDB>();
    }

    public class ResponseGraphDictionaryNamesLevels
    {
        public Alert Alert { get; set; }
        public Dictionary<ulong, FieldsGraphDB> Result { get; set; } = new Dictionary<ulong, FieldsGraphDB>();
    }

    /// <summary>
    /// Keyed by the 64-bit id of an item, this holds the list of its values.
    /// </summary>
    public class ResponseBooleanDictionaryListDB
    {
        public Dictionary<ulong, List<FieldsBooleanDB>> Result { get; set; } = new Dictionary<ulong, List<FieldsBooleanDB>>();
    }

    public class ResponseDoubleDictionaryListDB
    {
        public Dictionary<ulong, List<FieldsDoubleDB>> Result { get; set; } = new Dictionary<ulong, List<FieldsDoubleDB>>();
    }
}
