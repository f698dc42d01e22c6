/*
 * Shows a device command as an expandable card. The expanded part inflates the command stub, lists
 * the command's parameters in a recycler of editable parameter views and offers a trigger button
 * that runs the command. SetCommand builds a new CommandHolder on every bind and enables the
 * trigger from the holder's CanExecute. Each parameter row copies its view's value into the
 * holder's VariableHolder and the holder's error message back into the view, through bindings
 * saved on the row's view holder. A click runs the view model's ExecuteCommandAsync under a
 * fullscreen progress dialog, then shows the result in the card or the error summary in a
 * snackbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Adapters;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    internal class CommandItemView : BaseExpandableSoftPanelItemView
    {
        /// <summary>
        /// Captures the holder, host fragment and cancellation token of one SetCommand call; the
        /// next bind replaces it with a new listener.
        /// </summary>
        private class TriggerButtonOnCLickListener : Java.Lang.Object, IOnClickListener
        {
            private readonly BaseFragment _hostFragment;
            private readonly BaseSoftPanelViewModel _viewModel;
            private readonly CommandHolder _commandHolder;
            private readonly Action<string> _showResultAction;
            private readonly CancellationToken _cancellationToken;

            public TriggerButtonOnCLickListener(BaseSoftPanelViewModel viewModel, CommandHolder commandHolder, BaseFragment hostFragment, Action<string> showResultAction, CancellationToken ctoken)
            {
                _viewModel = viewModel;
                _commandHolder = commandHolder;
                _hostFragment = hostFragment;
                _showResultAction = showResultAction;
                _cancellationToken = ctoken;
            }

            public void OnClick(View v)
            {
                // Starts the async command without awaiting it, so OnClick returns immediately.
                ExecuteCommand().FireAndForget();
            }

            private async Task ExecuteCommand()
            {
                // The dialog is built with the view's cancellation token, and the command receives
                // the dialog's own token.
                var progressDialog = new FullscreenProgressDialog<bool>(_hostFragment.Context, _cancellationToken, I18N.String(I18N.SplExecutingCommandLabel));
                // When the awaited Show returns true, a non-null Result is shown in the card.
                // Otherwise the view model's ErrorSummary appears in a long snackbar.
                if (await progressDialog.Show(_viewModel.ExecuteCommandAsync(_commandHolder, progressDialog.CancellationToken), 500))
                {
                    if (_commandHolder.Result != null)
                    {
                        _showResultAction(_commandHolder.Result.Value.ToString());
                    }
                }
                else
                {
                    _hostFragment.BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
                }
            }
        }

        /// <summary>
        /// Keys under which each parameter row's view holder stores its two bindings, so the next
        /// bind of that row can delete them.
        /// </summary>
        private const string ValueBindingKey = "valueBinding";
        private const string ErrorMessageBindingKey = "errorMessageBinding";

        private readonly Button _triggerButton;
        private readonly RecyclerView _commandRecyclerView;
        private readonly LinearLayout _commandResultLayout;
        private readonly TextView _commandResultValue;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Inflates the command stub and hides the two variable stubs, so this card only ever shows
        /// the command layout.
        /// </summary>
        public CommandItemView(Context context, CancellationToken ctoken) : base(context)
        {
            _cancellationToken = ctoken;
            CommandViewStub.Inflate();
            RVariableViewStub.Hide();
            RwVariableViewStub.Hide();
            _triggerButton = FindViewById<Button>(Resource.Id.triggerButton);
            _commandRecyclerView = FindViewById<RecyclerView>(Resource.Id.expandedCommandParamsRecyclerView);
            _commandResultLayout = FindViewById<LinearLayout>(Resource.Id.commandResultContainer);
            _commandResultValue = FindViewById<TextView>(Resource.Id.commandResultValue);
            _commandRecyclerView.SetLayoutManager(new LinearLayoutManager(Context) { InitialPrefetchItemCount = 4 });

        }

        /// <summary>
        /// Call again for each reuse of the card: the command's parameters get a fresh holder, and
        /// the trigger runs the command with them.
        /// </summary>
        public void SetCommand(CommandViewModel command, BaseSoftPanelViewModel softPanelViewModel, BaseFragment hostFragment, int position)
        {
            SetData(command, softPanelViewModel, hostFragment, position);

            var def = command.CommandDef;
            CollapsedTitle.SetTextOrHide(def.Name);
            ExpandedTitle.SetTextOrHide(def.Name);
            ExpandedDescription.SetTextOrHide(def.Desc);
            _commandResultLayout.Hide();

            // A new holder on every call, so values entered while the card showed an earlier
            // command stay with the old holder.
            var commandHolder = new CommandHolder(def, def.Name, def.ServiceName, command.KeyPrefix);
            // Parameters keep the holder's SortedParams order and are keyed by variable name for
            // the adapter.
            var parameters = commandHolder.SortedParams.Select(p => new KeyValuePair<string, VariableHolder>(p.VariableDef.Name, p)).ToList();
            // The view-type callback rewraps each pair around its VariableDef so the shared helper
            // can choose a number, string or enum view; an object parameter throws there.
            _commandRecyclerView.SetAdapter(new ViewTypeRecyclerAdapter<KeyValuePair<string, VariableHolder>>(parameters, BindParamViewHolder,
                BaseSoftPanelParamView.CreateParamViewHolder,
                (index, pair) => BaseSoftPanelParamView.GetParamItemViewType(index, new KeyValuePair<string, VariableDef>(pair.Key, pair.Value.VariableDef))));

            // Mirrors the holder's CanExecute onto the trigger button's Enabled state.
            Bindings.Add(this.SetBinding(() => commandHolder.CanExecute, () => _triggerButton.Enabled));
            // Replaces the listener from the previous bind, so a click always acts on the current
            // holder.
            _triggerButton.SetOnClickListener(new TriggerButtonOnCLickListener(softPanelViewModel, commandHolder, hostFragment, ShowResult, _cancellationToken));
        }

        /// <summary>
        /// Passed to the listener: reveals the result row that SetCommand hid and writes the result
        /// text into it.
        /// </summary>
        private void ShowResult(string resultValue)
        {
            _commandResultLayout.Show();
            _commandResultValue.Text = resultValue;
        }

        /// <summary>
        /// Runs for each bound or recycled row. It deletes the row's old bindings before adding new
        /// ones, so a recycled view stops writing into the previous parameter's holder.
        /// </summary>
        private void BindParamViewHolder(CachingViewHolder holder, KeyValuePair<string, VariableHolder> paramKeyValuePair, int position)
        {
            holder.DeleteBinding(ValueBindingKey);
            holder.DeleteBinding(ErrorMessageBindingKey);
            if (holder.ItemView is BaseSoftPanelParamView paramView && !(paramView is SoftPanelObjectView))
            {
                // Seeds the view with the holder's current value and shows its title and
                // description.
                paramView.SetData(paramKeyValuePair.Value.VariableDef, true, paramKeyValuePair.Value.Value, HostFragment);
                // Copies changes of the view's Value into the VariableHolder's Value.
                var valueBinding = paramView.SetBinding(() => paramView.Value, paramKeyValuePair, () => paramKeyValuePair.Value.Value);
                holder.SaveBinding(ValueBindingKey, valueBinding);
                // Passes the holder's ErrorMessage to the view as a string; null stays null.
                valueBinding = paramKeyValuePair.SetBinding(() => paramKeyValuePair.Value.ErrorMessage, paramView, () => paramView.ErrorMessage)
                                                .ConvertSourceToTarget(o => o?.ToString());
                holder.SaveBinding(ErrorMessageBindingKey, valueBinding);
                // Copies the view's value into the holder straight away, so the two agree before
                // the first change notification.
                paramKeyValuePair.Value.Value = paramView.Value;
                return;
            }
            // Object views and views that are not parameter views reach this exception.
            throw new ArgumentException("RecyclerViews of params do not support types other than number, string, and enum (no objects).");
        }
    }
}
