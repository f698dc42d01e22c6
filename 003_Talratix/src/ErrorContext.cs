namespace Talratix
{
    /// <summary>
    /// The last error of a view model: a summary for the user and details for the log.
    /// </summary>
    internal class ErrorContext : BaseObservable
    {
        public string Summary { get; private set; }
        public string Details { get; private set; }

        public void Set(string summary, string details)
        {
            Summary = summary;
            Details = details;
        }

        public void Set(string summary, System.Exception ex)
        {
            Set(summary, ex?.ToString());
        }

        public void Clear()
        {
            Summary = null;
            Details = null;
        }
    }
}
