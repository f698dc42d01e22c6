using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// A view model whose content (a showroom item or a post) the user can flag.
    /// </summary>
    interface IContentReporter
    {
        string ContentReportErrorMessage { get; }

        ContentReportViewModel GenerateContentReportViewModel();
        Task<bool> ReportContentAsync(ContentReportViewModel reportVm, CancellationToken ctoken);
    }
}
