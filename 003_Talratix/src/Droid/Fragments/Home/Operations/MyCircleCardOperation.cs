/*
 * Toolbar filter action for the mycircle home card that passes the given operations to its
 * bottom-sheet base class. It is always shown and always enabled, sits at order 100, and has no
 * view model to wait on.
 */
using System.Collections.Generic;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;

namespace Talratix.Droid.Fragments.Home.Operations
{
    class MyCircleCardOperation : BaseBottomSheetMenuOperation
    {
        public MyCircleCardOperation(IList<BaseOperation> bottomSheetOperations) : base(bottomSheetOperations) { }

        public override int Id => Resource.Id.op_homecard_mycircle_filterby;
        public override int TitleResource => Resource.String.filter_by_text;
        public override int IconResource => Resource.Drawable.ic_dot_list;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 100;
        public override bool IsEnabled => true;
    }
}
