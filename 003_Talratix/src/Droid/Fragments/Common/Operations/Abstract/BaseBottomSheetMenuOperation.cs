/*
 * Options-menu operation shown as a more-options icon. When executed, it opens a
 * BottomSheetMenuDialog that lists its items and carries the caller's cancellation token. Items
 * are either passed in ready-made or built from BaseOperations. Each BaseOperation is wrapped in a
 * BottomSheetOperation, which copies the operation's id as a string, resolves its title resource
 * once and delegates Execute back to the operation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;

using Talratix.Droid.Common;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseBottomSheetMenuOperation : BaseOperation
    {
        protected readonly IList<BottomSheetItem> BottomSheetItems;

        protected BaseBottomSheetMenuOperation(IList<BottomSheetItem> bottomSheetItems)
        {
            BottomSheetItems = bottomSheetItems;
        }

        protected BaseBottomSheetMenuOperation(IEnumerable<BaseOperation> bottomSheetOperations)
        {
            BottomSheetItems = BuildBottomSheetOperationList(bottomSheetOperations);
        }

        public override int TitleResource => Resource.String.CommonOperationsMoreLabel;

        public override int IconResource => Resource.Drawable.ic_more_vert_white_24dp;

        public abstract class BottomSheetItem
        {
            public abstract string Id { get; }
            public abstract string Title { get; }

            public abstract void Execute(Context context, CancellationToken ctoken);
        }

        protected class BottomSheetOperation : BottomSheetItem
        {
            private readonly BaseOperation _operation;

            public BottomSheetOperation(BaseOperation operation)
            {
                Id = operation.Id + "";
                // Resolved once, at construction, from the application context, so the stored
                // title does not change afterwards.
                Title = Application.Context.GetString(operation.TitleResource);
                this._operation = operation;
            }

            public override string Id { get; }
            public override string Title { get; }

            public override void Execute(Context context, CancellationToken ctoken)
            {
                _operation.Execute(context, ctoken);
            }
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            new BottomSheetMenuDialog(context, BottomSheetItems, ctoken).Show();
        }

        private static IList<BottomSheetItem> BuildBottomSheetOperationList(IEnumerable<BaseOperation> bottomSheetOperations)
        {
            // ToList runs the query at once, so the input order is kept and every wrapper, with
            // its title lookup, is built during construction.
            var operationList = from operation in bottomSheetOperations
                select new BottomSheetOperation(operation) as BottomSheetItem;

            return operationList.ToList();
        }
    }
}
