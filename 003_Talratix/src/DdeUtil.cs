using System.Collections.Generic;
using System.Linq;

namespace Talratix
{
    /// <summary>
    /// Name helpers for lists of device-definition items; names are compared trimmed.
    /// </summary>
    internal static class DdeUtil
    {
        /// <summary>
        /// The trimmed names of the items, less the edited item's own name.
        /// </summary>
        public static HashSet<string> CollectTakenNames(IEnumerable<IDdeNamedItem> nodes, string ownName)
        {
            var set = new HashSet<string>(nodes.Select(n => n.Name.Trim()));
            set.Remove(ownName.Trim());
            return set;
        }

        /// <summary>
        /// Marks every item whose trimmed name another item of the list also has.
        /// </summary>
        public static void MarkDuplicates(IEnumerable<IDdeNamedItem> nodes)
        {
            foreach (var group in nodes.GroupBy(n => n.Name.Trim()).Where(g => g.Count() > 1))
                foreach (var node in group)
                    node.MarkNameDuplicate();
        }
    }
}
