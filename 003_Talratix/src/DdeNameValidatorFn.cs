using System.Collections.Generic;

namespace Talratix
{
    /// <summary>
    /// Checks one device-definition name against the taken names (null: no uniqueness check);
    /// returns the error text, or null when the name is valid.
    /// </summary>
    internal delegate string DdeNameValidatorFn(string token, HashSet<string> names);
}
