/*
 * Orders device entries by display name, using culture-sensitive String.Compare, so the device
 * list can be kept sorted.
 */
using System;
using System.Collections.Generic;

namespace Talratix
{
    class SdeCreationDeviceNameComparer : IComparer<SdeCreationDeviceVM>
    {
        int IComparer<SdeCreationDeviceVM>.Compare(SdeCreationDeviceVM x, SdeCreationDeviceVM y)
        {
            return String.Compare(x.Name, y.Name);
        }
    }
}
