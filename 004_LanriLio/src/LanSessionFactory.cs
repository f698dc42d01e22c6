/// <summary>
/// Produces LanSession browsers that all share one WifiMulticastHolder, built once per factory with
/// "/books/". Each session acquires the holder as it starts and releases it once it has stopped.
/// </summary>
internal class LanSessionFactory : IServiceBrowserFactory
{
    private WifiMulticastHolder _multicastHolder;

    public LanSessionFactory() => this._multicastHolder = new WifiMulticastHolder("/books/");

    public IServiceBrowser CreateBrowser(string sessionId) => new LanSession(this._multicastHolder, sessionId);
}

internal class LanSession : ZeroconfDiscovery
{
    private WifiMulticastHolder _multicastHolder;

    public LanSession(WifiMulticastHolder multicastHolder, string id) : base(id)
    {
        this._multicastHolder = multicastHolder;
    }

    protected override void OnStarting()
    {
        base.OnStarting();
        // The acquire runs after the base start logic, and the release after the base stop logic,
        // so each started session pairs one Acquire with one Release.
        this._multicastHolder.Acquire(this);
    }

    protected override void OnStopped()
    {
        base.OnStopped();
        this._multicastHolder.Release(this);
    }
}

/// <summary>
/// Creates browsers without a multicast lock, unlike LanSessionFactory.
/// </summary>
internal class ZeroconfBrowserFactory : IServiceBrowserFactory
{
    public IServiceBrowser CreateBrowser(string sessionId) => new ZeroconfDiscovery(sessionId);
}
