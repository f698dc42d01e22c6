using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Failure settings of the debug error injector, for all calls (DebugViewModel) or one API
    /// (ApiFuncViewModel): when enabled, every FailEvery-th counted call gets an injected response
    /// with StatusCode in place of the real one.
    /// </summary>
    abstract class BaseDebugViewModel : BaseObservable
    {
        private bool failuresEnabled;
        private int callCount;
        private int failEvery = 1;
        private HttpStatusCode statusCode = HttpStatusCode.InternalServerError;

        public bool FailuresEnabled { get => failuresEnabled; set { failuresEnabled = value; OnPropertyChanged(); } }
        public int CallCount { get => callCount; set { callCount = value; OnPropertyChanged(); } }
        public int FailEvery { get => failEvery; set { failEvery = value; OnPropertyChanged(); } }
        public HttpStatusCode StatusCode { get => statusCode; set { statusCode = value; OnPropertyChanged(); } }

        /// <summary>
        /// The injected response for the current CallCount, or null to let the call through.
        /// </summary>
        protected IRestResponse GenerateError(RestRequest req, CancellationToken token)
        {
            if (FailEvery <= 0 || CallCount % FailEvery != 0)
                return null;
            return new RestResponse
            {
                Request = req,
                ResponseStatus = ResponseStatus.Completed,
                StatusCode = StatusCode,
                Content = new JObject { ["name"] = "InjectedError" }.ToString()
            };
        }
    }
}
