/*
 * Variant of the bottom sheet menu that adds a title above the item list. It reuses the base
 * dialog's MenuAdapter, highlighting and click behaviour, and changes only the inflated layout.
 */
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Operations.Abstract;

namespace Talratix.Droid.Common
{
    internal class BottomSheetTitledMenuDialog : BottomSheetMenuDialog
    {
        private BottomSheetTitledMenuDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public BottomSheetTitledMenuDialog(Context context) : base(context) { }

        private BottomSheetTitledMenuDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener) { }

        public BottomSheetTitledMenuDialog(Context context, int theme) : base(context, theme) { }

        /// <summary>
        /// Chains to the base constructor that takes only a context, which inflates nothing, and
        /// then inflates its own layout. That layout has a title view, so the base list setup is
        /// not repeated.
        /// </summary>
        public BottomSheetTitledMenuDialog(Context context, string title, IList<BaseBottomSheetMenuOperation.BottomSheetItem> bottomSheetItems, CancellationToken ctoken, string highlightedOperationId = null) : base(context)
        {

            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.view_bottomsheet_with_title, null);
            var titleView = view.FindViewById<TextView>(Resource.Id.titleTextView);
            var listView = view.FindViewById<ListView>(Resource.Id.listView);

            titleView.Text = title;
            HighlightedOperationId = highlightedOperationId;
            listView.Adapter = new MenuAdapter(context, bottomSheetItems, this, ctoken);

            SetContentView(view);
        }
    }
}
