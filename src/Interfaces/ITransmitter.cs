/*
 * Contract for synchronous data retrieval: each of the four methods takes one typed request model
 * and returns its matching response model, covering concepts, graph semantics, and boolean and
 * double satellite data.
 */
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.API.Requests;
using UMKBCoreAPI.Models.API.Requests.SMApi;
using UMKBCoreAPI.Models.API.Responses;

namespace OntologyTool.Core.Interfaces
{
    public interface ITransmitter
    {
        ResponseConceptDictionaryDB GetBelList(RequestConcept request);

        ResponseGraphDictionaryNamesLevels GetSemantic(RequestGraph request);

        ResponseBooleanDictionaryListDB GetSatelliteBoolean(RequestBoolean request);

        ResponseDoubleDictionaryListDB GetSatelliteDouble(RequestDouble request);
    }
}
