// Stand-in for the knowledge-base service: an ITransmitter that answers every call from a small
// knowledge base its caller fills.
using OntologyTool.Core.Interfaces;
using SMLite.Models;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.API.Requests;
using UMKBCoreAPI.Models.API.Requests.SMApi;
using UMKBCoreAPI.Models.API.Responses;
using UMKBCoreAPI.Models.API.Responses.Fields;

namespace KnowledgeBase
{
    public class KnowledgeBaseTransmitter : ITransmitter
    {
        private readonly List<(ushort Lib, FieldsConceptDB Concept)> _concepts = new List<(ushort Lib, FieldsConceptDB Concept)>();
        private readonly List<FieldsGraphDB> _records = new List<FieldsGraphDB>();
        private readonly List<FieldsBooleanDB> _booleans = new List<FieldsBooleanDB>();
        private readonly List<FieldsDoubleDB> _doubles = new List<FieldsDoubleDB>();
        private Alert _graphAlert = new Alert { Code = "200" };

        public void AddConcept(ushort lib, FieldsConceptDB concept)
        {
            _concepts.Add((lib, concept));
        }

        /// <summary>
        /// Adds a graph record, an edge from idA to idB; LibB and IdB are taken from idB.
        /// </summary>
        public void AddRecord(ulong idA, ulong idB, uint id, ushort level, int? valueA = null, int sort = 0)
        {
            _records.Add(new FieldsGraphDB
            {
                Id = id,
                Level = level,
                UlongIdA = idA,
                UlongIdB = idB,
                LibB = LibId.ExtractLibFromULongId(idB),
                IdB = (uint)idB,
                ValueA = valueA,
                Sort = sort
            });
        }

        public void AddBoolean(FieldsBooleanDB value)
        {
            _booleans.Add(value);
        }

        public void AddDouble(FieldsDoubleDB value)
        {
            _doubles.Add(value);
        }

        /// <summary>
        /// From now on every graph request is answered with this alert and no records.
        /// </summary>
        public void FailGraphRequests(string code, string message)
        {
            _graphAlert = new Alert { Code = code, Message = message };
        }

        public ResponseConceptDictionaryDB GetBelList(RequestConcept request)
        {
            return new ResponseConceptDictionaryDB
            {
                Result = _concepts.Where(c => c.Lib == request.Lib).ToDictionary(c => LibId.GetULongId(c.Lib, c.Concept.Id), c => c.Concept)
            };
        }

        /// <summary>
        /// Both routes follow the records outwards, from A to B, for up to Deep steps from each
        /// requested id. A record is keyed by its place in the knowledge base, so it is returned
        /// once however often it is reached.
        /// </summary>
        public ResponseGraphDictionaryNamesLevels GetSemantic(RequestGraph request)
        {
            ResponseGraphDictionaryNamesLevels response = new ResponseGraphDictionaryNamesLevels { Alert = _graphAlert };
            if (_graphAlert.Code != "200")
                return response;

            foreach (ulong startId in request.UlongIds)
            {
                HashSet<ulong> nodes = new HashSet<ulong> { startId };
                for (int step = 0; step < request.Deep && nodes.Count > 0; step++)
                {
                    HashSet<ulong> nextNodes = new HashSet<ulong>();
                    for (int i = 0; i < _records.Count; i++)
                    {
                        if (!nodes.Contains(_records[i].UlongIdA) || !request.Levels.Contains(_records[i].Level)
                            || !request.Libs.Contains(LibId.ExtractLibFromULongId(_records[i].UlongIdA)))
                            continue;

                        response.Result.TryAdd((ulong)i, _records[i]);
                        nextNodes.Add(_records[i].UlongIdB);
                    }
                    nodes = nextNodes;
                }
            }
            return response;
        }

        public ResponseBooleanDictionaryListDB GetSatelliteBoolean(RequestBoolean request)
        {
            return new ResponseBooleanDictionaryListDB
            {
                Result = request.UlongIds.ToDictionary(id => id, id => _booleans.FindAll(b => b.MasterId == id))
            };
        }

        public ResponseDoubleDictionaryListDB GetSatelliteDouble(RequestDouble request)
        {
            return new ResponseDoubleDictionaryListDB
            {
                Result = request.UlongIds.ToDictionary(id => id, id => _doubles.FindAll(d => d.MasterId == id))
            };
        }
    }
}
