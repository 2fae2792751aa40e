// Stand-in for the alert of UMKBCoreAPI's responses: only the members OntologyTool.Core reads.
namespace UMKBCoreAPI.Models
{
    /// <summary>
    /// The service's status of a response. Code "200" means success; any other code comes with a
    /// Message.
    /// </summary>
    public class Alert
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
