/*
 * Base for dialog fragments that gives subclasses a cancellation token and a binding list, both
 * tied to the lifetime of the dialog's view.
 */
using System.Collections.Generic;
using System.Threading;
using Android.Support.V4.App;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Dialog.Abstract
{
    internal class BaseDialogFragment : DialogFragment
    {
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

        protected List<Binding> Bindings = new List<Binding>();

        public override void OnDestroyView()
        {
            // Cancels work tied to the old view, then swaps in a fresh source so a recreated view
            // gets an uncancelled token.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            // Detaches every binding registered by a subclass and empties the list before the view
            // goes away.
            BindingHelpers.DetatchAndClear(Bindings);
            base.OnDestroyView();
        }

        /// <summary>
        /// The finalizer disposes whichever source is current at that time.
        /// </summary>
        ~BaseDialogFragment()
        {
            _cancellationTokenSource.Dispose();
        }
    }
}
