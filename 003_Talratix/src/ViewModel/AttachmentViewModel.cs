/*
 * Wraps one Attachment model object in a view model and exposes it unchanged through a read-only
 * property.
 */
#nullable enable

using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class AttachmentViewModel : BaseViewModel
    {
        public Attachment Attachment { get; }

        public AttachmentViewModel(Attachment attachment)
        {
            Attachment = attachment;
        }
    }
}
