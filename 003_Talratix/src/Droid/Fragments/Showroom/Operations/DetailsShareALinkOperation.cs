/*
 * Share-link operation for a showroom item detail screen, tied to that item's view model.
 */
using Android.Content;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using DrawableToolbox;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
    internal class DetailsShareALinkOperation : ShareALinkOperation
    {
        private readonly ShowroomItemDetailViewModel _itemDetailViewModel;

        public DetailsShareALinkOperation(ShowroomItemDetailViewModel itemDetailViewModel)
        {
            _itemDetailViewModel = itemDetailViewModel;
        }

        public override string Name => I18N.String(I18N.CmmShareLink);

        /// <summary>
        /// Whether the operation is offered is left to the base IsExecutible check, run against the
        /// stored item view model.
        /// </summary>
        public override async Task<bool> CanExecute(Context context, CancellationToken ctoken)
        {
            return await IsExecutible(context, _itemDetailViewModel);
        }
    }
}
