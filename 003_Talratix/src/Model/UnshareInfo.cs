/*
 * Wraps a list of shared items for serialization under sharedCircleItems, copying the caller's
 * list so that later changes to that list do not reach this object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talratix.Model
{
    internal class UnshareInfo
    {
        [JsonProperty("sharedCircleItems")]
        public List<SharedCircleItem> SharedCircleItems { get; }

        public UnshareInfo(List<SharedCircleItem> items)
        {
            SharedCircleItems = new List<SharedCircleItem>(items);
        }
    }
}
