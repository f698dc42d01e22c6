namespace Talratix
{
    /// <summary>
    /// Outcome of an async view-model action: success, error or cancel, with an error summary
    /// for the user.
    /// </summary>
    public class AsyncResult
    {
        public enum Status
        {
            Success,
            Error,
            Cancel,
        }

        private readonly Status status;

        public bool Success => status == Status.Success;
        public bool Canceled => status == Status.Cancel;
        public string ErrorSummary { get; }

        public AsyncResult(Status status, string info = "")
        {
            this.status = status;
            ErrorSummary = info;
        }

        public AsyncResult(bool succeeded, string info = "")
            : this(succeeded ? Status.Success : Status.Error, info)
        {
        }
    }
}
