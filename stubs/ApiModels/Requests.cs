// Stand-in for UMKBCoreAPI's concept request: only the members OntologyTool.Core sets.
namespace UMKBCoreAPI.Models.API.Requests
{
    public class RequestConcept
    {
        public ushort Lib { get; set; }
    }
}
