/*
 * Carries a conflicting share name and its own copy of the naming errors, unaffected by later
 * changes to the caller's list.
 */
using System.Collections.Generic;

namespace Talratix.ViewModel
{
    class ShareNameConflictEventArgs
    {
        public List<NameChangeError> NameErrors { get; }
        public string Name { get; }
        public ShareNameConflictEventArgs(List<NameChangeError> errors, string name)
        {
            NameErrors = new List<NameChangeError>(errors);
            this.Name = name;
        }
    }

}
