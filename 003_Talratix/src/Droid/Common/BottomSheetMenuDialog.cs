/*
 * Shows a bottom sheet listing menu items, where each row shows an item's title and runs that
 * item's operation when tapped. The constructor that takes the items inflates a list layout and
 * attaches a MenuAdapter. For each row, the adapter creates a click listener that holds the item,
 * the dialog and the cancellation token. Tapping a row calls the item's Execute with the context
 * and token, then dismisses the host dialog. HighlightedOperationId is read each time a row is
 * bound, so the row whose Id matches it is drawn white and all others gray.
 */
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Operations.Abstract;

namespace Talratix.Droid.Common
{
    internal class BottomSheetMenuDialog : BottomSheetDialog
    {
        /// <summary>
        /// Compared by equality with each item's Id; when null, only items whose Id is also null
        /// are highlighted.
        /// </summary>
        internal string HighlightedOperationId;

        protected BottomSheetMenuDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public BottomSheetMenuDialog(Context context) : base(context) { }

        protected BottomSheetMenuDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener) { }

        public BottomSheetMenuDialog(Context context, int theme) : base(context, theme) { }

        /// <summary>
        /// The shorter constructors set up no content view; only this one and the titled subclass
        /// inflate the list and attach the adapter.
        /// </summary>
        public BottomSheetMenuDialog(Context context, IList<BaseBottomSheetMenuOperation.BottomSheetItem> bottomSheetItems, CancellationToken ctoken, string highlightedOperationId = null) : base(context)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.view_bottomsheet, null);
            var listView = view.FindViewById<ListView>(Resource.Id.listView);
            HighlightedOperationId = highlightedOperationId;
            listView.Adapter = new MenuAdapter(context, bottomSheetItems, this, ctoken);

            SetContentView(view);
        }

        /// <summary>
        /// Protected so the titled subclass can reuse it; the layout resource passed to the base is
        /// 0 because GetView inflates its own row layout.
        /// </summary>
        protected class MenuAdapter : ArrayAdapter<BaseBottomSheetMenuOperation.BottomSheetItem>
        {
            private readonly BottomSheetMenuDialog _hostBottomSheetMenuDialog;
            private readonly CancellationToken _cancellationToken;

            public MenuAdapter(Context context, IList<BaseBottomSheetMenuOperation.BottomSheetItem> items, BottomSheetMenuDialog hostDialog, CancellationToken cancellationToken) : base(context, 0, items)
            {
                _hostBottomSheetMenuDialog = hostDialog;
                _cancellationToken = cancellationToken;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = GetItem(position);

                // Recycled rows keep their old listener and color, so both are set again below for
                // the current item on every bind.
                if (convertView == null)
                {
                    convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.list_item_bottomsheet, parent, false);
                }

                var text = convertView.FindViewById<TextView>(Resource.Id.list_item_text);
                text.Text = item.Title;
                text.SetOnClickListener(new BottomSheetItemClickListener(Context, item, _hostBottomSheetMenuDialog, _cancellationToken));
                text.SetTextColor(item.Id == _hostBottomSheetMenuDialog.HighlightedOperationId ? Context.GetColorStateList(Resource.Color.white) : Context.GetColorStateList(Resource.Color.gray4));

                return convertView;
            }
        }

        protected class BottomSheetItemClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Context _context;
            private readonly BaseBottomSheetMenuOperation.BottomSheetItem _bottomSheetItem;
            private readonly BottomSheetMenuDialog _hostDialog;
            private readonly CancellationToken _cancellationToken;

            public BottomSheetItemClickListener(Context context, BaseBottomSheetMenuOperation.BottomSheetItem bottomSheetItem, BottomSheetMenuDialog hostDialog, CancellationToken cancellationToken)
            {
                _context = context;
                _bottomSheetItem = bottomSheetItem;
                _hostDialog = hostDialog;
                _cancellationToken = cancellationToken;
            }

            /// <summary>
            /// Execute runs before Dismiss, so the operation starts while the sheet is still
            /// showing.
            /// </summary>
            public void OnClick(View v)
            {
                _bottomSheetItem.Execute(_context, _cancellationToken);
                _hostDialog.Dismiss();
            }
        }
    }
}
