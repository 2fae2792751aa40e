/*
 * Holds one named double value of the item whose 64-bit id is MasterId.
 */
namespace OntologyTool.Model.Models.Entities
{
    public class SatelliteDouble
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public ulong MasterId { get; set; }
        public string Field { get; set; }
        public double Value { get; set; }
    }
}
