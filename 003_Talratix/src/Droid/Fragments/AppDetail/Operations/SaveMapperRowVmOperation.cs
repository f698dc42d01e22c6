/*
 * Adds a save item to the mapper editor menu. Tapping it runs the editor view model's save behind
 * a fullscreen progress dialog and then leaves the screen.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using static Talratix.Extensions;

namespace Talratix.Droid.Fragments.AppDetail.Operations
{

    class SaveMapperRowVmOperation : BaseOperation, IFragmentControllerOperation{
        private readonly HomeMapperEditorVM _viewModel;

        public override int Id => Resource.Id.save;
        public override int TitleResource => Resource.String.PopUpCheckboxOptionSave;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 2;
        public IFragmentController FragmentController { get; }

        public SaveMapperRowVmOperation(HomeMapperEditorVM viewModel, IFragmentController fragmentController)
        {
            _viewModel = viewModel;
            FragmentController = fragmentController;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // Execute must return synchronously, so the async save is started without awaiting.
            ExecuteAsync(context, ctoken).FireAndForget();
        }

        private async Task ExecuteAsync(Context context, CancellationToken ctoken)
        {
            var dialog = new Talratix.Droid.Common.FullscreenProgressDialog<bool>(context, ctoken);
            // The save is given the dialog's token, not ctoken directly, and Show is handed the
            // save task.
            await dialog.Show(_viewModel.SaveAsync(dialog.CancellationToken), 500);
            // Pops back once Show completes; the save's boolean result is not checked here.
            FragmentController.PopBackStack();
        }
    }

}
