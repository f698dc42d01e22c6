/*
 * Builds an NsdDiscoverer on the app context for each requested service name.
 */
using Android.Net.Nsd;

class ResolverFactory : IServiceBrowserFactory
{
    public IServiceBrowser CreateBrowser(string serviceName)
    {
        return new NsdDiscoverer(AppHost.AppContext, serviceName);
    }
}
