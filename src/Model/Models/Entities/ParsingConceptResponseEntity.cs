using System.Collections.Generic;

namespace OntologyTool.Model.Models.Entities
{
    /// <summary>
    /// A concept found in a text. Namberword holds the positions of the words it covers.
    /// </summary>
    public class ParsingConceptResponseEntity
    {
        public ulong IdConcept { get; set; }
        public ulong IdLevel { get; set; }
        public string NameConcept { get; set; }
        public string Val { get; set; }
        public HashSet<int> Namberword { get; set; } = new HashSet<int>();
        public double Chance { get; set; }
        public bool Used { get; set; }
        public bool IsValueConcept { get; set; }
    }
}
