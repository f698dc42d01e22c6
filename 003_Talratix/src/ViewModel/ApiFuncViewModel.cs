using System.Threading;
using RestSharp;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Failure settings of the debug error injector for one API method.
    /// </summary>
    class ApiFuncViewModel : BaseDebugViewModel
    {
        public string Name { get; }

        public ApiFuncViewModel(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns null while failures are disabled, which lets the call through; CallCount grows
        /// only for calls made while enabled, before GenerateError is asked for a response.
        /// </summary>
        public IRestResponse InjectError(string apiName, RestRequest req, CancellationToken token)
        {
            if (!FailuresEnabled)
                return null;
            CallCount++;
            return GenerateError(req, token);
        }

        public void Reset()
        {
            FailuresEnabled = false;
            CallCount = 0;
            FailEvery = 1;
            StatusCode = System.Net.HttpStatusCode.InternalServerError;
        }
    }
}
