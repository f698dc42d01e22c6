using System.Threading;
using System.Threading.Tasks;
using RestSharp;

namespace Talratix.SwaggerV2.Client
{
    /// <summary>
    /// Debug hook asked before each cloud call; a non-null response replaces the server's.
    /// </summary>
    internal interface IErrorInjector
    {
        Task<IRestResponse> InjectErrorAsync(string apiName, RestRequest req, CancellationToken token);
    }
}
