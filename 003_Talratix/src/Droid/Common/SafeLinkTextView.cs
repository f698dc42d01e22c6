/*
 * A text view that asks the user before opening a link that was tapped. When the text is spannable
 * and auto-linking is enabled, a finger lift is mapped to a character offset. The clickable span
 * at that offset is then looked up. A confirmation dialog opens the span's address through a view
 * intent. Other touches go to the base view.
 */
using Android.Content;
using Android.Widget;
using Android.Text;
using Android.Util;
using Java.Lang;
using Android.App;
using Android.Net;
using Android.Text.Method;
using Android.Views;
using I18N = Talratix.I18N;
using Support = Android.Support.V7.Widget;

namespace Talratix.Droid.Common
{
    class SafeLinkTextView : Support.AppCompatTextView
    {
        public SafeLinkTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public SafeLinkTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SafeLinkTextView(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // Only lifts on spannable auto-linked text are intercepted; downs and moves keep the
            // base behaviour.
            if (!(TextFormatted is ISpannable) || AutoLinkMask == 0 || ev.Action != MotionEventActions.Up)
            {
                return base.OnTouchEvent(ev);
            }

            ISpannable text = (ISpannable)TextFormatted;
            // Select the text that was touched on ACTION_UP.
            int x = (int)ev.GetX();
            int y = (int)ev.GetY();
            // Converts view coordinates to layout coordinates by removing padding and adding
            // scroll; for example, a touch at x=50 with left padding 10 and scroll 0 gives x=40.
            x -= this.TotalPaddingLeft;
            y -= this.TotalPaddingTop;
            x += this.ScrollX;
            y += this.ScrollY;
            Layout layout = this.Layout;
            int line = layout.GetLineForVertical(y);
            int offset = layout.GetOffsetForHorizontal(line, x);
            // Querying the range offset..offset returns the clickable spans that cover that
            // character.
            Java.Lang.Object[] link = text.GetSpans(offset, offset, Class.FromType(typeof(Android.Text.Style.ClickableSpan)));
            if (link.Length > 0)
            {
                int start = text.GetSpanStart(link[0]);
                int end = text.GetSpanEnd(link[0]);
                // The span's own target is used as the address; the visible text only when it has none.
                ICharSequence url = text.SubSequenceFormatted(start, end);
                PromptUser(link[0] is Android.Text.Style.URLSpan urlSpan ? urlSpan.URL : url.ToString());
            }
            // False is returned even when no link was hit, so intercepted lifts never reach the
            // base handler.
            return false;
        }

        private void PromptUser(string url)
        {
            new AlertDialog.Builder(Context)
                .SetTitle(I18N.String(I18N.CommonExternalLinkDialogTitle))
                .SetMessage(I18N.String(I18N.CommonExternalLinkDialogContent))
                .SetPositiveButton(I18N.String(I18N.CommonExternalLinkDialogYes), (sender, args) => OpenLink(url))
                .SetNegativeButton(I18N.String(I18N.CommonExternalLinkDialogNo), (sender, args) => {})
                .Show();
        }

        private void OpenLink(string url)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);
            try
            {
                // If no app can handle the address, the failure is only logged and the user gets
                // no notice.
                Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Android.Util.Log.Warn("URLSpan", "Activity was not found for intent, " + intent.ToString());
            }
        }
    }
}
