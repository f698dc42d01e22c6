/*
 * Keeps bound views keyed by their unique id so that all their bindings can be released together.
 */
using System.Collections.Generic;

namespace Talratix.Droid.Common
{
    internal class BoundViewManager: Dictionary<int, IBoundView>
    {
        public void Add(IBoundView view)
        {
            // A view with an id already present replaces the earlier entry, which is not disposed
            // here.
            this[view.GetUniqueId()] = view;
        }

        public void ReleaseAllBindings()
        {
            // Disposes every stored view's bindings before emptying the map.
            Values.ForEach(boundView =>
            {
                boundView.DisposeAndClearBindings();
            });
            Clear();
        }
    }
}
