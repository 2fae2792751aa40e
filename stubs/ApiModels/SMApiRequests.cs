// Stand-in for UMKBCoreAPI's graph and satellite requests: only the members OntologyTool.Core sets.
using System.Collections.Generic;

namespace UMKBCoreAPI.Models.API.Requests.SMApi
{
    public class RequestGraph
    {
        public HashSet<ushort> Levels { get; set; }
        public HashSet<ushort> Libs { get; set; }
        public HashSet<ulong> UlongIds { get; set; }
        /// <summary>
        /// A SMLite.Models.RouteDB value.
        /// </summary>
        public byte Route { get; set; }
        public int Deep { get; set; }
        /// <summary>
        /// A SMLite.Models.BinarizationDB value.
        /// </summary>
        public byte Binarization { get; set; }
    }

    public class RequestBoolean
    {
        public HashSet<ulong> UlongIds { get; set; }
    }

    public class RequestDouble
    {
        public HashSet<ulong> UlongIds { get; set; }
    }
}
