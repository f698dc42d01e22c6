using Android.Content;
using GalaSoft.MvvmLight.Command;

namespace Talratix
{
    /// <summary>
    /// Information about a selection changed in DDE tree control
    /// </summary>
    internal class DdeSelectionChangedEventArgs
    {
        /// <summary>
        /// Number of currently selected nodes
        /// </summary>
        public int NumSelected { get; private set; }

        /// <summary>
        /// Whether selected node(s) allow duplication
        /// </summary>
        public bool AllowDuplicate { get; private set; }

        /// <summary>
        /// Whether selected node(s) allow converting to advanced properties
        /// </summary>
        public bool AllowMarkAsAdvanced { get; private set; }

        /// <summary>
        /// Whether selected node(s) allow converting to non-advanced
        /// </summary>
        public bool AllowMarkAsNotAdvanced { get; private set; }

        /// <summary>
        /// Whether selected node(s) allow moving to another spot in the tree
        /// </summary>
        public bool AllowMoveTo { get; private set; }

        /// <summary>
        /// Whether selected node(s) allo deletion
        /// </summary>
        public bool AllowDelete { get; private set; }

        /// <summary>
        /// Create DdeSelectionChangedEventArgs
        /// </summary>
        /// <param name="numSelected">Number selected</param>
        /// <param name="allowDuplicate">Enable or disable duplicate menu option</param>
        /// <param name="allowMarkAsAdvanced">Enable or disable 'Mark as Advanced' menu option</param>
        /// <param name="allowMarkAsNotAdvanced">Enable or disable 'Mark as Not Advanced' menu option</param>
        /// <param name="allowMoveTo">Enable or disable 'Move To' menu option</param>
        /// <param name="allowDelete">Enable or disable 'Delete' menu option</param>
        public DdeSelectionChangedEventArgs(int numSelected, bool allowDuplicate, bool allowMarkAsAdvanced, bool allowMarkAsNotAdvanced, bool allowMoveTo, bool allowDelete)
        {
            // NumSelected is not checked against the flags, so callers must keep the Allow values
            // consistent with the count, for example with zero selected.
            NumSelected = numSelected;
            AllowDuplicate = allowDuplicate;
            AllowMarkAsAdvanced = allowMarkAsAdvanced;
            AllowMarkAsNotAdvanced = allowMarkAsNotAdvanced;
            AllowMoveTo = allowMoveTo;
            AllowDelete = allowDelete;
            
        }
    }
}
