/*
 * Injects simulated failures into API calls for debugging. Initialize builds one ApiFuncViewModel
 * per generated API method ending in WithHttpInfo and per SwitcherClient method marked LeafCall,
 * keyed by method name in funcDict and listed by name in FuncList. Attach installs this object as
 * the error injector of ApiClient and SwitcherClient, and Detach removes it. Each intercepted call
 * goes through InjectErrorAsync, which tries the per-API setting first, then the global one, and
 * can switch failures off after the first hit. Initialize should run before Attach, or every
 * lookup misses and only global failures can fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;
using RestSharp;
using Serilog;

namespace Talratix.ViewModel
{
    class DebugViewModel : BaseDebugViewModel, IErrorInjector
    {
        public bool UseGlobalFailures
        {
            get { return useGlobalFailures; }
            set { useGlobalFailures = value; OnPropertyChanged("UseGlobalFailures"); }
        }
        public bool DisableOnFirstFail
        {
            get { return disableOnFirstFail; }
            set { disableOnFirstFail = value; OnPropertyChanged("DisableOnFirstFail"); }
        }
        public List<ApiFuncViewModel> FuncList { get; private set; } = new List<ApiFuncViewModel>();

        private bool useGlobalFailures = false;
        private bool disableOnFirstFail = false;
        private Dictionary<string, ApiFuncViewModel> funcDict = new Dictionary<string, ApiFuncViewModel>();
        private bool initialized = false;

        private MarshalPropertyChange marshalPropertyChange;

        public DebugViewModel(MarshalPropertyChange marshalPropertyChange)
        {
            this.marshalPropertyChange = marshalPropertyChange;
        }

        /// <summary>
        /// Runs once; later calls return at once because initialized is set at the end. Method
        /// names are the keys, so overloads or equal names in two API classes share one entry, and
        /// a repeat is logged instead of added.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
                return;

            //get list of APIs
            var apiTypes = GetType().GetTypeInfo().Assembly
            .GetTypes()
            .Where(t => string.Equals(t.Namespace, "Talratix.SwaggerV2.Api", StringComparison.Ordinal)).ToArray();

            foreach (var t in apiTypes)
            {
                if (t.GetTypeInfo().IsClass)
                {
                    var methodInfos = t.GetMethods();
                    foreach (var methodInfo in methodInfos)
                    {
                        if (methodInfo.Name.EndsWith("WithHttpInfo"))
                        {
                            if (!funcDict.ContainsKey(methodInfo.Name))
                            {
                                ApiFuncViewModel viewModel = new ApiFuncViewModel(methodInfo.Name);
                                funcDict.Add(methodInfo.Name, viewModel);
                                FuncList.Add(viewModel);
                            }
                            else
                            {
                                Log.Error("Error injection API already exists: " + methodInfo.Name);
                            }
                        }
                    }
                }
            }

            // Non-public instance methods count too, as long as they carry LeafCallAttribute.
            foreach (var switcherMethod in typeof(SwitcherClient).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (switcherMethod.GetCustomAttributes(typeof(LeafCallAttribute)).Count() > 0)
                {
                    ApiFuncViewModel viewModel = new ApiFuncViewModel(switcherMethod.Name);
                    funcDict.Add(switcherMethod.Name, viewModel);
                    FuncList.Add(viewModel);
                }
            }

            //sort API list
            FuncList.Sort(delegate (ApiFuncViewModel x, ApiFuncViewModel y)
            {
                // Culture-aware name comparison; only the displayed list is sorted, since funcDict
                // is looked up by key.
                return string.Compare(x.Name, y.Name);
            });

            initialized = true;
        }

        public void Attach()
        {
            ApiClient.ErrorInjector = this;
            SwitcherClient.ErrorInjector = this;
        }

        public void Detach()
        {
            ApiClient.ErrorInjector = null;
            SwitcherClient.ErrorInjector = null;
        }

        /// <summary>
        /// Returns null when no error is injected. CallCount grows only while FailuresEnabled is
        /// on. A per-API result wins; the global generator is asked only when that gives null and
        /// UseGlobalFailures is set, e.g. with both enabled and the API's own setting returning
        /// null, GenerateError decides.
        /// </summary>
        public async Task<IRestResponse> InjectErrorAsync(string apiName, RestRequest req, CancellationToken token)
        {
            IRestResponse response = null;
            if (FailuresEnabled)
            {
                CallCount++;

                if (funcDict.ContainsKey(apiName))
                {
                    ApiFuncViewModel v = funcDict[apiName];
                    response = v.InjectError(apiName, req, token);
                }

                if (response == null && UseGlobalFailures)
                    response = GenerateError(req, token);
            }

            // FailuresEnabled is turned off through marshalPropertyChange, and this is awaited
            // before the failed response is returned.
            if (response != null && DisableOnFirstFail)
                await marshalPropertyChange(() => FailuresEnabled = false);

            return response;
        }

        public void ResetApis()
        {
            foreach (var vm in FuncList)
            {
                vm.Reset();
            }
        }

        /// <summary>
        /// Clears the global CallCount and every API's own counter.
        /// </summary>
        public void ResetFrequencyCounters()
        {
            CallCount = 0;
            foreach (var vm in FuncList)
            {
                vm.CallCount = 0;
            }
        }
    }
}
