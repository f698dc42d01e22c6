/*
 * Builds and holds the app's client-side services: the data models, the REST Client, the
 * SwitcherClient session proxy and the local bridge. InitializeAsync runs first. It creates the
 * data models, asks the subclass to prepare the bridge, and then either restores a stored session
 * through AutoLoginAsync or creates a client for the login screens. After login,
 * HandleLoginSuccess connects the session proxy and starts the bridge in the background.
 * LogoutAsync undoes this, clears storage and restarts the app. Subclasses provide the platform
 * parts: bridge preparation, the session proxy connection and the bridge observers.
 */
using Android.App;
using Android.Content;
using Talratix.Cloud;
using Talratix.Manager;
using Nito.AsyncEx;
using Serilog;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Talratix.VideoUpload;

namespace Talratix
{
  internal abstract class InitManager
  {
    private const int BRIDGE_MAX_INITIALIZATION_RETRIES = 3;
    private const int BRIDGE_RETRY_WAIT_TIME_MS = 1000;
    private const int LOGOUT_DELAY_MS = 1000;

    public Client Client { get; protected set; }

    public DataModel DataModel { get; protected set; }

    public DataModelLocal LocalDataModel { get; protected set; }

    public IMessageBus MessageBus { get; protected set; }

    public LocalStorage LocalStorage { get; protected set; }

    public SwitcherClient AsyncClient { get; protected set; }

    public IManagerModel ManagerModel { get; protected set; }

    public LocalBridge LocalBridge { get; protected set; }

    public NewUserMessageController NumController { get; protected set; }

    public VideoUploadPool UploadPool { get; protected set; }

    public CancellationTokenSource LogoutSource { get; protected set; }

    /// <summary>
    /// Once logout disposes and nulls LogoutSource, callers get CancellationToken.None, which never
    /// cancels.
    /// </summary>
    public CancellationToken LogoutToken { get { return LogoutSource?.Token ?? CancellationToken.None; } }

    public BridgeAsyncConnection BridgeConnector { get; protected set; }

    /// <summary>
    /// The no-wait lock serialises each check-then-start attempt, and this lock serialises the
    /// connect sequence. Concurrent starts therefore queue instead of launching the bridge twice.
    /// </summary>
    private readonly AsyncLock _initBridgeLock = new AsyncLock();
    private readonly AsyncLock _initBridgeNoWaitLock = new AsyncLock();

    protected InitManager(IPlatformApp app)
    {
      PlatformApp = app;
      LogoutSource = new CancellationTokenSource();
      NumController = new NewUserMessageController();
      // SwitcherClient gets three callbacks from this class: one to build a session proxy
      // connection, one to hint the bridge to reconnect, and one to fetch the remote bridge
      // connection.
      AsyncClient = new SwitcherClient(CreateSessionProxyConnectionAsync,
        HintBridgeToReconnectAsync,
        GetRemoteBridgeConnection);
    }

    public async Task InitializeAsync(CancellationToken ctoken)
    {
      LocalDataModel = new DataModelLocal();
      DataModel = new DataModel(LocalDataModel);

      if (!await PrepareBridgeStartAsync(ctoken))
      {
        throw new Exception("InitManager: Could not prepare bridge start");
      }

      // The REST client: restored from the stored session, or fresh for the login screens.
      if (AppContext.LocalAccountExists)
        await AutoLoginAsync();
      else
        CreateNewClient();
    }

    public async Task AutoLoginAsync()
    {
      var token = LocalStorage.GetString("ACCESS_TOKEN");
      var pfxBytes = LocalStorage.GetBytes("SESSION_PFX_BYTES");
      // The stored certificate bytes are decoded as UTF-8 text, and missing bytes become an empty
      // string.
      var sessionPfx = (pfxBytes != null ? Encoding.UTF8.GetString(pfxBytes) : "");
      var sessionChain = LocalStorage.GetString("SESSION_CRT_CHAIN");
      var sessionId = LocalStorage.GetLong("SESSION_ID");

      string centralUri;
      if (AppContext.UseDebugLogin)
      {
        var debugHost = await AppContext.LoadDebugHostUriAsync();
        // Debug login prefers a stored debug host and falls back to the default central URI.
        centralUri = debugHost ?? ClientDefaults.InitialCentralUri;
      }
      else
      {
        centralUri = ClientDefaults.InitialCentralUri;
      }

      var email = LocalStorage.GetString("USER_EMAIL");
      var username = LocalStorage.GetString("USERNAME");
      Log.Debug("Auto login to: " + centralUri + ", by email: " + email);
      CreateClient(new Uri(centralUri));
      Client.SetAuthToken(token);
      // Loads the stored session into the local model before HandleLoginSuccess reads it through
      // AppContext.
      LocalDataModel.ActionLoginOk(username, email, token, sessionId, sessionPfx, sessionChain);
      HandleLoginSuccess();
    }

    public void HandleLoginSuccess()
    {
      LocalDataModel.Session.Invalid = false;

      // Crash reports then carry the username and session id as the user id, and the email as the
      // contact.
      HockeyApp.SetUserContactInfo(string.Format("username:{0}, sessionId:{1}",
        AppContext.CurrentUserUsername,
        AppContext.CurrentSessionId),
        AppContext.CurrentUserEmail);

      // Passes false because the bridge is started just below, which avoids a second start
      // request.
      RestoreClients(connectLocalBridge: false);

      Message.LoginSuccessfulMessage.Send();

      // Start this without blocking
      InitializeDalvadexBridgeIfEnabledAsyncNoWait(LogoutToken);
    }

    public async Task LogoutAsync()
    {
      try
      {
        var broker = new DataBroker();
        if (UploadPool != null)
        {
          UploadPool.CancelAllUploads();
        }
        // Cancels uploads and fetches, then waits one second before clearing CancelAll so the
        // session invalidation below can run. CancelAll is set again near the end.
        CloudBrokerPool.CancelAll = true;
        CloudBrokerPool.CancelFetches();

        await Task.Delay(LOGOUT_DELAY_MS);

        CloudBrokerPool.CancelAll = false;
        await LocalStorage.ClearStoredData();
        DetachBridgeConnectionObservers();

        if (AppContext.UserLoggedIn)
        {
          // Only a logged-in user is logged out of the bridge and has the server session
          // invalidated.
          await LocalBridge.LogoutAsync(CancellationToken.None);

          await broker.InvalidateSessionAsync(AppContext.CurrentSessionId, (DataErrorArgs args) =>
          {
            Util.LogEx(args.Ex);
            return true;
          }, CancellationToken.None);
        }

        await LocalBridge.RestartBridgeAsync();
        CloudBrokerPool.CancelAll = true;
        LogoutSource?.Cancel();
        TearDownClients();
        LocalDataModel?.TearDown();
        LogoutSource?.Dispose();
        LogoutSource = null;
      }
      catch (Exception tx)
      {
        Util.LogEx(tx);
      }
      finally
      {
        // Runs even when a step above threw. It wipes local storage except for the stored email,
        // then reports logout and restarts the app.
        var local = LocalStorage;
        if (local != null)
        {
          var email = local.GetString("USER_EMAIL");
          local.ClearAll();

          if (!string.IsNullOrWhiteSpace(email))
          {
            local.PutString("USER_EMAIL", email);
          }
        }

        LocalDataModel.ActionLogoutOk();
        Message.LoggedOutMessage.Send();
        await PlatformApp.RestartUserAppOnlyAsync();
      }
    }

    public void CreateNewClient()
    {
      Uri centralUri;
      // The default central URI must parse as absolute, otherwise an exception is thrown.
      if (!Uri.TryCreate(ClientDefaults.InitialCentralUri, UriKind.Absolute, out centralUri))
        throw new Exception("Client URI creation failed: " + ClientDefaults.InitialCentralUri);

      CreateClient(centralUri);
    }

    public void RestoreClients(bool connectLocalBridge)
    {

      if (AppContext.UserLoggedIn)
      {
        // The session proxy connects only for a logged-in user, and the task is not awaited.
        AsyncClient.ConnectSessionProxyAsync().FireAndForget();
      }

      if (connectLocalBridge)
      {
        InitializeDalvadexBridgeIfEnabledAsyncNoWait(LogoutToken);
      }
    }

    public void DisconnectClients()
    {
      // Unlike TearDownClients, this keeps the AsyncClient instance instead of disposing it.
      AsyncClient?.Disconnect();
      LocalBridge.TearDown();
      ManagerModel.TearDownAsync().FireAndForget();
    }

    public virtual void TearDownClients()
    {
      DetachBridgeConnectionObservers();

      // The client is disposed and set to null, so the null-conditional callers elsewhere skip it
      // afterwards.
      if (AsyncClient != null)
      {
        AsyncClient.Disconnect();
        AsyncClient.CancelAll = true;
        AsyncClient.Dispose();
        AsyncClient = null;
      }

      CloudBrokerPool.CancelFetches();
      LocalBridge.TearDown();
    }

    public async void InitializeDalvadexBridgeIfEnabledAsyncNoWait(CancellationToken ctoken)
    {
      using (await _initBridgeNoWaitLock.LockAsync())
      {
        // Asks the manager whether the bridge is enabled and starts it only if so.
        var enabled = await ManagerModel.GetBridgeEnableAsync(ctoken);
        if (enabled)
        {
          await InitializeDalvadexBridgeAsync(ctoken);
        }
      }
    }

    public async Task<bool> ShutdownBridgeAsync()
    {
      DetachBridgeConnectionObservers();

      return await LocalBridge.ShutdownBridgeAsync();
    }

    private async Task<bool> InitializeDalvadexBridgeAsync(CancellationToken ctoken)
    {
      using (await _initBridgeLock.LockAsync())
      {
        // When already connected, observers are detached and then attached again, so they end up
        // registered once.
        if (LocalBridge.Connected)
        {
          Log.Debug("UI Bridge: init abort because bridge is already connected (InitializeDalvadexBridgeAsync)");
          DetachBridgeConnectionObservers();
          AttachBridgeConnectionObservers();
          return true;
        }
        else
        {
          try
          {

            DetachBridgeConnectionObservers();
            AttachBridgeConnectionObservers();
            bool success;

            success = await ManagerModel.EnableBridgeAsync(true, ctoken);
            if (!success)
            {
              Log.Error("UI Bridge: BridgeManager failed to launch");
              return false;
            }

            // Makes up to three connect attempts. After each failure the bridge is torn down and
            // there is a 1000 ms wait, including after the last one. Three failures cost about
            // three seconds and return false, and a cancelled wait throws into the catch below,
            // which also returns false.
            var retries = BRIDGE_MAX_INITIALIZATION_RETRIES;
            do
            {
              success = await LocalBridge.ConnectAndInitializeAsync(ctoken);
              if (success) break;
              Log.Error($"UI Bridge: Failed to connect to bridge, retrying... {retries} retries left.");
              LocalBridge.TearDown();
              retries--;
              await Task.Delay(BRIDGE_RETRY_WAIT_TIME_MS, ctoken);
            } while (retries > 0);
            if (!success) Log.Error($"UI Bridge: Failed to connect to bridge, after {BRIDGE_MAX_INITIALIZATION_RETRIES} retries");
            return success;

          }
          catch (Exception ex)
          {
            Util.LogEx(ex);
            return false;
          }
        }
      }
    }

    protected abstract Task<bool> PrepareBridgeStartAsync(CancellationToken ctoken);

    // Create the session proxy connection AsyncConnection object, for use by SwitcherClient
    protected abstract AsyncConnection CreateSessionProxyConnection(string url, string token);

    // Attach events etc. to be notified about session proxy stuff
    protected abstract void AttachBridgeConnectionObservers();

    // Conterpart of attach, (cf. RAII)
    protected abstract void DetachBridgeConnectionObservers();

    protected IPlatformApp PlatformApp { get; }

    private void CreateClient(Uri centralUri)
    {
      LocalDataModel.ActionCentralUri(centralUri);
      // IP literals and single-label names such as localhost are used as the edge host directly.
      // Any other host h gets "edge." + h.
      if (IsDevHost(centralUri.Host))
      {
        LocalDataModel.ActionEdgeHost(centralUri.Host);
      }
      else
      {
        LocalDataModel.ActionEdgeHost("edge." + centralUri.Host);
      }

      Client = new Client(centralUri, PlatformApp.GetUserAgent());
    }

    private BridgeAsyncConnection GetRemoteBridgeConnection()
    {
      if (BridgeConnector == null)
      {
        DebugAlert.Fail("bridgeConnection is null!");
      }
      return BridgeConnector;
    }

    private async Task<AsyncConnection> CreateSessionProxyConnectionAsync(CancellationToken ctoken)
    {
      var broker = new DataBroker();
      var result = await broker.GetSessionEntryPointAsync((errorArgs) =>
      {
        Util.LogEx(errorArgs.Ex);
        return true;
      }, ctoken);

      // On failure null goes back to SwitcherClient. On success the entry point is converted with
      // Util.GetLocalUrl and paired with the current access token.
      if (result.Succeeded)
      {
        var token = LocalDataModel.Session.UserAccessToken;
        var remoteAddress = result.Data;
        return CreateSessionProxyConnection(Util.GetLocalUrl(remoteAddress), token);
      }

      return null;
    }

    /// <summary>
    /// If the connection is still open, ask the bridge to re-evaluate its connections.
    /// </summary>
    private async Task HintBridgeToReconnectAsync(CancellationToken ctoken)
    {
      // Does nothing when the bridge is not connected.
      if (LocalBridge.Connected)
      {
        await LocalBridge.HintBridgeToReconnectAsync(ctoken);
      }
    }

    private bool IsDevHost(string host)
    {
      switch (Uri.CheckHostName(host))
      {
        case UriHostNameType.IPv4:
        case UriHostNameType.IPv6:
          return true;

        case UriHostNameType.Dns:
          // A DNS name without a dot, such as localhost, counts as a development host, while any
          // dotted name does not.
          return host.IndexOf('.') == -1;
      }

      return false;
    }
  }
}
