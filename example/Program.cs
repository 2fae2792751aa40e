/*
 * Builds a small ontology in the in-memory knowledge base, loads it through LibrariesCacheData and
 * prints what each lookup gives back. Main first adds concepts of library 913 and graph records
 * between 64-bit ids, then builds the cache and calls UpdateLibraries before any lookup. It then
 * looks items up by id, by seroid Ids and by concept level, and lists the context links. Next it
 * builds a semantic graph from four parsed concepts, starting at a level-10 point, and last it
 * clears the per-concept generic relations.
 */
using KnowledgeBase;
using OntologyTool.Core.Interfaces;
using OntologyTool.Core.LibrariesCache;
using OntologyTool.Model.Models.Entities;
using SMLite.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Models.API.Responses.Fields;

namespace Example
{
    /// <summary>
    /// This plays the library's caller: it fills the knowledge-base stand-in with a small ontology,
    /// hands it to LibrariesCacheData and prints what each job gives back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Writes every log call to the console with its kind as a prefix; the exception overloads
        /// print the exception's Message, after the given message where there is one.
        /// </summary>
        private class ConsoleLogTransmitter : ILogTransmitter
        {
            public void SendMessage(string message) => Console.WriteLine("message: " + message);
            public void SendWarning(string message) => Console.WriteLine("warning: " + message);
            public void SendError(string message) => Console.WriteLine("error: " + message);
            public void SendError(Exception exception) => Console.WriteLine("error: " + exception.Message);
            public void SendError(Exception exception, string message) => Console.WriteLine("error: " + message + ": " + exception.Message);
        }

        /// <summary>
        /// Builds the 64-bit ids of items (library 913), levels (911) and concepts (100), with the
        /// library in the upper 32 bits and the id in the lower, so Item(2) is (913 &lt;&lt; 32) |
        /// 2.
        /// </summary>
        private static ulong Item(uint id) => LibId.GetULongId(913, id);
        private static ulong Level(uint id) => LibId.GetULongId(911, id);
        private static ulong Concept(uint id) => LibId.GetULongId(100, id);
        /// <summary>
        /// The cast to uint keeps the lower 32 bits, so Item(2) prints as 913:2.
        /// </summary>
        private static string Name(ulong ulongId) => $"{LibId.ExtractLibFromULongId(ulongId)}:{(uint)ulongId}";

        public static void Main()
        {
            // Every request is answered from its lists at call time, so records added after
            // UpdateLibraries would reach only later requests.
            KnowledgeBaseTransmitter knowledgeBase = new KnowledgeBaseTransmitter();

            // A root (1) with two children (2, 3) and a grandchild (4) under 2.
            knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 1 });
            // Items 2 and 3 name 1 as parent; item 1 has no ParentId, which marks a root.
            knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 2, ParentId = 1 });
            knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 3, ParentId = 1 });
            knowledgeBase.AddConcept(913, new FieldsConceptDB { Id = 4, ParentId = 2 });

            // The root: its edges get level 11 and sit on the start point's level 10; concepts of
            // level 20 fit its right side; concept 50 is one of its values.
            knowledgeBase.AddRecord(Item(1), LibId.GetULongId(910, 1), 101, 1974);
            // The level-1975 record carries ValueA 0; in the tests that value gives the direct
            // orientation, where LeftLib and RightLib are the base and key seroid maps.
            knowledgeBase.AddRecord(Item(1), Level(11), 102, 1975, 0);
            // The 1972 and 1973 records are the base and key seroids whose Ids, 103 and 104, the
            // lookup below pairs with beloid 101.
            knowledgeBase.AddRecord(Item(1), LibId.GetULongId(914, 5), 103, 1972);
            knowledgeBase.AddRecord(Item(1), LibId.GetULongId(914, 6), 104, 1973);
            // Left level 10, the same Level as the start point passed to ConstructSemanticGraph.
            knowledgeBase.AddRecord(Item(1), Level(10), 105, 1976);
            // ValueA 1 matters: in the tests a level-1977 record without it does not enter
            // RightVertex.
            knowledgeBase.AddRecord(Item(1), Level(20), 106, 1977, 1);
            // A value edge with ValueA 0, which ConstructValueParams sorts into the item's ValueA
            // map.
            knowledgeBase.AddRecord(Item(1), Concept(50), 107, 1990, 0);
            // Child 2 takes concepts of level 21 and has a context link to concept 2.
            knowledgeBase.AddRecord(Item(2), LibId.GetULongId(910, 2), 111, 1974);
            knowledgeBase.AddRecord(Item(2), Level(12), 112, 1975, 0);
            // Items 2 and 3 both sit on left level 11, so the lookup by concept level 11 lists
            // them both.
            knowledgeBase.AddRecord(Item(2), Level(11), 113, 1976);
            knowledgeBase.AddRecord(Item(2), Level(21), 114, 1977, 1);
            // Level-1969 record from item 2 to concept 2; it appears below as the context link
            // keyed by concept 2, with item 2 as its source.
            knowledgeBase.AddRecord(Item(2), Concept(2), 115, 1969);
            // Child 3 takes concepts that reach the generic rule 912:1; concept 3 reaches it
            // through a level-1051 relation.
            knowledgeBase.AddRecord(Item(3), LibId.GetULongId(910, 3), 121, 1974);
            knowledgeBase.AddRecord(Item(3), Level(12), 122, 1975, 0);
            knowledgeBase.AddRecord(Item(3), Level(11), 123, 1976);
            // Item 3's right side is the generic rule 912:1 instead of a level.
            knowledgeBase.AddRecord(Item(3), LibId.GetULongId(912, 1), 124, 1977, 1);
            // GetSemantic follows records from UlongIdA to UlongIdB, so a request starting at
            // concept 3 reaches the rule.
            knowledgeBase.AddRecord(Concept(3), LibId.GetULongId(912, 1), 125, 1051);
            // Item 4 has no level-1975 or level-1977 record, so nothing gives it an edge level or
            // a right vertex.
            knowledgeBase.AddRecord(Item(4), LibId.GetULongId(910, 4), 131, 1974);
            knowledgeBase.AddRecord(Item(4), Level(12), 132, 1976);

            // Both satellites name Item(1) as MasterId, which is how the satellite requests find
            // them.
            knowledgeBase.AddBoolean(new FieldsBooleanDB { Lib = 915, Id = 1, MasterId = Item(1), Field = "Abstract", Value = true });
            knowledgeBase.AddDouble(new FieldsDoubleDB { Lib = 916, Id = 1, MasterId = Item(1), Field = "Weight", Value = 0.75 });

            LibrariesCacheData cache = new LibrariesCacheData(knowledgeBase, new ConsoleLogTransmitter());
            cache.UpdateLibraries();
            // True here, as this is the first cache Main creates; the tests show a second cache
            // leaves Instance on the first.
            Console.WriteLine("Instance is the loaded cache: " + (LibrariesCacheData.Instance == cache));

            // The uint overload takes the id within library 913; the ulong overload below takes
            // the full 64-bit id.
            SemanticGraphVertex root = cache.GetOntologyTool(1u);
            Console.WriteLine($"Item 1: beloid {root.Beloid.Id}, satellites "
                + string.Join(", ", root.SatelliteBoolean.Values.Select(s => $"{s.Field}={s.Value}"))
                + ", " + string.Join(", ", root.SatelliteDouble.Values.Select(s => $"{s.Field}={s.Value}")));
            // Item 99 was never added, so the lookup gives null.
            Console.WriteLine("Item 99: " + (cache.GetOntologyTool(Item(99)) == null ? "not in the library" : "found"));
            // Ids 101, 103 and 104 are those of item 1's level-1974, 1972 and 1973 records.
            Console.WriteLine("Item by beloid 101, base seroid 103, key seroid 104: " + cache.GetOntologyTool(101u, 103u, 104u).Id);
            Console.WriteLine("Items of concept level 11: " + string.Join(", ", cache.GetOntologyToolsByConceptLevel(11).Select(v => v.Id)));
            // Each entry maps a target to the items linking to it; here concept 2 maps to item 2,
            // printed as 100:2 from 913:2.
            foreach (var link in cache.ContextConnection)
                Console.WriteLine($"Context link to {Name(link.Key)}: from {string.Join(", ", link.Value.Select(Name))}");

            // Word positions 0 to 3 do not overlap, so no concept competes with another for a
            // word; levels 20 and 21 fit the right sides of items 1 and 2, alloy reaches item 3
            // through the rule, and hot is the root's value concept 50.
            List<ParsingConceptResponseEntity> concepts = new List<ParsingConceptResponseEntity>
            {
                new ParsingConceptResponseEntity { IdConcept = Concept(1), IdLevel = 20, NameConcept = "steel", Namberword = new HashSet<int> { 0 }, Chance = 0.9 },
                new ParsingConceptResponseEntity { IdConcept = Concept(2), IdLevel = 21, NameConcept = "pipe", Namberword = new HashSet<int> { 1 }, Chance = 0.8 },
                new ParsingConceptResponseEntity { IdConcept = Concept(3), IdLevel = 30, NameConcept = "alloy", Namberword = new HashSet<int> { 2 }, Chance = 0.7 },
                new ParsingConceptResponseEntity { IdConcept = Concept(50), IdLevel = 30, NameConcept = "hot", Val = "hot", Namberword = new HashSet<int> { 3 }, Chance = 0.6 },
            };
            List<SemanticGraphEdge> semanticGraph = new List<SemanticGraphEdge>();
            HashSet<ulong> ontologyTools = new HashSet<ulong> { Item(1) };
            // Both collections are passed by ref and filled in place; the start point's Level 10
            // matches the root's left level, and ontologyTools seeds the build with the root
            // alone.
            cache.ConstructSemanticGraph(concepts, ref semanticGraph, new SemanticGraphEdge { Lib = 910, Id = 0, Level = 10 }, ref ontologyTools);
            // Layer-0 edges hang from the start point, whose 64-bit id prints as 910:0; later
            // layers print the Id of their parent edge.
            foreach (SemanticGraphEdge edge in semanticGraph)
                Console.WriteLine($"Edge {edge.Id}: layer {edge.Layer}, item {(uint)edge.OnthologyId}, concept {edge.NameConcept}, "
                    + (edge.Layer == 0 ? "from start point " + Name(edge.IdA) : "under edge " + edge.IdA)
                    + (edge.ValueA == null ? "" : $", value A {edge.ValueA.IdB}"));
            // Read after ConstructSemanticGraph worked on these same entries, so any
            // IsValueConcept flag it set shows here.
            Console.WriteLine("Value concepts: " + string.Join(", ", concepts.Where(c => c.IsValueConcept).Select(c => c.NameConcept)));

            // As the tests show, after this the next build asks the knowledge base for each
            // concept's generic relations again.
            cache.DeleteGenericRelations();
            Console.WriteLine("Per-concept generic relations cleared");
        }
    }
}
