/*
 * Holds one named boolean value of the item whose 64-bit id is MasterId.
 */
namespace OntologyTool.Model.Models.Entities
{
    public class SatelliteBoolean
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public ulong MasterId { get; set; }
        public string Field { get; set; }
        public bool Value { get; set; }
    }
}
