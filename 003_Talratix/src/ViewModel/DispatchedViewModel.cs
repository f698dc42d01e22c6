/*
 * Base for view models that hold an error summary and details for display and run their subclass's
 * initialization under an async lock, tracking whether it succeeded.
 */
using Talratix.Cloud;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
  abstract class DispatchedViewModel : BaseObservable
  {
    string errorSummary;
    string errorDetails;

    bool initialized;

    private readonly AsyncLock initLock = new AsyncLock();
    protected string DefaultErrorSummary { get; set; } = I18N.String(I18N.UtilGenericErrorSummary);

    public string ErrorSummary
    {
      get
      {
        return errorSummary;
      }

      set
      {
        errorSummary = value;
        // Within this class, only the summary setter raises HasError; changing ErrorDetails alone
        // does not.
        OnPropertyChanged("ErrorSummary");
        OnPropertyChanged("HasError");
      }
    }

    public string ErrorDetails
    {
      get
      {
        return errorDetails;
      }

      set
      {
        errorDetails = value;
        OnPropertyChanged(nameof(ErrorDetails));
      }
    }

    public bool Initialized
    {
      get
      {
        return initialized;
      }

      private set
      {
        initialized = value;
        OnPropertyChanged(nameof(Initialized));
      }
    }

    protected IDispatchedClient Client;

    public DispatchedViewModel(IDispatchedClient client)
    {
      Client = client;
    }

    protected abstract Task<bool> InitInternalAsync(CancellationToken cancellationToken);

    public async Task<bool> InitAsync(CancellationToken cancellationToken)
    {
      // Cleared before waiting on the lock, so Initialized reads false while a call is queued or
      // running; concurrent calls run one after another and the last to finish sets the flag.
      Initialized = false;
      using (AsyncLock.Releaser a = await initLock.LockAsync())
      {
        try
        {
            bool flag = await InitInternalAsync(cancellationToken);
            Initialized = flag;
            return flag;
        }
        catch (Exception exc)
        {
            // A throwing subclass init is logged and reported as false, leaving Initialized false.
            Util.LogEx(exc);
            DebugAlert.Fail("Initialization threw an exception");
            return false;
        }
      }
    }

    public void ClearError()
    {
      ErrorSummary = null;
      ErrorDetails = null;
    }

    protected void SetError(Exception ex)
    {
        // Util.ExtractError returns the summary and raw details, with DefaultErrorSummary passed
        // in as the default summary.
        var t = Util.ExtractError(ex, DefaultErrorSummary);
        string summary = t.Item1;
        string raw = t.Item2;
        ErrorSummary = summary;
        ErrorDetails = raw;
    }

    protected void SetError(string summary, Exception ex = null)
    {
      ErrorSummary = summary;
      // The caller's summary is kept and only the details come from the exception; without an
      // exception the details are cleared.
      if (ex != null)
      {
        var t = Util.ExtractError(ex, "");
        ErrorDetails = t.Item2;
      }
      else
        ErrorDetails = null;
    }
  }
}
