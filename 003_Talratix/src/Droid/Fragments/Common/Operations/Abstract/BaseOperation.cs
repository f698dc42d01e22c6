/*
 * Base for menu operations. Subclasses provide an id, a title and Execute, and may override the
 * icon, show-as-action mode, enabled and visible state, group and order. AddToMenu adds the item
 * through menu.Add and applies those settings. Subclasses call it first and then register their
 * own bindings in Bindings.
 */
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;
using Talratix.Droid.Common;
using GalaSoft.MvvmLight.Helpers;


namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseOperation : IOperation
    {
        /// <summary>
        /// Order values run from TOP_PRIORITY 1 to LOW_PRIORITY 4, and NO_PRIORITY 100 is the
        /// default returned by Order.
        /// </summary>
        public const int NO_PRIORITY = 100;
        public const int LOW_PRIORITY = 4;
        public const int MEDIUM_PRIORITY = 3;
        public const int HIGH_PRIORITY = 2;
        public const int TOP_PRIORITY = 1;

        public abstract int Id { get; }
        public abstract int TitleResource { get; }
        public abstract void Execute(Context context, CancellationToken ctoken);

        public virtual ShowAsAction ShowAsAction => ShowAsAction.IfRoom;
        public virtual bool IsEnabled => true;
        public virtual bool IsVisible => true;
        public virtual int IconResource => 0;        
        public virtual int GroupId => 0;
        public virtual int Order => NO_PRIORITY;

        public void ClearBindings()
        {
            BindingHelpers.DetatchAndClear(Bindings);
        }
        
        protected readonly List<Binding> Bindings = new List<Binding>();

        public virtual IMenuItem AddToMenu(Context context, IMenu menu)
        {
            // Clearing first detaches bindings from an earlier AddToMenu call, so rebuilding the
            // menu does not leave old bindings updating a discarded item.
            ClearBindings();
            var menuItem = menu.Add(this);
            menuItem.SetIcon(IconResource);
            menuItem.SetShowAsAction(ShowAsAction);
            menuItem.SetEnabled(IsEnabled);
            menuItem.SetVisible(IsVisible);
            return menuItem;
        }
    }
}
