using System;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Helpers shared by the studio view models.
    /// </summary>
    static class StudioUtil
    {
        /// <summary>
        /// Compares the kept public-info hash with a new one from the cloud. Item1: the details
        /// changed elsewhere and must be reloaded; Item2: the hash to keep. A new hash seen while
        /// this screen is saving is its own save and causes no reload; with validate, an empty new
        /// hash is ignored.
        /// </summary>
        public static Tuple<bool, string> UpdateHash(string currentHash, string newHash, bool validate = false, bool saving = false)
        {
            if ((validate && string.IsNullOrEmpty(newHash)) || newHash == currentHash)
                return new Tuple<bool, string>(false, currentHash);
            return new Tuple<bool, string>(!saving && currentHash != null, newHash);
        }

        /// <summary>
        /// Whether a replace event concerns the studio app of this name (before or after a rename).
        /// </summary>
        public static bool IsStudioAppMatch(string name, HomeApp newItem, HomeApp oldItem)
        {
            return (newItem != null && newItem.IsStudio && newItem.Name == name)
                || (oldItem != null && oldItem.IsStudio && oldItem.Name == name);
        }
    }
}
