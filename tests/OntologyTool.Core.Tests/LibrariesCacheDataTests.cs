/*
 * Tests LibrariesCacheData against the in-memory knowledge base, which answers from lists at call
 * time. The constructor fills it with three items and their records; each test may add more, then
 * calls Load, which clears the process-wide Instance, builds a cache and runs UpdateLibraries.
 * Construct builds a semantic graph from parsed concepts, starting at a level-10 point with the
 * root as the only seed, and tests compare the edges by order, layer and target. Records added
 * after Load reach the cache only through later requests, which the generic-relation tests rely
 * on.
 */
using KnowledgeBase;
using OntologyTool.Core.Interfaces;
using OntologyTool.Core.LibrariesCache;
using OntologyTool.Model;
using OntologyTool.Model.Models.Entities;
using SMLite.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Models.API.Responses.Fields;
using Xunit;

// LibrariesCacheData.Instance is process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OntologyTool.Core.Tests
{
    /// <summary>
    /// Every test loads a root (1, edges of level 11 on the start level 10, right vertex 20) with
    /// children 2 (right vertex 21) and 3 (generic rule 912:1, reached from concept 3), through the
    /// knowledge-base stand-in.
    /// </summary>
    public class LibrariesCacheDataTests
    {
        /// <summary>
        /// Keeps warnings and error messages so tests can count and match them; for exceptions it
        /// stores the given message where there is one, otherwise the exception's Message.
        /// </summary>
        private class RecordingLogTransmitter : ILogTransmitter
        {
            public List<string> Warnings { get; } = new List<string>();
            public List<string> Errors { get; } = new List<string>();
            public void SendMessage(string message) { }
            public void SendWarning(string message) => Warnings.Add(message);
            public void SendError(string message) => Errors.Add(message);
            public void SendError(Exception exception) => Errors.Add(exception.Message);
            public void SendError(Exception exception, string message) => Errors.Add(message);
        }

        private static readonly ulong Rule = LibId.GetULongId(912, 1);
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts from the
        /// constructor's data alone.
        /// </summary>
        private readonly KnowledgeBaseTransmitter _knowledgeBase = new KnowledgeBaseTransmitter();
        private readonly RecordingLogTransmitter _log = new RecordingLogTransmitter();

        private static ulong Item(uint id) => LibId.GetULongId(913, id);
        private static ulong Level(uint id) => LibId.GetULongId(911, id);
        private static ulong Concept(uint id) => LibId.GetULongId(100, id);

        public LibrariesCacheDataTests()
        {
            // Root 1 sits on left level 10 with edge level 11 and right vertex level 20; items 2
            // and 3 sit on left level 11, the root's edge level.
            AddItem(1, null, 10, 11, Level(20));
            AddItem(2, 1, 11, 12, Level(21));
            AddItem(3, 1, 11, 12, Rule);
            // Records 501 and 502 are the root's base and key seroids, looked up together with
            // beloid 101.
            _knowledgeBase.AddRecord(Item(1), LibId.GetULongId(914, 5), 501, 1972);
            _knowledgeBase.AddRecord(Item(1), LibId.GetULongId(914, 6), 502, 1973);
            // Record 503 is item 2's context link to concept 2, and 504 lets a request starting at
            // concept 3 reach the rule.
            _knowledgeBase.AddRecord(Item(2), Concept(2), 503, 1969);
            _knowledgeBase.AddRecord(Concept(3), Rule, 504, 1051);
            _knowledgeBase.AddBoolean(new FieldsBooleanDB { Lib = 915, Id = 1, MasterId = Item(1), Field = "Abstract", Value = true });
            _knowledgeBase.AddDouble(new FieldsDoubleDB { Lib = 916, Id = 1, MasterId = Item(1), Field = "Weight", Value = 0.75 });
        }

        /// <summary>
        /// Adds an item of library 913 with its beloid (1974), edge level with edgeType as ValueA
        /// (1975), left level (1976) and right vertex with ValueA 1 (1977); their Ids are 100, 200,
        /// 300 and 400 plus the item id, so item 1's beloid is 101.
        /// </summary>
        private void AddItem(uint id, uint? parentId, uint leftLevel, uint edgeLevel, ulong rightVertex, int edgeType = 0)
        {
            _knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = id, ParentId = parentId });
            _knowledgeBase.AddRecord(Item(id), LibId.GetULongId(910, id), 100 + id, 1974);
            _knowledgeBase.AddRecord(Item(id), Level(edgeLevel), 200 + id, 1975, edgeType);
            _knowledgeBase.AddRecord(Item(id), Level(leftLevel), 300 + id, 1976);
            _knowledgeBase.AddRecord(Item(id), rightVertex, 400 + id, 1977, 1);
        }

        private LibrariesCacheData Load()
        {
            // Instance stays on the first cache made while it is null, so it is cleared here for
            // the new cache to take its place.
            LibrariesCacheData.Instance = null;
            LibrariesCacheData cache = new LibrariesCacheData(_knowledgeBase, _log);
            cache.UpdateLibraries();
            return cache;
        }

        private static ParsingConceptResponseEntity Parsed(uint id, uint level, double chance, params int[] words)
        {
            return new ParsingConceptResponseEntity { IdConcept = Concept(id), IdLevel = level, NameConcept = "c" + id, Namberword = new HashSet<int>(words), Chance = chance };
        }

        private static List<SemanticGraphEdge> Construct(LibrariesCacheData cache, params ParsingConceptResponseEntity[] concepts)
        {
            List<SemanticGraphEdge> semanticGraph = new List<SemanticGraphEdge>();
            HashSet<ulong> ontologyTools = new HashSet<ulong> { Item(1) };
            cache.ConstructSemanticGraph(concepts.ToList(), ref semanticGraph, new SemanticGraphEdge { Lib = 910, Id = 0, Level = 10 }, ref ontologyTools);
            return semanticGraph;
        }

        [Fact]
        public void UpdateLibrariesLoadsTheLibraryIntoTheFirstInstance()
        {
            LibrariesCacheData cache = Load();

            Assert.Same(cache, LibrariesCacheData.Instance);
            Assert.Empty(_log.Errors);
            Assert.Equal(1u, cache.GetOntologyTool(2u).ParentId);
            // A second cache made while Instance is set leaves Instance on the first.
            new LibrariesCacheData(_knowledgeBase, _log);
            Assert.Same(cache, LibrariesCacheData.Instance);
        }

        [Fact]
        public void GetOntologyToolFindsAnItemById()
        {
            LibrariesCacheData cache = Load();

            SemanticGraphVertex root = cache.GetOntologyTool(1u);
            // The uint and 64-bit overloads give the same vertex.
            Assert.Same(root, cache.GetOntologyTool(Item(1)));
            Assert.Equal(101u, root.Beloid.Id);
            // Satellites are keyed by their own 64-bit id, not by MasterId.
            Assert.True(root.SatelliteBoolean[LibId.GetULongId(915, 1)].Value);
            Assert.Equal(0.75, root.SatelliteDouble[LibId.GetULongId(916, 1)].Value);
            Assert.Null(cache.GetOntologyTool(99u));
        }

        [Fact]
        public void GetOntologyToolFindsAnItemByBeloidBaseAndKeySeroid()
        {
            // Item 9 has a concept but no graph records; the search is still expected to find item
            // 1.
            _knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 9, ParentId = 1 });
            LibrariesCacheData cache = Load();

            Assert.Equal(1u, cache.GetOntologyTool(101u, 501u, 502u).Id);
            // 503 is item 2's level-1969 record, not a key seroid of item 1, so no item matches
            // all three.
            Assert.Null(cache.GetOntologyTool(101u, 501u, 503u));
        }

        [Fact]
        public void GetOntologyToolsByConceptLevelListsTheItemsOfALevel()
        {
            LibrariesCacheData cache = Load();

            // Items 2 and 3 share left level 11 and come in load order; a level with no items
            // gives null, not an empty list.
            Assert.Equal(new uint[] { 2, 3 }, cache.GetOntologyToolsByConceptLevel(11).Select(v => v.Id));
            Assert.Null(cache.GetOntologyToolsByConceptLevel(99));
        }

        [Fact]
        public void ContextConnectionMapsTheTargetToItsSources()
        {
            LibrariesCacheData cache = Load();

            // Keyed by the record's target, with the items the records start from as the value.
            Assert.Equal(new[] { Item(2) }, cache.ContextConnection[Concept(2)]);
        }

        [Fact]
        public void ConstructSemanticGraphPlacesConceptsOnTheRootAndItsChildren()
        {
            // These two records loop between concepts 3 and 7; GetSemantic stops after Deep steps
            // and adds each record once, so the response stays finite.
            _knowledgeBase.AddRecord(Concept(3), Concept(7), 505, 1051);
            _knowledgeBase.AddRecord(Concept(7), Concept(3), 506, 1051);
            // Item 9 hangs under the root with left level 11 and right level 29 but has no
            // level-1974 or level-1975 record.
            _knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 9, ParentId = 1 });
            _knowledgeBase.AddRecord(Item(9), Level(11), 309, 1976);
            _knowledgeBase.AddRecord(Item(9), Level(29), 409, 1977, 1);
            LibrariesCacheData cache = Load();

            List<SemanticGraphEdge> semanticGraph = Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(2, 21, 0.8, 1), Parsed(3, 30, 0.7, 2), Parsed(9, 29, 0.7, 3));

            // The root edge is on layer 0 and the three child edges on layer 1, in item order.
            Assert.Equal(new[] { (Item(1), 0), (Item(2), 1), (Item(3), 1), (Item(9), 1) }, semanticGraph.Select(e => (e.OnthologyId, (int)e.Layer)));
            // A layer-0 edge's IdA is the start point's 64-bit id, from Lib 910 and Id 0, and its
            // Level is the root's edge level 11.
            Assert.Equal(LibId.GetULongId(910, 0), semanticGraph[0].IdA);
            Assert.Equal(11ul, semanticGraph[0].Level);
            // On layer 1 IdA is the parent edge's Id, here 0, and IdB is the concept's 64-bit id.
            Assert.Equal(0ul, semanticGraph[2].IdA);
            Assert.Equal(Concept(3), semanticGraph[2].IdB);
            // Item 9 lacks those records, so its edge is expected to carry Level 0 and Lib 0.
            Assert.Equal((0ul, 0ul), (semanticGraph[3].Level, semanticGraph[3].Lib));

            // Concepts 1 and 8 cover different words and both fit level 20, so both get a layer-0
            // edge; concept 2 adds one layer-1 edge.
            Assert.Equal(new[] { 0, 0, 1 }, Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(8, 20, 0.9, 1), Parsed(2, 21, 0.8, 2)).Select(e => (int)e.Layer));
        }

        [Fact]
        public void DeleteGenericRelationsMakesAConceptsRelationsBeAskedForAgain()
        {
            LibrariesCacheData cache = Load();
            Assert.Single(Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(4, 30, 0.7, 1)));

            // Added after the first build asked for concept 4's relations; the next build still
            // gives one edge, as the relations asked for before are kept.
            _knowledgeBase.AddRecord(Concept(4), Rule, 505, 1051);
            Assert.Single(Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(4, 30, 0.7, 1)));
            // After clearing, the third build asks again and places concept 4 on item 3 through
            // the rule.
            cache.DeleteGenericRelations();

            Assert.Equal(Item(3), Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(4, 30, 0.7, 1))[1].OnthologyId);
        }

        [Fact]
        public void EdgeTypeOrientsTheSidesAndGroupsTheLevels()
        {
            AddItem(5, null, 13, 11, Level(23), 1);
            AddItem(6, null, 14, 11, Level(24), 2);
            // Item 6 gets a key seroid with IdB 7, and item 5 a level-1977 record without ValueA.
            _knowledgeBase.AddRecord(Item(6), LibId.GetULongId(914, 7), 507, 1973);
            _knowledgeBase.AddRecord(Item(5), Level(25), 508, 1977);
            LibrariesCacheData cache = Load();
            SemanticGraphVertex direct = cache.GetOntologyTool(1u), reverse = cache.GetOntologyTool(5u), both = cache.GetOntologyTool(6u);

            Assert.Same(direct.BaseSeroid, direct.LeftLib);
            Assert.Same(direct.KeySeroid, direct.RightLib);
            Assert.Same(direct.LeftVertex, direct.LeftLevel);
            Assert.Same(direct.RightVertex, direct.RightLevel);
            // The concept-level index follows LeftLevel, so the root is listed under 10 and not
            // under its right level 20.
            Assert.Equal(new[] { direct }, cache.GetOntologyToolsByConceptLevel(10));
            Assert.Null(cache.GetOntologyToolsByConceptLevel(20));

            // Edge type 1 swaps both pairs, so item 5 is listed under its right vertex 23, not its
            // left level 13.
            Assert.Same(reverse.KeySeroid, reverse.LeftLib);
            Assert.Same(reverse.BaseSeroid, reverse.RightLib);
            Assert.Same(reverse.RightVertex, reverse.LeftLevel);
            Assert.Same(reverse.LeftVertex, reverse.RightLevel);
            Assert.Null(cache.GetOntologyToolsByConceptLevel(13));
            Assert.Equal(new[] { reverse }, cache.GetOntologyToolsByConceptLevel(23));
            // Without ValueA 1 the level-1977 record is not taken as a right vertex.
            Assert.False(reverse.RightVertex.ContainsKey(25));

            // Edge type 2 uses one map for both sides of each pair, holding key seroid 7 and right
            // vertex 24, so item 6 is listed under both 14 and 24.
            Assert.Same(both.LeftLib, both.RightLib);
            Assert.True(both.LeftLib.ContainsKey(7));
            Assert.Same(both.LeftLevel, both.RightLevel);
            Assert.True(both.LeftLevel.ContainsKey(24));
            Assert.Contains(both, cache.GetOntologyToolsByConceptLevel(14));
            Assert.Contains(both, cache.GetOntologyToolsByConceptLevel(24));
        }

        [Fact]
        public void AFailedPerConceptRequestFallsBackToTheLibraryWideRelations()
        {
            // This record from the rule to concept 4 is in place when Load runs; only requests
            // made after FailGraphRequests fail.
            _knowledgeBase.AddRecord(Rule, Concept(4), 505, 1051);
            LibrariesCacheData cache = Load();
            _knowledgeBase.FailGraphRequests("500", "down");

            // The per-concept request for concept 4 fails with code 500, so the test expects a
            // warning, GenericRelationsRule switched to Relations, and concept 4 placed on item 3
            // through the relations loaded with the library.
            List<SemanticGraphEdge> semanticGraph = Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(4, 30, 0.7, 1));

            Assert.Contains(_log.Warnings, w => w.EndsWith("down"));
            Assert.Equal(GenericRelationsType.Relations, cache.GenericRelationsRule);
            Assert.Equal(Item(3), semanticGraph[1].OnthologyId);
        }

        [Fact]
        public void LoadErrorsAreLogged()
        {
            LibrariesCacheData loaded = Load();
            _knowledgeBase.FailGraphRequests("500", "down");
            // A failed reload logs one error ending in the alert message and keeps the item data
            // loaded before.
            loaded.UpdateLibraries();
            Assert.EndsWith("down", Assert.Single(_log.Errors));
            Assert.Equal(101u, loaded.GetOntologyTool(1u).Beloid.Id);

            _log.Errors.Clear();
            // A first load with failing graph requests still gets the items, since GetBelList
            // ignores the alert, but no beloid.
            LibrariesCacheData cache = Load();
            Assert.Single(_log.Errors);
            Assert.Null(cache.GetOntologyTool(1u).Beloid);

            _log.Errors.Clear();
            // Item 7 names parent 8, which is never added; graph requests still fail, as
            // FailGraphRequests is never undone, and the load is expected to log one error.
            AddItem(7, 8, 10, 11, Level(20));
            Load();
            Assert.Single(_log.Errors);
        }

        [Fact]
        public void ValueConceptsAreSortedIntoAToDAndSetOnTheirEdge()
        {
            for (uint kind = 0; kind < 4; kind++)
                _knowledgeBase.AddRecord(Item(1), Concept(50 + kind), 600 + kind, 1990, (int)kind, 2);
            // A second ValueA-0 value, concept 54, with the lower Sort 1.
            _knowledgeBase.AddRecord(Item(1), Concept(54), 604, 1990, 0, 1);
            LibrariesCacheData cache = Load();

            // Concepts 50 to 54 fit no item, so only the root edge is built, carrying the root's
            // values.
            SemanticGraphEdge edge = Assert.Single(Construct(cache, Parsed(1, 20, 0.9, 0), Parsed(50, 30, 0.5, 1), Parsed(51, 30, 0.5, 2), Parsed(52, 30, 0.5, 3), Parsed(53, 30, 0.5, 4), Parsed(54, 30, 0.5, 5)));

            // Concept 54 with Sort 1 is expected in ValueA ahead of concept 50 with Sort 2, and 51
            // to 53 fill ValueB to ValueD.
            Assert.Equal(new uint[] { 54, 51, 52, 53 }, new[] { edge.ValueA, edge.ValueB, edge.ValueC, edge.ValueD }.Select(v => v.IdB));
        }

        [Fact]
        public void AtLayerZeroACoveredConceptReplacesAnEdgeOnlyWithAHigherChance()
        {
            LibrariesCacheData cache = Load();

            // Concept 1 covers words 0 and 1 with chance 0.5; concept 5 shares word 0 with only
            // 0.4 and is dropped, while concept 6 shares word 1 with 0.6 and takes the edge.
            SemanticGraphEdge edge = Assert.Single(Construct(cache, Parsed(1, 20, 0.5, 0, 1), Parsed(5, 20, 0.4, 0), Parsed(6, 20, 0.6, 1)));

            Assert.Equal(Concept(6), edge.IdB);
        }

        [Fact]
        public void AtTheChildLayerAConceptReplacesAnEdgeOnlyWithAHigherChanceThanThatEdge()
        {
            LibrariesCacheData cache = Load();

            // Concept 2 covers words 1 and 2 with 0.9; concept 5 shares word 1 with 0.5, so item
            // 2's edge keeps concept 2 although the root's own chance is only 0.1.
            Assert.Equal(Concept(2), Construct(cache, Parsed(1, 20, 0.1, 0), Parsed(2, 21, 0.9, 1, 2), Parsed(5, 21, 0.5, 1))[1].IdB);
            // Concept 6 shares word 1 with 0.95, above the edge's 0.9, and replaces it.
            Assert.Equal(Concept(6), Construct(cache, Parsed(1, 20, 0.1, 0), Parsed(2, 21, 0.9, 1, 2), Parsed(6, 21, 0.95, 1))[1].IdB);
        }
    }
}
