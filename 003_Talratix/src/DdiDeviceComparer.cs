/*
 * Orders discovered devices by Name with culture-sensitive string comparison; null names sort
 * first.
 */
using System.Collections.Generic;

namespace Talratix
{
    internal class DdiDeviceComparer : IComparer<DdiDevice>
    {
        int IComparer<DdiDevice>.Compare(DdiDevice x, DdiDevice y)
        {
            return string.Compare(x.Name, y.Name);
        }
    }
}
