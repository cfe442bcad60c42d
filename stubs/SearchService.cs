// Stand-in for the search service (CVInfoMgmtService) that answers SysaVan's search requests:
// it searches the index table of the database stand-in and answers with the hit count.
using System.Collections.Generic;
using System.Data;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using XmlManagedMsg;

namespace CVInfoMgmtService
{
    public interface ICVSearchSvc
    {
        string processMessage(string request);
    }

    public class CVSearchServiceFactory
    {
        public ICVSearchSvc searchServiceInstance()
        {
            return new CVSearchService();
        }
    }

    /// <summary>
    /// Answers a "Search.Search" GenericReq with a GenericResp holding a CVSearchResp. Offsets count
    /// from 0: an offset past the last hit, or a request without keyword, is an error.
    /// </summary>
    internal class CVSearchService : ICVSearchSvc
    {
        public string processMessage(string request)
        {
            GenericReq genericReq = new GenericReq();
            CVSearchReq searchReq = new CVSearchReq();
            if (XMLDecoder.ReadXml(request, genericReq) == null || genericReq.messageName != "Search.Search"
                || XMLDecoder.ReadXml(genericReq.genericReqObject, searchReq) == null)
            {
                return Failure("Not a search request");
            }
            List<DataRow> hits = IndexSearch.Find(searchReq);
            if (hits == null)
            {
                return Failure("The search request has no keyword");
            }
            long offset = searchReq.searchProcessingInfo == null ? 0 : searchReq.searchProcessingInfo.resultOffset;
            if (offset > 0 && offset >= hits.Count)
            {
                return Failure("Result offset " + offset + " is past the " + hits.Count + " hits");
            }
            CVSearchResp searchResp = new CVSearchResp();
            searchResp.proccessingInfo = new ProcessingInfo();
            searchResp.proccessingInfo.totalHits = hits.Count;
            GenericResp genericResp = new GenericResp();
            genericResp.genericRespObject = XMLEncoder.encode(searchResp);
            return XMLEncoder.encode(genericResp);
        }

        private static string Failure(string message)
        {
            GenericResp genericResp = new GenericResp();
            Error error = new Error();
            error.errLogMessage = message;
            genericResp.errList.Add(error);
            return XMLEncoder.encode(genericResp);
        }
    }
}
