/*
 * Extension methods that shorten common Android view tasks. They attach one click handler per
 * button together with a replaceable payload, show or hide views and RecyclerView rows, add list
 * dividers, map operations to menu items, and set tooltips or a pressed-state foreground. The
 * click helpers share state through the button's Tag. AttachClickHandler stores a ButtonTagWrapper
 * there, and GetButtonTag reads it back in the handler.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Model;
using Com.Bumptech.Glide.Request;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.Droid
{
    /// <summary>
    ///To track our ViewHolder in an event handler.
    ///To pass along an object to the listener.
    /// </summary>
    internal class ButtonTagWrapper<T> : Java.Lang.Object
    {
        /// <summary>
        /// View.Tag holds Java objects, so the wrapper derives from Java.Lang.Object to carry any
        /// .NET value there.
        /// </summary>
        public T Obj { get; set; }
    }

    internal static class Extensions
    {
        /// <summary>
        /// The handler is subscribed only while Tag is null. Later calls on a reused button only
        /// swap Obj and ignore the handler argument, so handlers never pile up. Tag must be null or
        /// a ButtonTagWrapper of the same T, or the cast throws.
        /// </summary>
        public static void AttachClickHandler<T>(this Button button, T obj, EventHandler handler)
        {
            if(button.Tag==null) {
                button.Click += handler;
                button.Tag = new ButtonTagWrapper<T>() { Obj=obj };
           } else {
               ButtonTagWrapper<T> tagWrapper = (ButtonTagWrapper<T>)button.Tag;
                tagWrapper.Obj = obj;
            }
        }

        /// <summary>
        /// Returns default(T), such as null or 0, when no handler was attached.
        /// </summary>
        public static T GetButtonTag<T>(this Button button)
        {
            return button.Tag != null ? ((ButtonTagWrapper<T>)button.Tag).Obj : default(T);
        }

       public static void AttachClickHandler<T>(this ImageButton button, T obj, EventHandler handler)
        {
            if (button.Tag == null)
            {
                button.Click += handler;
                button.Tag = new ButtonTagWrapper<T>() { Obj = obj };
            }
            else
            {
                ButtonTagWrapper<T> tagWrapper = (ButtonTagWrapper<T>)button.Tag;
                tagWrapper.Obj = obj;
            }
        }

        public static T GetButtonTag<T>(this ImageButton button)
        {
            return button.Tag != null ? ((ButtonTagWrapper<T>)button.Tag).Obj : default(T);
        }

        /// <summary>
        /// Copies the operation's group, id, order and title resource into the menu item, so
        /// handlers can match the selected item by operation Id.
        /// </summary>
        public static IMenuItem Add(this IMenu menu, IOperation operation)
        {
            return menu.Add(operation.GroupId, operation.Id, operation.Order, operation.TitleResource);
        }

        /// <summary>
        /// Takes the orientation from a LinearLayoutManager, or uses vertical when the layout
        /// manager is of another type or missing. Each call adds another decoration, so repeated
        /// calls draw several dividers.
        /// </summary>
        public static void SetDivider(this RecyclerView recyclerView, int drawableId = 2130837756)
        {
            Context context = recyclerView.Context;

            LinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as LinearLayoutManager;

            DividerItemDecoration itemDecoration = new DividerItemDecoration(context, layoutManager?.Orientation ?? DividerItemDecoration.Vertical);

            itemDecoration.SetDrawable(context.Resources.GetDrawable(drawableId, context.Theme));

            recyclerView.AddItemDecoration(itemDecoration);
        }

        /// <summary>
        /// Null or empty text hides the view. Whitespace-only text is still shown.
        /// </summary>
        public static void SetTextOrHide(this TextView textView, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                textView.Hide();
            }
            else
            {
                textView.Text = text;
                textView.Show();
            }
        }

        public static void Hide(this View view)
        {
            view.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Rows are shown and hidden by changing their height, not their visibility. Show restores
        /// WrapContent, not any fixed height the row had before.
        /// </summary>
        public static void Show(this RecyclerView.ViewHolder holder)
        {
            var layoutParams = holder.ItemView.LayoutParameters;

            layoutParams.Height = ViewGroup.LayoutParams.WrapContent;
            holder.ItemView.LayoutParameters = layoutParams;
        }

        public static void Hide(this RecyclerView.ViewHolder holder)
        {
            var layoutParams = holder.ItemView.LayoutParameters;

            // Using 1 instead of 0 to narrowly avoid a divide by zero thrown during aspect ratio calculations.
            layoutParams.Height = 1;
            holder.ItemView.LayoutParameters = layoutParams;
        }

        public static void Show(this View view)
        {
            view.Visibility = ViewStates.Visible;
        }

        public static void Invisible(this View view)
        {
            view.Visibility = ViewStates.Invisible;
        }

        public static void SetVisibilityToBool(this View view, bool show = true)
        {
            view.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Tooltips exist only from API level 26, so older devices skip this silently.
        /// </summary>
        public static void SetTooltipText(this View view, string tooltipText)
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                view.TooltipText = tooltipText;
            }
        }

        /// <summary>
        /// Runs the action on each item in order. A null sequence throws, as foreach does.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach(T t in list)
            {
                action(t);
            }
        }

        public static void SetClickableForeground(this View view, bool enable = true)
        {
            Context context = view.Context;

            if (enable)
            {
                // Resolves the theme's selectableItemBackground to a drawable resource, which
                // gives the view the standard touch feedback.
                TypedValue attribute = new TypedValue();
                context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, attribute, true);
                view.Foreground = context.GetDrawable(attribute.ResourceId);
            }
            else
            {
                // A transparent drawable replaces the feedback foreground rather than clearing it.
                view.Foreground = new ColorDrawable(context.Resources.GetColor(Android.Resource.Color.Transparent, context.Theme));
            }
        }
    }
}
