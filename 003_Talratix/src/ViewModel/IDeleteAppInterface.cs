using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// An app view model that the remove-app flow can delete: a published studio app must be
    /// unpublished first, anything else is confirmed and deleted.
    /// </summary>
    interface IDeleteAppInterface
    {
        bool IsStudioDefAndPublished { get; }
        string UnpublishDialogTitle { get; }
        string UnpublishDialogMessage { get; }
        string DeleteDialogTitle { get; }
        string DeleteDialogMessage { get; }

        Task<AsyncResult> DeleteAppAsync(CancellationToken ctoken, bool useDefaultErrorHandler = true);
    }
}
