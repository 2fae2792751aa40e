/*
 * Loads an ontology library into in-memory maps and uses them to match parsed concepts into a
 * layered semantic graph. UpdateLibraries fetches the library items and links children to parents.
 * FillSeroidData then fetches satellite values and one-step graph edges, files each edge onto its
 * vertex by level, builds generic-rule closures and sets each vertex's left and right orientation
 * and level grouping. ConstructSemanticGraph places concepts as layer-0 edges from a start point,
 * ProcessOnthologyChildElements adds one more layer under the ontology children of that layer, and
 * every edge then receives its values. All of this shares the private maps, which are null until
 * UpdateLibraries first runs, and the public GenericRelationsRule, which chooses between per-rule
 * closures built at load time and per-concept closures fetched lazily.
 */
using OntologyTool.Core.Interfaces;
using OntologyTool.Model;
using OntologyTool.Model.Models.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Models.API.Responses;
using UMKBCoreAPI.Models.API.Responses.Fields;
using UMKBCoreAPI.Models.API.Requests.SMApi;
using SMLite.Models;
using UMKBCoreAPI.Models.API.Requests;

namespace OntologyTool.Core.LibrariesCache
{
    public class LibrariesCacheData
    {
        /// <summary>
        /// Shared instance exposed through Instance; null until the first constructor call.
        /// </summary>
        private static LibrariesCacheData _instance;

        /// <summary>
        /// The setter lets other code replace the shared instance directly, without going through
        /// the constructor check.
        /// </summary>
        public static LibrariesCacheData Instance {
            get { return _instance; }
            set { _instance = value; } }

        /// <summary>
        /// Chooses how CheckRightVertex and ProcessGenericRelations resolve generic rules.
        /// NotInicialized uses per-concept closures in _conceptGenericRelationsDictionary, which
        /// ConstructSemanticGraph fetches lazily; Relations uses the per-rule closures built during
        /// a library load. Within this class it only moves to Relations when the per-concept fetch
        /// returns an alert.
        /// </summary>
        public GenericRelationsType GenericRelationsRule = GenericRelationsType.NotInicialized;

        private readonly ITransmitter _transmitter;
        private readonly ILogTransmitter _logTransmitter;

        /// <summary>
        /// Only the first instance built registers itself in Instance and stores the two
        /// transmitters; later constructions leave Instance as it is and store nothing.
        /// </summary>
        public LibrariesCacheData(ITransmitter transmitter, ILogTransmitter logTransmitter)
        {
            if (_instance == null)
            {
                _instance = this;
                _transmitter = transmitter;
                _logTransmitter = logTransmitter;
            }
        }

        /// <summary>
        /// Maps a parent composite id to the composite ids of its direct children. Every loaded
        /// item gets an entry, empty for leaves, so a lookup by any loaded id succeeds.
        /// </summary>
        private Dictionary<ulong, HashSet<ulong>> _parentIdDictionary { get; set; }
        /// <summary>
        /// Maps a composite id, built from 913 and the item id by LibId.GetULongId, to the vertex
        /// that holds every edge, satellite and orientation loaded for that item.
        /// </summary>
        private Dictionary<ulong, SemanticGraphVertex> _libraryTree { get; set; }
        /// <summary>
        /// Maps a level id to the vertices grouped under it by their LeftVertex or RightVertex
        /// keys, depending on orientation. GetOntologyToolsByConceptLevel reads this map, and a
        /// single vertex can be listed more than once under one level.
        /// </summary>
        private Dictionary<ulong, List<SemanticGraphVertex>> _libraryTreeGroupByLevel { get; set; }
        /// <summary>
        /// Maps the UlongIdB target of each context edge (level 1969) to the set of loaded vertices
        /// that point at it.
        /// </summary>
        private Dictionary<ulong, HashSet<ulong>> _contextConnection { get; set; }
        /// <summary>
        /// Exposes the live map. UpdateLibraries assigns a new dictionary, so a reference taken
        /// earlier keeps showing the previous load's data.
        /// </summary>
        public Dictionary<ulong, HashSet<ulong>> ContextConnection => _contextConnection;
        /// <summary>
        /// Maps a generic rule id to every id reachable from it through level-1051 edges, always
        /// including the rule itself. It is rebuilt on each library load.
        /// </summary>
        private Dictionary<ulong, HashSet<ulong>> _genericRelationsDictionary { get; set; }
        /// <summary>
        /// Maps a concept id to the ids reachable from it, including itself, and is fetched on
        /// demand while GenericRelationsRule is NotInicialized. The presence of an entry marks that
        /// concept as already fetched.
        /// </summary>
        private Dictionary<ulong, HashSet<ulong>> _conceptGenericRelationsDictionary { get; set; }

        /// <summary>
        /// Reloads the whole cache from the transmitter. Each item becomes a vertex, children are
        /// linked to their parents, and FillSeroidData adds edges, satellites and rules. Exceptions
        /// are logged and are not rethrown.
        /// </summary>
        public void UpdateLibraries()
        {
            // Keyed by composite id. Only its key set is used, as the id list for the satellite
            // and graph requests.
            Dictionary<ulong, FieldsConceptDB> _beloidList = new Dictionary<ulong, FieldsConceptDB>();

            // Every cache dictionary is replaced before the fetch. If anything below throws, the
            // previous maps are put back, so readers keep the last loaded data.
            var previousCache = (_parentIdDictionary, _libraryTree, _libraryTreeGroupByLevel, _contextConnection, _genericRelationsDictionary, _conceptGenericRelationsDictionary);
            _parentIdDictionary = new Dictionary<ulong, HashSet<ulong>>();
            _libraryTree = new Dictionary<ulong, SemanticGraphVertex>();
            _libraryTreeGroupByLevel = new Dictionary<ulong, List<SemanticGraphVertex>>();
            _contextConnection = new Dictionary<ulong, HashSet<ulong>>();
            _genericRelationsDictionary = new Dictionary<ulong, HashSet<ulong>>();
            _conceptGenericRelationsDictionary = new Dictionary<ulong, HashSet<ulong>>();
            try
            {
                //Получаем данные по текущей структуре онтологий
                ResponseConceptDictionaryDB responce = _transmitter.GetBelList(new RequestConcept {Lib = 913 });

                // The first pass creates a vertex and an empty child set for every item, so the
                // second pass can link a child to its parent whatever order the items arrive in.
                foreach (var id in responce.Result.Keys)
                {
                    ulong _uid = LibId.GetULongId(913, responce.Result[id].Id);

                    _beloidList[_uid] = responce.Result[id];

                    _libraryTree[_uid] = new SemanticGraphVertex(responce.Result[id]);
                    _parentIdDictionary[_uid] = new HashSet<ulong>();
                }

                // The second pass links each item to its parent, using the same composite form for
                // both ids.
                foreach (var id in responce.Result.Keys)
                {
                    ulong _uid = LibId.GetULongId(913, responce.Result[id].Id);

                    // A missing or zero ParentId marks a root. Roots are in _libraryTree but in no
                    // child set.
                    if (!responce.Result[id].ParentId.HasValue || responce.Result[id].ParentId.Value == 0)
                        continue;

                    // Children are grouped under the parent's composite id. A ParentId that is
                    // absent from the fetched set throws KeyNotFoundException here, and the catch
                    // below logs it.
                    _parentIdDictionary[LibId.GetULongId(913, responce.Result[id].ParentId.Value)].Add(_uid);
                }

                // Every loaded id is sent, so edges, satellites and rules come back for the whole
                // library in one round.
                FillSeroidData(new HashSet<ulong>(_beloidList.Keys));
            }
            catch (Exception ex)
            {
                // A failed first load has no previous maps and keeps what it got.
                if (previousCache._libraryTree != null)
                    (_parentIdDictionary, _libraryTree, _libraryTreeGroupByLevel, _contextConnection, _genericRelationsDictionary, _conceptGenericRelationsDictionary) = previousCache;
                // The exception is logged and swallowed, so callers get no signal that the load
                // failed.
                _logTransmitter.SendError(ex);
            }

        }

        public void DeleteGenericRelations()
        {
            // Forces the per-concept closures to be fetched again. The next ConstructSemanticGraph
            // call in NotInicialized mode finds no cached concepts and requests all of them. The
            // per-rule closures are left as they are.
            _conceptGenericRelationsDictionary.Clear();
        }

        /// <summary>
        /// Fetches boolean and double satellites and adjacent graph edges for the given ids, then
        /// files each edge onto its vertex by level. It then builds generic-rule closures, attaches
        /// satellites, and sets each vertex's orientation and level grouping. Only the graph
        /// response's alert is checked, and a non-200 code throws to UpdateLibraries.
        /// </summary>
        private void FillSeroidData(HashSet<ulong> libidList)
        {
            //Получаем данные по веритксам графа и ребраме графа, так как получить вершины графа и ребра графа от онтологий нельзя, используем данный метод для получения и заполнения данных
            ResponseBooleanDictionaryListDB booleanValuesResponce = _transmitter.GetSatelliteBoolean(new RequestBoolean
            {
                UlongIds = libidList,
            });

            ResponseDoubleDictionaryListDB doubleValuesResponce = _transmitter.GetSatelliteDouble(new RequestDouble
            {
                UlongIds = libidList,
            });

            // With Deep 1 and AnyFromNode, only edges adjacent to the given ids come back. Levels
            // limits them to the switch cases below, plus a few that have no case.
            ResponseGraphDictionaryNamesLevels graphResponce = _transmitter.GetSemantic(new RequestGraph
            {
                Levels = new HashSet<ushort>() { 1974, 1975, 1972, 1973, 1976, 1977, 1969, 1990, 1991, 1992, 1993, 1994 },
                Libs = new HashSet<ushort>() { 913, 914, 910, 911 },
                UlongIds = libidList,
                Route = (byte)RouteDB.AnyFromNode,
                Deep = 1,
                Binarization = (byte)BinarizationDB.NoBinarization
            });

            // Throwing here stops the load before any edge is filed onto a vertex.
            if (graphResponce.Alert != null && graphResponce.Alert.Code != "200")
                throw new Exception("https://semantic-api.example/api/umkb/getsemanticnewbigid : " + graphResponce.Alert.Message);

            // Every result is expected to start at a loaded vertex; _libraryTree[_uidA] throws
            // KeyNotFoundException for any other start, which ends the load.
            foreach (var id in graphResponce.Result.Keys)
            {
                ulong _uidA = graphResponce.Result[id].UlongIdA;
                SemanticGraphVertexSeroid _sgVertexSeroid = new SemanticGraphVertexSeroid(graphResponce.Result[id]);

                // Levels with no case, such as 1991 to 1994 among those requested, fall through
                // the switch and are not stored.
                switch (_sgVertexSeroid.Level)
                {
                    //Beloid
                    case 1974:
                        _libraryTree[_uidA].Beloid = _sgVertexSeroid;
                        break;
                    //EdgeType
                    case 1975:
                        _libraryTree[_uidA].EdgeType = _sgVertexSeroid;
                        break;
                    //BaseSeroid
                    case 1972:
                        _libraryTree[_uidA].BaseSeroid.Add(_sgVertexSeroid.IdB, _sgVertexSeroid);
                        break;
                    //KeySeroid
                    case 1973:
                        _libraryTree[_uidA].KeySeroid.Add(_sgVertexSeroid.IdB, _sgVertexSeroid);
                        break;
                    //LeftVertex
                    case 1976:
                        _libraryTree[_uidA].LeftVertex.Add(_sgVertexSeroid.IdB, _sgVertexSeroid);
                        break;
                    //RightVertex
                    case 1977:
                        // Edges without ValueA are skipped entirely, so they add neither a right
                        // vertex nor a rule.
                        if (!graphResponce.Result[id].ValueA.HasValue)
                            break; //Возможно вершины, у которых убран вес 
                        // An edge into 911 is a plain right vertex, keyed by IdB and later matched
                        // against a concept's level. An edge into any other library is a generic
                        // rule: its composite id goes into RightVertexId, and the edge goes into
                        // GenericRelationsRule under that same id.
                        if (_sgVertexSeroid.LibB == 911)
                            _libraryTree[_uidA].RightVertex.Add(_sgVertexSeroid.IdB, _sgVertexSeroid);
                        else {
                            // FillGenericRelationsData recomputes this id from the same LibB and
                            // IdB, so it becomes the key seeded in _genericRelationsDictionary.
                            ulong ulongId = LibId.GetULongId(_sgVertexSeroid.LibB, _sgVertexSeroid.IdB);
                            _libraryTree[_uidA].RightVertexId.Add(ulongId);
                            _libraryTree[_uidA].GenericRelationsRule.Add(ulongId, _sgVertexSeroid);
                        }
                        break;
                    //Values
                    case 1990:
                        // Keyed by the composite UlongIdB, unlike the cases above, which key by
                        // IdB.
                        _libraryTree[_uidA].ValueABCD.Add(graphResponce.Result[id].UlongIdB, _sgVertexSeroid);
                        break;
                    //Контекстная связь
                    case 1969:
                        // Builds a reverse index from each target to every loaded vertex with a
                        // context edge to it. Example: vertices 5 and 7 both pointing at 40 give
                        // _contextConnection[40] = {5, 7}.
                        if (_contextConnection.ContainsKey(graphResponce.Result[id].UlongIdB))
                            _contextConnection[graphResponce.Result[id].UlongIdB].Add(_uidA);
                        else
                            _contextConnection[graphResponce.Result[id].UlongIdB] = new HashSet<ulong>() { _uidA };
                        break;
                    //Опознавательная связь типа А 
                    case 1970:
                        // Levels 1970 and 1971 are accepted by the switch but stored nowhere.
                        break;
                    //Опознавательная связь типа Б  
                    case 1971:
                        break;
                }
            }
            // Runs after the switch loop because it reads GenericRelationsRule from every vertex.
            // It runs before the per-vertex loop below, which does not use the closures.
            FillGenericRelationsData();

            //Связываем данные графа и данные значений
            foreach (var id in _libraryTree.Keys)
            {

                // Value parameters are built from the value edges alone, so they do not depend on
                // the satellites and orientation set below.
                _libraryTree[id].ConstructValueParams();

                List<FieldsBooleanDB> tempBooleansData;
                List<FieldsDoubleDB> tempDoublesData;

                // Satellites are optional for each vertex, and TryGetValue leaves a vertex without
                // any untouched. Each satellite is keyed by its own composite id, built from its
                // Lib and Id.
                if(booleanValuesResponce.Result.TryGetValue(id, out tempBooleansData))
                {
                    foreach (FieldsBooleanDB _data in tempBooleansData)
                    {
                        _libraryTree[id].SatelliteBoolean.Add(LibId.GetULongId(_data.Lib, _data.Id), new SatelliteBoolean()
                        {
                            Lib = _data.Lib,
                            Id = _data.Id,
                            MasterId = _data.MasterId,
                            Field = _data.Field,
                            Value = _data.Value
                        });
                    }
                }

                // Handled the same way as the boolean satellites, for double values.
                if (doubleValuesResponce.Result.TryGetValue(id, out tempDoublesData))
                {
                    foreach (FieldsDoubleDB _data in tempDoublesData)
                    {
                        _libraryTree[id].SatelliteDouble.Add(LibId.GetULongId(_data.Lib, _data.Id), new SatelliteDouble()
                        {
                            Lib = _data.Lib,
                            Id = _data.Id,
                            MasterId = _data.MasterId,
                            Field = _data.Field,
                            Value = _data.Value
                        });
                    }
                }


                //Базовая инициализация полей
                //Если проверка на EdgeType с полем EdgeType == 0
                if (_libraryTree[id].EdgeType == null || _libraryTree[id].EdgeType.ValueA == 0 /*прямая*/ || _libraryTree[id].EdgeType.ValueA == 2 /*Обе*/)
                {
                    // EdgeType value 2 (marked both): the base and key seroids are merged into one
                    // set used for both sides, and base entries win on a shared key. Left and
                    // right vertices are merged the same way, with left entries winning.
                    if (_libraryTree[id].EdgeType != null && _libraryTree[id].EdgeType.ValueA == 2) //Обе
                    {
                        _libraryTree[id].LeftLib = _libraryTree[id].BaseSeroid;
                        foreach (var _key in _libraryTree[id].KeySeroid.Keys)
                        {
                            if (!_libraryTree[id].LeftLib.TryGetValue(_key, out SemanticGraphVertexSeroid _tempSeroid))
                            {
                                _libraryTree[id].LeftLib.Add(_key, _libraryTree[id].KeySeroid[_key]);
                            }
                        }

                        // Both sides now refer to the same merged collection.
                        _libraryTree[id].RightLib = _libraryTree[id].LeftLib;

                        _libraryTree[id].LeftLevel = _libraryTree[id].LeftVertex;
                        foreach (var _key in _libraryTree[id].RightVertex.Keys)
                        {
                            if (!_libraryTree[id].LeftLevel.TryGetValue(_key, out SemanticGraphVertexSeroid _tempSeroid))
                            {
                                _libraryTree[id].LeftLevel.Add(_key, _libraryTree[id].RightVertex[_key]);
                            }
                        }
                        // The right level likewise refers to the merged left level.
                        _libraryTree[id].RightLevel = _libraryTree[id].LeftLevel;
                    }
                    else
                    {
                        // With no EdgeType or value 0 (marked direct), the base seroids form the
                        // left side and the key seroids the right, and left and right vertices are
                        // kept as loaded.
                        _libraryTree[id].LeftLib = _libraryTree[id].BaseSeroid;
                        _libraryTree[id].RightLib = _libraryTree[id].KeySeroid;
                        _libraryTree[id].LeftLevel = _libraryTree[id].LeftVertex;
                        _libraryTree[id].RightLevel = _libraryTree[id].RightVertex;
                    }

                    // Values null, 0 and 2 are grouped by their LeftVertex keys. Value 2 is
                    // grouped again by RightVertex keys below, so a level key present on both
                    // sides lists the vertex twice under that level.
                    foreach (var id1 in _libraryTree[id].LeftVertex.Keys)
                    {
                        if (!_libraryTreeGroupByLevel.TryGetValue(id1, out List<SemanticGraphVertex> _list))
                        {
                            _libraryTreeGroupByLevel.Add(id1, _list = new List<SemanticGraphVertex>());
                        }

                        _list.Add(_libraryTree[id]);
                    }
                }

                //Если проверка на EdgeType с полем EdgeType == 1 или EdgeType == 2
                if (_libraryTree[id].EdgeType != null && (_libraryTree[id].EdgeType.ValueA == 1 || _libraryTree[id].EdgeType.ValueA == 2))
                {
                    // Value 1 (marked reverse) swaps the sides: key seroids go left and base
                    // seroids right, and right vertices go left and left vertices right. An
                    // EdgeType value other than 0, 1 or 2 leaves the orientation unset and the
                    // vertex ungrouped.
                    if (_libraryTree[id].EdgeType.ValueA == 1) //Обратная
                    {
                        _libraryTree[id].LeftLib = _libraryTree[id].KeySeroid;
                        _libraryTree[id].RightLib = _libraryTree[id].BaseSeroid;

                        _libraryTree[id].LeftLevel = _libraryTree[id].RightVertex;
                        _libraryTree[id].RightLevel = _libraryTree[id].LeftVertex;
                    }

                    // Values 1 and 2 are grouped by their RightVertex keys; for value 1 these are
                    // the vertex's left level after the swap.
                    foreach (var id1 in _libraryTree[id].RightVertex.Keys)
                    {
                        if (!_libraryTreeGroupByLevel.TryGetValue(id1, out List<SemanticGraphVertex> _list))
                        {
                            _libraryTreeGroupByLevel.Add(id1, _list = new List<SemanticGraphVertex>());
                        }

                        _list.Add(_libraryTree[id]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the per-rule closures used when GenericRelationsRule is Relations. Every rule id
        /// found on any vertex is first seeded with itself. Only rules whose edge has ValueA above
        /// zero are expanded: a level-1051 request goes Towards up to depth 20, its edges become an
        /// adjacency map, and the map is walked from each expanded rule.
        /// </summary>
        private void FillGenericRelationsData()
        {
            HashSet<ulong>         generalizedRules = new HashSet<ulong>();
            HashSet<ushort>          generalizedLibs  = new HashSet<ushort>();
            Dictionary<ulong, HashSet<ulong>> relations        = new Dictionary<ulong, HashSet<ulong>>();

            foreach (ulong id in _libraryTree.Keys)
            {
                //Заполняем полными данными правила обобщенной связки.
                if (_libraryTree[id].GenericRelationsRule.Count == 0)
                    continue;

                // GenericRelationsRule is keyed by the composite of LibB and IdB, so
                // genericRulleId comes out equal to ruleId.
                foreach (ulong ruleId in _libraryTree[id].GenericRelationsRule.Keys)
                {
                    ulong genericRulleId = LibId.GetULongId(_libraryTree[id].GenericRelationsRule[ruleId].LibB,
                                                            _libraryTree[id].GenericRelationsRule[ruleId].IdB);
                    // A rule seen only with ValueA zero or less is never requested, so it stays a
                    // singleton that matches only its own id.
                    if (_libraryTree[id].GenericRelationsRule[ruleId].ValueA > 0)
                    {
                        generalizedRules.Add(genericRulleId);
                        generalizedLibs.Add(_libraryTree[id].GenericRelationsRule[ruleId].LibB);
                    }
                    // Seeding with the rule itself lets CheckRightVertex match a concept whose id
                    // is the rule, even when nothing is fetched. All seeding happens before the
                    // walk, so this overwrite cannot undo expanded results.
                    _genericRelationsDictionary[genericRulleId] = new HashSet<ulong> { genericRulleId };
                }
            }

            // No early return guards this call: if no rule qualifies, the request still goes out
            // with empty id and lib sets.
            ResponseGraphDictionaryNamesLevels responce = _transmitter.GetSemantic(new RequestGraph
            {
                Levels = new HashSet<ushort>() { 1051 },
                Libs = generalizedLibs,
                UlongIds = generalizedRules,
                Route = (byte)RouteDB.Towards,
                Deep = 20,
                Binarization = (byte)BinarizationDB.NoBinarization
            });

            // On an alert only a warning is logged. The closures stay as seeded singletons and the
            // load continues.
            if (responce.Alert != null && responce.Alert.Code != "200")
            {
                _logTransmitter.SendWarning("https://semantic-api.example/api/umkb/getsemanticnewbigid : " + responce.Alert.Message);
            }
            else {
                // Builds an adjacency map from each edge's UlongIdA to all of its UlongIdB
                // targets, merging repeated sources into one set.
                foreach (var node in responce.Result.Keys)
                {
                    if (relations.ContainsKey(responce.Result[node].UlongIdA))
                        relations[responce.Result[node].UlongIdA].Add(responce.Result[node].UlongIdB);
                    else
                        relations[responce.Result[node].UlongIdA] = new HashSet<ulong>() { responce.Result[node].UlongIdB };
                }

                // Passing a local Relations value makes ProcessGenericRelations write into
                // _genericRelationsDictionary without touching the shared GenericRelationsRule
                // field.
                GenericRelationsType rule = GenericRelationsType.Relations;

                foreach (ulong ruleId in generalizedRules)
                {
                    ulong _ruleId = ruleId;
                    // A rule that starts no returned edge keeps its singleton closure.
                    if (!relations.ContainsKey(_ruleId))
                        continue;

                    ProcessGenericRelations(_ruleId, ref _ruleId, ref relations, ref rule);
                }
            }
        }

        /// <summary>
        /// Fetches closures for the NotInicialized mode, covering only concepts not fetched before.
        /// Each new concept is seeded with itself, and its library is taken from its composite id.
        /// A single level-1051 request, walked up to depth 20, supplies the edges that are then
        /// followed from each concept.
        /// </summary>
        private void FillGenericRelationsData(ref List<ParsingConceptResponseEntity> conceptEntities)
        {
            HashSet<ulong>         concepts  = new HashSet<ulong>();
            HashSet<ushort>          libs = new HashSet<ushort>();
            Dictionary<ulong, HashSet<ulong>> relations = new Dictionary<ulong, HashSet<ulong>>();

            foreach (ParsingConceptResponseEntity entity in conceptEntities)
            {
                // A concept already present is not requested again, so the cache grows across
                // calls until DeleteGenericRelations clears it or UpdateLibraries replaces it.
                if (_conceptGenericRelationsDictionary.ContainsKey(entity.IdConcept))
                    continue;

                concepts.Add(entity.IdConcept);
                libs.Add(LibId.ExtractLibFromULongId(entity.IdConcept));
                _conceptGenericRelationsDictionary[entity.IdConcept] = new HashSet<ulong> { entity.IdConcept };
            }

            // When every concept is already cached, no request is made and the cached closures are
            // used as they are.
            if (concepts.Count == 0)
                return;
            
            ResponseGraphDictionaryNamesLevels responce = _transmitter.GetSemantic(new RequestGraph
            {
                Levels = new HashSet<ushort>() { 1051 },
                Libs = libs,
                UlongIds = concepts,
                Route = (byte)RouteDB.Towards,
                Deep = 20,
                Binarization = (byte)BinarizationDB.NoBinarization
            });

            // On an alert the mode switches to Relations and, within this class, never switches
            // back. Later graphs then use the per-rule closures, and this fetch is not tried
            // again; the singleton entries just added remain in place.
            if (responce.Alert != null && responce.Alert.Code != "200")
            {
                _logTransmitter.SendWarning("https://semantic-api.example/api/umkb/getsemantic : " + responce.Alert.Message);
                GenericRelationsRule = GenericRelationsType.Relations;
            }
            else {
                foreach (var node in responce.Result.Keys)
                {
                    if (relations.ContainsKey(responce.Result[node].UlongIdA))
                        relations[responce.Result[node].UlongIdA].Add(responce.Result[node].UlongIdB);
                    else
                        relations[responce.Result[node].UlongIdA] = new HashSet<ulong>() { responce.Result[node].UlongIdB };
                }

                // Walks from every concept in the list that starts an edge, including concepts
                // cached earlier; re-walking one adds only ids not yet in its set.
                for (int i = 0; i < conceptEntities.Count; i++)
                {
                    ulong _ruleId = conceptEntities[i].IdConcept;
                    if (!relations.ContainsKey(_ruleId))
                        continue;

                    // The field passed here is still NotInicialized, so ProcessGenericRelations
                    // fills _conceptGenericRelationsDictionary.
                    ProcessGenericRelations(_ruleId, ref _ruleId, ref relations, ref GenericRelationsRule);
                } 
            }
        }

        /// <summary>
        /// Depth-first walk that adds to ruleId's closure every id reachable from elementId in the
        /// adjacency map; ruleId stays fixed through the recursion while elementId moves. The mode
        /// argument picks the store: NotInicialized uses the per-concept map and any other value
        /// the per-rule map, and the entry for ruleId must already exist. Example: edges R-&gt;X,
        /// X-&gt;Y and Y-&gt;R, walked from R, leave the closure {R, X, Y}.
        /// </summary>
        private void ProcessGenericRelations(ulong elementId, ref ulong ruleId, ref Dictionary<ulong, HashSet<ulong>> relationsDictionary, ref GenericRelationsType genericRelationsRule)
        {
            HashSet<ulong> reached;
            if (genericRelationsRule == GenericRelationsType.NotInicialized)
                reached = _conceptGenericRelationsDictionary[ruleId];
            else
                reached = _genericRelationsDictionary[ruleId];

            // Only a relation reached for the first time is followed, so a cycle or converging
            // paths are walked once.
            foreach (ulong relation in relationsDictionary[elementId])
                if (reached.Add(relation) && relationsDictionary.ContainsKey(relation))
                    ProcessGenericRelations(relation, ref ruleId, ref relationsDictionary, ref genericRelationsRule);
        }

        //Конструирование графа
        public void ConstructSemanticGraph(List<ParsingConceptResponseEntity> conceptEntityList, ref List<SemanticGraphEdge> semanticGraph, SemanticGraphEdge startPoint, ref HashSet<ulong> anthologyTools)
        {
            // In NotInicialized mode the concept closures are fetched first, because
            // CheckRightVertex indexes _conceptGenericRelationsDictionary by each concept id.
            if (GenericRelationsRule == GenericRelationsType.NotInicialized)
                FillGenericRelationsData(ref conceptEntityList);

            //Подготавливаем коллекции для веса и вершин
            Dictionary<ulong, SemanticGraphVertexSeroid> valueADictionary = new Dictionary<ulong, SemanticGraphVertexSeroid>();
            // The four maps link an ontology element to the value seroid chosen for it, the one
            // with the lowest Sort among matched concepts. CheckValueConcept fills them and
            // SetValuesToConcept reads them at the end.
            Dictionary<ulong, SemanticGraphVertexSeroid> valueBDictionary = new Dictionary<ulong, SemanticGraphVertexSeroid>();
            Dictionary<ulong, SemanticGraphVertexSeroid> valueCDictionary = new Dictionary<ulong, SemanticGraphVertexSeroid>();
            Dictionary<ulong, SemanticGraphVertexSeroid> valueDDictionary = new Dictionary<ulong, SemanticGraphVertexSeroid>();

            // Each concept gets at most one layer-0 edge, taken from the first element of
            // anthologyTools that accepts it.
            for (int currentConceptIndex = 0; currentConceptIndex < conceptEntityList.Count; currentConceptIndex++)
            {
                // These two locals record an existing edge that this concept should replace.
                bool rewriteConcept = false;
                int savedConceptIndex = 0;

                // A value concept is marked Used here, so it never becomes an edge; its value only
                // flows into the four maps.
                if (CheckValueConcept(anthologyTools, conceptEntityList[currentConceptIndex], ref valueADictionary, ref valueBDictionary, ref valueCDictionary, ref valueDDictionary)) //Если это значения
                {
                    conceptEntityList[currentConceptIndex].Used = true;
                    conceptEntityList[currentConceptIndex].IsValueConcept = true;
                }

                //Если в графе есть другие концепты
                if (semanticGraph.Count > 0)
                {

                    // A concept whose word set lies within an edge's word set either replaces that
                    // edge, when its Chance is higher, or is dropped. When several edges cover it,
                    // the last one with lower Chance is the replacement target, but any covering
                    // edge with equal or higher Chance marks it Used, so it is skipped. Example:
                    // words {3} inside an edge over {2,3} with Chance 0.4 replace that edge at
                    // Chance 0.6 and are dropped at 0.4.
                    for (int _semanticGraphIndex = 0; _semanticGraphIndex < semanticGraph.Count; _semanticGraphIndex++)
                        if (conceptEntityList[currentConceptIndex].Namberword.IsSubsetOf(semanticGraph[_semanticGraphIndex].NumberWords)) //Если этот концепт является составной частью одного из концептов находящихся в графе
                            if (conceptEntityList[currentConceptIndex].Chance > semanticGraph[_semanticGraphIndex].Chance) { //Новый вариант концепта является предпочтительнее(каждое слово сильнее)
                                rewriteConcept = true;
                                savedConceptIndex = _semanticGraphIndex;
                            } else
                                conceptEntityList[currentConceptIndex].Used = true;
                }

                if (conceptEntityList[currentConceptIndex].Used)
                    continue;

                // The enumeration order of anthologyTools decides which element wins when several
                // accept the concept.
                foreach (ulong anthologyElementId in anthologyTools)
                {
                    ulong acceptedId = 0;
                    RightVertexMatchType possibilityVertex = CheckRightVertex(anthologyElementId, conceptEntityList[currentConceptIndex].IdConcept, conceptEntityList[currentConceptIndex].IdLevel, ref acceptedId);

                    if (possibilityVertex == RightVertexMatchType.NoMatches) //Если ранее встречавшиеся концепты не являются TT(ТТ - тип связан с type через тег type(У появившегося в анализе концепта))
                        continue;

                    // The element must also accept the start point's level on its left side.
                    if(!_libraryTree[anthologyElementId].LeftVertex.ContainsKey(startPoint.Level))
                        continue;

                    // Если концепт является Vertex, а не Beloid, BaseSeroid, CrucialSeroid
                    if (rewriteConcept) //Если концепт является заменой другого, более сильного
                        semanticGraph[savedConceptIndex] = new SemanticGraphEdge()
                        {
                            Id = (ulong)savedConceptIndex,
                            OnthologyId = anthologyElementId,
                            Level = _libraryTree[anthologyElementId].EdgeType?.IdB ?? 0,
                            Lib = _libraryTree[anthologyElementId].Beloid?.IdB ?? 0,
                            IdA = LibId.GetULongId((ushort)startPoint.Lib, (uint)startPoint.Id),
                            LevelA = 0,
                            IdB = conceptEntityList[currentConceptIndex].IdConcept,
                            Layer = 0,
                            Val = conceptEntityList[currentConceptIndex].Val,
                            NameConcept = conceptEntityList[currentConceptIndex].NameConcept,
                            NumberWords = conceptEntityList[currentConceptIndex].Namberword,
                            Chance = conceptEntityList[currentConceptIndex].Chance,
                        };
                    else
                        semanticGraph.Add(new SemanticGraphEdge()
                        {
                            Id = (ulong)semanticGraph.Count,
                            OnthologyId = anthologyElementId,
                            Level = _libraryTree[anthologyElementId].EdgeType?.IdB ?? 0,
                            Lib = _libraryTree[anthologyElementId].Beloid?.IdB ?? 0,
                            IdA = LibId.GetULongId((ushort)startPoint.Lib, (uint)startPoint.Id),
                            LevelA = 0,
                            IdB = conceptEntityList[currentConceptIndex].IdConcept,
                            Layer = 0,
                            Val = conceptEntityList[currentConceptIndex].Val,
                            NameConcept = conceptEntityList[currentConceptIndex].NameConcept,
                            NumberWords = conceptEntityList[currentConceptIndex].Namberword,
                            Chance = conceptEntityList[currentConceptIndex].Chance,
                        });

                    // Marking Used and breaking ties the concept to this one element. A new edge
                    // takes an Id equal to its list index, and a replaced edge keeps its own
                    // index, so Ids match positions for the IdA links made in the child layer.
                    conceptEntityList[currentConceptIndex].Used = true;
                    break;
                }
            }

            // The child layer is tried only when at least one edge exists, since it starts from
            // the last edge's layer.
            if(semanticGraph.Count > 0)
                ProcessOnthologyChildElements(ref conceptEntityList, ref semanticGraph, ref valueADictionary, ref valueBDictionary, ref valueCDictionary, ref valueDDictionary);

            // Every edge, including any the caller passed in, is rebuilt from its ontology element
            // with the chosen values, so each OnthologyId must be a loaded vertex.
            for (int i = 0; i < semanticGraph.Count; i++)
            {
                semanticGraph[i] = _libraryTree[semanticGraph[i].OnthologyId].SetValuesToConcept(semanticGraph[i], ref valueADictionary, ref valueBDictionary, ref valueCDictionary, ref valueDDictionary);
            }
        }


        //Добавление Online вершин графа(в процессе подсчета некоторые вершины добавлялись в анализ и если они содержались в conceptEntityList со усппехом будут добавлены в граф)
        private void ProcessOnthologyChildElements(ref List<ParsingConceptResponseEntity> conceptEntityList, ref List<SemanticGraphEdge> semanticGraph, 
                                                ref Dictionary<ulong, SemanticGraphVertexSeroid> valueADictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueBDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueCDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueDDictionary)
        {
            // The new layer is one past the last edge's layer, and only edges on the layer just
            // below it act as parents. Example: edges on layers 0, 0 and 1 give nextLayerValue 2,
            // so only the layer-1 edge is a parent. Each call adds at most this one layer.
            ushort nextLayerValue = semanticGraph[semanticGraph.Count - 1].Layer;
            nextLayerValue++;

            // First pass: an unused concept that is a value of a child of some parent's ontology
            // element becomes a value concept and is no longer a candidate for an edge.
            for (int currentConceptIndex = 0; currentConceptIndex < conceptEntityList.Count; currentConceptIndex++)
            {
                if (conceptEntityList[currentConceptIndex].Used)
                    continue;

                for (int semanticGraphIterator = 0; semanticGraphIterator < semanticGraph.Count; semanticGraphIterator++)
                {
                    if (conceptEntityList[currentConceptIndex].Used)
                        break;

                    if (semanticGraph[semanticGraphIterator].Layer != nextLayerValue - 1)
                        continue;

                    // _parentIdDictionary gives the parent element's direct children, and
                    // CheckValueConcept records the value against whichever child matched.
                    if (CheckValueConcept(_parentIdDictionary[semanticGraph[semanticGraphIterator].OnthologyId], conceptEntityList[currentConceptIndex], ref valueADictionary, ref valueBDictionary, ref valueCDictionary, ref valueDDictionary))
                    {
                        conceptEntityList[currentConceptIndex].Used = true;
                        conceptEntityList[currentConceptIndex].IsValueConcept = true;
                        break;
                    }
                }
            }

            // Second pass: a non-value concept whose words all lie within some value concept's
            // words is marked Used, so parts of a value are not placed as edges. Example: a value
            // concept over words {4,5} hides a concept over {5}.
            for (int iteratorFirst = 0; iteratorFirst < conceptEntityList.Count; iteratorFirst++)
            {
                if (conceptEntityList[iteratorFirst].IsValueConcept)
                    continue;

                for (int iteratorSecond = 0; iteratorSecond < conceptEntityList.Count; iteratorSecond++)
                {
                    if (!conceptEntityList[iteratorSecond].IsValueConcept)
                        continue;

                    if (!conceptEntityList[iteratorFirst].Namberword.IsSubsetOf(conceptEntityList[iteratorSecond].Namberword))
                        continue;

                    conceptEntityList[iteratorFirst].Used = true;
                }
            }

            // Third pass places each remaining concept under a parent edge on the layer below.
            for (int currentConceptIndex = 0; currentConceptIndex < conceptEntityList.Count; currentConceptIndex++)
            {
                bool rewriteConcept = false;
                HashSet<int> matchingConcepts = new HashSet<int>();

                if (!conceptEntityList[currentConceptIndex].Used)
                {
                    // A covering edge on a lower layer drops the concept at once, and one on the
                    // new layer becomes a replacement candidate. One on a higher layer also marks
                    // it Used; the scan goes on, but the concept is skipped afterwards. Example:
                    // words {7} inside a layer-0 edge while nextLayerValue is 1 drop the concept.
                    for (int _semanticGraphIndex = 0; _semanticGraphIndex < semanticGraph.Count; _semanticGraphIndex++)
                        if (conceptEntityList[currentConceptIndex].Namberword.IsSubsetOf(semanticGraph[_semanticGraphIndex].NumberWords)) //Если этот концепт является составной частью одного из концептов находящихся в графе
                        {
                            if (nextLayerValue > semanticGraph[_semanticGraphIndex].Layer)
                            {
                                conceptEntityList[currentConceptIndex].Used = true;
                                break;
                            }
                            else if (nextLayerValue == semanticGraph[_semanticGraphIndex].Layer)
                            {
                                rewriteConcept = true;
                                matchingConcepts.Add(_semanticGraphIndex);
                            }
                            else {
                                conceptEntityList[currentConceptIndex].Used = true;
                            }
                        }
                }

                if (conceptEntityList[currentConceptIndex].Used)
                    continue;

                for (int semanticGraphIterator = 0; semanticGraphIterator < semanticGraph.Count; semanticGraphIterator++)
                {
                    // A concept added under one parent is not added again under a later one. A
                    // replacing concept goes on to the edges it covers under later parents.
                    if (conceptEntityList[currentConceptIndex].Used && !rewriteConcept)
                        break;

                    if (semanticGraph[semanticGraphIterator].Layer != nextLayerValue - 1)
                        continue;

                    // Each child element of the parent's ontology element is tried in turn, and
                    // the first one that accepts the concept takes it.
                    foreach (var matchingElementId in _parentIdDictionary[semanticGraph[semanticGraphIterator].OnthologyId])
                    {
                        ulong acceptedId = 0;
                        RightVertexMatchType possibilityVertex = CheckRightVertex(matchingElementId, conceptEntityList[currentConceptIndex].IdConcept, conceptEntityList[currentConceptIndex].IdLevel, ref acceptedId);

                        if (possibilityVertex == RightVertexMatchType.NoMatches) //Если ранее встречавшиеся концепты не являются TT(ТТ - тип связан с type через тег type(У появившегося в анализе концепта))
                            continue;

                        // The child must accept the parent edge's Level on its left side, which
                        // ties the new edge to the edge above it.
                        if (!_libraryTree[matchingElementId].LeftVertex.ContainsKey(semanticGraph[semanticGraphIterator].Level))
                            continue;

                        // Если концепт является Vertex, а не Beloid, BaseSeroid, CrucialSeroid
                        if (rewriteConcept) //Если концепт является заменой другого, более сильного
                        {
                            // Only candidates hanging from this parent, as shown by their IdA, can
                            // be replaced. Example: a candidate with IdA 3 is replaced only while
                            // the parent with Id 3 is tried, and only if the concept's Chance is
                            // higher. In replace mode nothing is appended, even when no candidate
                            // ends up replaced.
                            foreach (var item in matchingConcepts)
                            {
                                if (semanticGraph[item].IdA != semanticGraph[semanticGraphIterator].Id)
                                    continue;

                                // Chance is compared against the edge being replaced.
                                if (conceptEntityList[currentConceptIndex].Chance <= semanticGraph[item].Chance) //Новый вариант концепта является предпочтительнее(каждое слово сильнее)
                                    continue;

                                // The replaced edge keeps its index as Id and is re-pointed at
                                // this parent and child element on the new layer.
                                semanticGraph[item] = new SemanticGraphEdge()
                                {
                                    Id = (ulong)item,
                                    OnthologyId = matchingElementId,
                                    Level = _libraryTree[matchingElementId].EdgeType?.IdB ?? 0,
                                    Lib = _libraryTree[matchingElementId].Beloid?.IdB ?? 0,
                                    IdA = semanticGraph[semanticGraphIterator].Id,
                                    LevelA = 0,
                                    IdB = conceptEntityList[currentConceptIndex].IdConcept,
                                    Layer = nextLayerValue,
                                    Val = conceptEntityList[currentConceptIndex].Val,
                                    NameConcept = conceptEntityList[currentConceptIndex].NameConcept,
                                    NumberWords = conceptEntityList[currentConceptIndex].Namberword,
                                    Chance = conceptEntityList[currentConceptIndex].Chance,
                                };
                            }
                        }
                        else
                            semanticGraph.Add(new SemanticGraphEdge()
                            {
                                Id = (ulong)semanticGraph.Count,
                                OnthologyId = matchingElementId,
                                Level = _libraryTree[matchingElementId].EdgeType?.IdB ?? 0,
                                Lib = _libraryTree[matchingElementId].Beloid?.IdB ?? 0,
                                IdA = semanticGraph[semanticGraphIterator].Id,
                                LevelA = 0,
                                IdB = conceptEntityList[currentConceptIndex].IdConcept,
                                Layer = nextLayerValue,
                                Val = conceptEntityList[currentConceptIndex].Val,
                                NameConcept = conceptEntityList[currentConceptIndex].NameConcept,
                                NumberWords = conceptEntityList[currentConceptIndex].Namberword,
                                Chance = conceptEntityList[currentConceptIndex].Chance,
                            });

                        // Each concept is placed under at most one child item of each parent
                        // tried.
                        conceptEntityList[currentConceptIndex].Used = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the concept is a value of any element in the list, checking ValueA, B, C
        /// and D in that order and stopping at the first match. That element's entry in the
        /// matching map keeps the value seroid with the lowest Sort seen across calls. Example: if
        /// element 9 holds concept X as ValueB with Sort 5 and Y with Sort 2, checking X and then Y
        /// leaves valueBDictionary[9] holding Y's seroid. Every id in the list must be a loaded
        /// vertex.
        /// </summary>
        private bool CheckValueConcept(HashSet<ulong> anthologyList, ParsingConceptResponseEntity concept, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueADictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueBDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueCDictionary, ref Dictionary<ulong, SemanticGraphVertexSeroid> valueDDictionary)
        {
            ulong idConcept = concept.IdConcept;

            foreach (ulong anthologyElementId in anthologyList)
            {
                if (_libraryTree[anthologyElementId].ValueA.ContainsKey(idConcept))
                {
                    // The first match for an element is stored; a later one replaces it only with
                    // a strictly lower Sort, so ties keep the earlier seroid.
                    if (!valueADictionary.ContainsKey(anthologyElementId))
                        valueADictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueA[idConcept];
                    else if (_libraryTree[anthologyElementId].ValueA[idConcept].Sort < valueADictionary[anthologyElementId].Sort)
                        valueADictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueA[idConcept];

                    // Returning here means a concept listed as both ValueA and ValueB counts only
                    // as ValueA, and later elements in the list are not checked.
                    return true;
                }

                if (_libraryTree[anthologyElementId].ValueB.ContainsKey(idConcept))
                {
                    if (!valueBDictionary.ContainsKey(anthologyElementId))
                        valueBDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueB[idConcept];
                    else if (_libraryTree[anthologyElementId].ValueB[idConcept].Sort < valueBDictionary[anthologyElementId].Sort)
                        valueBDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueB[idConcept];

                    return true;
                }

                if (_libraryTree[anthologyElementId].ValueC.ContainsKey(idConcept))
                {
                    if (!valueCDictionary.ContainsKey(anthologyElementId))
                        valueCDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueC[idConcept];
                    else if (_libraryTree[anthologyElementId].ValueC[idConcept].Sort < valueCDictionary[anthologyElementId].Sort)
                        valueCDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueC[idConcept];

                    return true;
                }

                if (_libraryTree[anthologyElementId].ValueD.ContainsKey(idConcept))
                {
                    if (!valueDDictionary.ContainsKey(anthologyElementId))
                        valueDDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueD[idConcept];
                    else if (_libraryTree[anthologyElementId].ValueD[idConcept].Sort < valueDDictionary[anthologyElementId].Sort)
                        valueDDictionary[anthologyElementId] = _libraryTree[anthologyElementId].ValueD[idConcept];

                    return true;
                }
            }

            // No element lists the concept under any value kind.
            return false;
        }

        /// <summary>
        /// Decides whether an ontology element can take a concept on its right side. Generic rules
        /// are tried first and plain right vertices second, and acceptedId is set to the rule or
        /// level that matched.
        /// </summary>
        private RightVertexMatchType CheckRightVertex(ulong anthologyElementId, ulong idConcept, ulong conceptLevel, ref ulong acceptedId)
        {
            // In Relations mode the element's first rule, in RightVertexId order, whose closure
            // holds the concept wins. Every RightVertexId has a closure, because each was seeded
            // during the load.
            if (GenericRelationsRule == GenericRelationsType.Relations)
            {
                foreach (ulong g in _libraryTree[anthologyElementId].RightVertexId)
                    if (_genericRelationsDictionary[g].Contains(idConcept))
                    {
                        acceptedId = g;
                        return RightVertexMatchType.GenericRules;
                    }
            }


            // In NotInicialized mode the lookup runs the other way: the concept's closure is
            // intersected with the element's rule ids, and the rule with the lowest Sort wins.
            // Example: rules A and B with Sort 3 and 1 give acceptedId B. The concept must already
            // have a closure, which ConstructSemanticGraph fetches beforehand.
            if (GenericRelationsRule == GenericRelationsType.NotInicialized)
            {
                HashSet<ulong> genericRuleId = new HashSet<ulong>(_conceptGenericRelationsDictionary[idConcept]);
                genericRuleId.IntersectWith(_libraryTree[anthologyElementId].RightVertexId);

                if (genericRuleId.Count > 0)
                {
                    acceptedId = genericRuleId.First();
                    foreach (ulong g in genericRuleId)
                        if (_libraryTree[anthologyElementId].GenericRelationsRule[g].Sort < _libraryTree[anthologyElementId].GenericRelationsRule[acceptedId].Sort)
                            acceptedId = g;

                    return RightVertexMatchType.GenericRules;
                }
            }

            // Reached when no rule matched in either mode. Right vertices are keyed by IdB and
            // compared against the concept's level.
            if (_libraryTree[anthologyElementId].RightVertex.ContainsKey(conceptLevel))
            {
                acceptedId = conceptLevel;
                return RightVertexMatchType.RightVertex;
            }

            return RightVertexMatchType.NoMatches;
        }

        // Функции работы с библиотекой.
        public SemanticGraphVertex GetOntologyTool(uint ontologyToolId)
        {
            // Combines the id with 913 the same way the load keys its vertices, so callers can
            // look up by item id.
            return GetOntologyTool(LibId.GetULongId(913, ontologyToolId));
        }

        public SemanticGraphVertex GetOntologyTool(ulong ontologyToolUlongId)
        {
            // An unknown id yields null rather than an exception.
            if(_libraryTree.TryGetValue(ontologyToolUlongId, out SemanticGraphVertex sgv))
            {
                return sgv;
            } else
            {
                return null;
            }
        }

        public SemanticGraphVertex GetOntologyTool(ushort beloidId, ushort baseSeroidId, ushort crucialSeroidId)
        {
            // The casts select the uint overload; without them the call would bind to this method
            // again and recurse.
            return GetOntologyTool((uint)beloidId, (uint)baseSeroidId, (uint)crucialSeroidId);
        }

        /// <summary>
        /// This is a linear scan returning the first vertex whose Beloid, and some base and key
        /// seroid, carry the given ids. A vertex without a Beloid is passed over.
        /// </summary>
        public SemanticGraphVertex GetOntologyTool(uint beloidId, uint baseSeroidId, uint crucialSeroidId)
        {
            // Vertices are scanned in the dictionary's enumeration order, and the first one
            // meeting all three conditions is returned.
            foreach (ulong id in _libraryTree.Keys)
            {
                SemanticGraphVertex sgv = _libraryTree[id];
                if (sgv.Beloid?.Id == beloidId)
                {
                    SemanticGraphVertexSeroid tempSeroidBase = null;
                    SemanticGraphVertexSeroid tempSeroidCrucial = null;
                    // Any matching entry is enough; the loops keep the last match, but only its
                    // presence is tested.
                    foreach (ulong id1 in sgv.BaseSeroid.Keys)
                    {
                        if (sgv.BaseSeroid[id1].Id == baseSeroidId)
                        {
                            tempSeroidBase = sgv.BaseSeroid[id1];
                        }
                    }

                    foreach (ulong id1 in sgv.KeySeroid.Keys)
                    {
                        if (sgv.KeySeroid[id1].Id == crucialSeroidId)
                        {
                            tempSeroidCrucial = sgv.KeySeroid[id1];
                        }
                    }

                    if (tempSeroidBase != null && tempSeroidCrucial != null)
                    {
                        return sgv;
                    }
                }

            }

            return null;
        }

        public List<SemanticGraphVertex> GetOntologyToolsByConceptLevel(ulong level)
        {
            // Returns the cache's own list, so changes made by the caller show up in the cache;
            // null when no vertex is grouped under the level.
            if (_libraryTreeGroupByLevel.TryGetValue(level, out List<SemanticGraphVertex> list))
            {
                return list;
            } else {
                return null;
            }
        }
    }
}
