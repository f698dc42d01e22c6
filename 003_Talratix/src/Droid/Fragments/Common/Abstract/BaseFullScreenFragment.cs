/*
 * Base for fragments that drive the activity's action bar while shown. It pushes the title and the
 * status view to an optional IActionBarController, sets scroll behaviour and visibility on resume,
 * and turns the Operations list into options-menu items. Each resume invalidates the options menu,
 * which rebuilds it from Operations, and a selected item runs the operation with the matching id.
 * Operation bindings are cleared when the view is destroyed.
 */
using System.Collections.Immutable;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;

using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;

using IOperation = Talratix.Droid.Fragments.Common.Operations.Abstract.IOperation;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseFullScreenFragment : BaseFragment
    {
        private IActionBarController _actionBarController;
        private string _actionBarTitle;

        private View _actionBarStatusView;

        /// <summary>
        /// Setting a view also enables the status area, and setting null disables it; nothing
        /// happens when the host has no action bar controller.
        /// </summary>
        public View ActionBarStatusView
        {
            get { return _actionBarStatusView; }
            set
            {
                _actionBarStatusView = value;
                _actionBarController?.SetStatusView(_actionBarStatusView);

                if (_actionBarStatusView != null)
                {
                    _actionBarController?.SetStatusViewEnabled(true);
                }
                else
                {
                    _actionBarController?.SetStatusViewEnabled(false);
                }
            }
        }

        protected ImmutableList<IOperation> _operationList;

        /// <summary>
        /// Empty unless a subclass overrides it or assigns _operationList to add menu items.
        /// </summary>
        protected virtual ImmutableList<IOperation> Operations => _operationList ?? (_operationList = ImmutableList.Create<IOperation>());

        protected string ActionBarTitle
        {
            get { return _actionBarTitle; }
            set
            {
                _actionBarTitle = value;
                _actionBarController?.SetTitle(_actionBarTitle);
            }
        }

        protected virtual bool ShyHeaderEnabled => false;

        protected virtual bool ActionBarVisible => true;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Soft cast, so a host without IActionBarController gets no action bar updates.
            // Clearing the status view here stops a status view set by an earlier fragment from
            // staying visible.
            _actionBarController = context as IActionBarController;

            _actionBarController?.SetStatusViewEnabled(false);
            _actionBarController?.SetStatusView(null);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Reset through the property setters so the controller receives the empty title and
            // the disabled status view; subclasses set their own values afterwards.
            ActionBarTitle = string.Empty;
            ActionBarStatusView = null;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (ShyHeaderEnabled)
            {
                // Shy header: the bar scrolls away with the content and returns on any reverse
                // scroll.
                _actionBarController?.SetScrollFlags(AppBarLayout.LayoutParams.ScrollFlagScroll | AppBarLayout.LayoutParams.ScrollFlagEnterAlways);
            }
            else
            {
                _actionBarController?.SetScrollFlags(AppBarLayout.LayoutParams.ScrollFlagNoScroll);
            }

            _actionBarController?.SetActionBarVisible(ActionBarVisible);
            Activity.InvalidateOptionsMenu();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Operations.ForEach(op => op.ClearBindings());
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Cleared first so that items from a previously shown fragment do not remain in the
            // menu.
            menu.Clear();
            base.OnCreateOptionsMenu(menu, inflater);

            foreach (var operation in Operations)
            {
                operation.AddToMenu(Context, menu);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Takes the first operation whose Id matches the item; null leaves the item to the
            // base class.
            var currentOperation = Operations.Find(operation => operation.Id == item.ItemId);

            if (currentOperation != null)
            {
                currentOperation.Execute(Context, CancellationToken);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected virtual void SetActionBarVisibility(bool visible)
        {
            _actionBarController?.SetActionBarVisible(visible);
        }
    }
}
